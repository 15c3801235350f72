/*
 * Adds a named 3D model with a scale and heading, pitch and roll angles to the base graphic model.
 * The name and each angle raise their own event through the base Set, only when the value differs.
 */
using System;

namespace BRAVEBEX.Maps.Abstractions.Graphics
{
    /// <summary>3D model in the scene; Name is the model file (Graphics\Aircraft\&lt;Name&gt;.dae).</summary>
    public class Scene3DGraphicModel : QSGraphicModel
    {
        private string _name = "";
        private double _heading;
        private double _pitch;
        private double _roll;

        public event Action<Scene3DGraphicModel>? NameChanged;
        public event Action<Scene3DGraphicModel>? HeadingChanged;
        public event Action<Scene3DGraphicModel>? PitchChanged;
        public event Action<Scene3DGraphicModel>? RollChanged;

        public string Name
        {
            get => _name;
            set { if (Set(ref _name, value)) NameChanged?.Invoke(this); }
        }

        /// <summary>
        /// Scale has no event, so changing it after the graphic is drawn notifies no listener.
        /// </summary>
        public double Scale { get; set; } = 1.0;

        public double Heading
        {
            get => _heading;
            set { if (Set(ref _heading, value)) HeadingChanged?.Invoke(this); }
        }

        public double Pitch
        {
            get => _pitch;
            set { if (Set(ref _pitch, value)) PitchChanged?.Invoke(this); }
        }

        public double Roll
        {
            get => _roll;
            set { if (Set(ref _roll, value)) RollChanged?.Invoke(this); }
        }
    }
}
