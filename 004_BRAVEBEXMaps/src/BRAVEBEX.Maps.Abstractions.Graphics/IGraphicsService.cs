/*
 * Contract for adding graphic models (shapes, images, 3D models, text and UI elements) to the map
 * views and removing them again. There is one DeleteGraphic overload per model type. The create
 * and delete calls return a bool, and the create calls accept a reference object.
 */
using System.Threading.Tasks;

namespace BRAVEBEX.Maps.Abstractions.Graphics
{
    public interface IGraphicsService
    {
        bool CreateGraphic(ShapeGraphicModel graphicModel, object refObject = null);
        Task<bool> CreateImageGraphicAsync(ImageGraphicModel graphicModel, object refObject);
        Task<bool> Create3DGraphicAsync(Scene3DGraphicModel graphicModel, object refObject = null);
        bool CreateText(TextGraphicModel graphicModel, object refObject = null);
        bool CreateUIElementGraphic(UserControlGraphicModel graphicModel, object refObject = null);
        void DeselectAllGraphics();
        bool DeleteGraphic(ShapeGraphicModel graphicModel);
        bool DeleteGraphic(UserControlGraphicModel graphicModel);
        bool DeleteGraphic(TextGraphicModel graphicModel);
        bool DeleteGraphic(ImageGraphicModel graphicModel);
        bool DeleteGraphic(Scene3DGraphicModel graphicModel);
    }
}
