using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using ModPlusAPI;

namespace mpNotes
{
    /// <summary>
    /// Drag jig that moves the given MText with the cursor by applying each step's offset directly
    /// to the entity, so the text ends at the accepted point.
    /// </summary>
    public class NotesJig : DrawJig
    {
        private Point3d _prevPoint;
        private Point3d _currentPoint;
        private MText _txt;

        public Point3d Point()
        {
            return _currentPoint;
        }

        public PromptResult StartJig(MText mText)
        {
            // Movement is tracked from the origin, so the first sample shifts the text by the full
            // vector from origin to cursor.
            _prevPoint = new Point3d(0, 0, 0);
            _txt = mText;
            return Application.DocumentManager.MdiActiveDocument.Editor.Drag(this);
        }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            var jigOpts = new JigPromptPointOptions("\n" + Language.GetItem("h74"))
            {
                UserInputControls = UserInputControls.AcceptOtherInputString
                                    | UserInputControls.Accept3dCoordinates
                                    | UserInputControls.NoNegativeResponseAccepted
                                    | UserInputControls.NoZeroResponseAccepted
            };
            var res = prompts.AcquirePoint(jigOpts);
            _currentPoint = res.Value;
            if (res.Status != PromptStatus.OK)
                return SamplerStatus.Cancel;
            if (!CursorHasMoved())
                return SamplerStatus.NoChange;
            var vec = _prevPoint.GetVectorTo(_currentPoint);
            _txt.TransformBy(Matrix3d.Displacement(vec));
            _prevPoint = _currentPoint;
            return SamplerStatus.OK;
        }

        protected override bool WorldDraw(WorldDraw draw)
        {
            draw.Geometry.Draw(_txt);
            return true;
        }

        private bool CursorHasMoved()
        {
            return _currentPoint.DistanceTo(_prevPoint) > 0.000001;
        }
    }
}
