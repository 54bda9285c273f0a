// Stand-in of the Renga API for running the add-ins here: views, the visibility of objects in them and the 3D camera.
namespace Renga
{
    public interface IView
    {
        ViewType Type { get; }
    }

    public enum ViewType
    {
        ViewType_Undefined,
        ViewType_View3D,
        ViewType_Level,
        ViewType_Drawing,
        ViewType_Assembly
    }

    /// <summary>
    /// A view that shows a model: the project's own, or that of the drawing or assembly it represents.
    /// </summary>
    public interface IModelView : IView
    {
        int RepresentedEntityId { get; }

        bool IsObjectVisible(int id);

        void ShowObjects(int[] ids);

        void SetObjectsVisibility(int[] ids, bool visible);
    }

    public interface IView3DParams
    {
        ICamera Camera { get; }
    }

    public interface ICamera
    {
        FloatPoint3D Position { get; }

        FloatPoint3D FocusPoint { get; }

        FloatVector3D UpVector { get; }

        void LookAt(FloatPoint3D focusPoint, FloatPoint3D position, FloatVector3D upVector);
    }

    public struct FloatPoint3D
    {
        public float X;
        public float Y;
        public float Z;
    }

    public struct FloatVector3D
    {
        public float X;
        public float Y;
        public float Z;
    }
}

namespace Renga.Host
{
    using System.Collections.Generic;

    /// <summary>
    /// A 3D view of a model: which objects are hidden, and the camera.
    /// </summary>
    public class ModelView : IModelView, IView3DParams, ICamera
    {
        private readonly HashSet<int> _hidden = new HashSet<int>();

        public ModelView(int representedEntityId) => RepresentedEntityId = representedEntityId;

        public ViewType Type => ViewType.ViewType_View3D;

        public int RepresentedEntityId { get; }

        public ICamera Camera => this;

        public FloatPoint3D Position { get; private set; }

        public FloatPoint3D FocusPoint { get; private set; }

        public FloatVector3D UpVector { get; private set; } = new FloatVector3D { Z = 1 };

        public bool IsObjectVisible(int id) => !_hidden.Contains(id);

        public void ShowObjects(int[] ids) => SetObjectsVisibility(ids, true);

        public void SetObjectsVisibility(int[] ids, bool visible)
        {
            foreach (var id in ids)
            {
                if (visible)
                    _hidden.Remove(id);
                else
                    _hidden.Add(id);
            }
        }

        public void LookAt(FloatPoint3D focusPoint, FloatPoint3D position, FloatVector3D upVector)
        {
            FocusPoint = focusPoint;
            Position = position;
            UpVector = upVector;
        }
    }
}
