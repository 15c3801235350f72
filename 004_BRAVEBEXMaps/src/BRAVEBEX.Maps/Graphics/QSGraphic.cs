/*
 * Extends the ArcGIS Runtime graphic with a second attribute dictionary whose indexer and Add
 * insert or overwrite, and gives it a typed Clone. QSMapSceneGraphic pairs a map graphic and a
 * scene graphic with one shared symbol.
 */
using BRAVEBEX.Maps.Abstractions;
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace BRAVEBEX.Maps.Graphics
{
    class QSGraphic: Esri.ArcGISRuntime.UI.Graphic, ICloneable
    {
        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// The clone gets a new QSAttributes filled from this one, while geometry, symbol and the
        /// other properties are assigned as references. The base Esri attributes are then copied
        /// entry by entry, through a cast to Graphic because Attributes is hidden in this class.
        /// </summary>
        public QSGraphic Clone()
        {
            QSGraphic result = new QSGraphic
            {
                _attributes = new QSAttributes(_attributes),
                Geometry = Geometry,
                IsSelected = IsSelected,
                IsVisible = IsVisible,
                Symbol = Symbol,
                ZIndex = ZIndex
            };

            foreach(var attribute in base.Attributes)
            {
                ((Esri.ArcGISRuntime.UI.Graphic)result).Attributes.Add(attribute);
            }

            return result;
        }

        private QSAttributes _attributes = new QSAttributes();
        

        public QSGraphic() : base() { }

        /// <summary>
        /// Hides the base Attributes. Code holding a QSGraphic reads this dictionary, while code
        /// holding a Graphic reads the Esri one, and this class does not keep the two in step.
        /// </summary>
        public new QSAttributes Attributes
        {
            get => _attributes;
        }
    }

    class QSMapSceneGraphic
    {
        public QSGraphic MapGraphic;
        public QSGraphic SceneGraphic;
        public Esri.ArcGISRuntime.Symbology.Symbol Symbol;

        public QSMapSceneGraphic() { }
        public QSMapSceneGraphic(Esri.ArcGISRuntime.Symbology.Symbol symbol)
        {
            Symbol = symbol;
        }
    }

    public class QSAttributes : Dictionary<string, object>
    {
        public QSAttributes(): base() { }
        public QSAttributes(IDictionary<string, object> attributes): base(attributes) { }

        /// <summary>
        /// A missing key reads as null instead of throwing. Assigning a value goes through Add and
        /// upserts, so attrs["a"]=1 followed by Add("a",2) leaves 2. Calls made through a
        /// Dictionary or IDictionary reference bypass these hidden members.
        /// </summary>
        public new object this[string key]
        {
            get { return TryGetValue(key, out object value) ? value : null; }
            set { Add(key, value); }
        }

        public new void Add(string key, object value)
        {
            if (ContainsKey(key))
                base[key] = value;
            else
                base.Add(key, value);
        }
    }    
}
