/*
 * Drags an MText with the cursor in the active document's editor until a point is picked or the
 * prompt ends. StartJig stores the text and hands the jig to Editor.Drag, which repeatedly calls
 * Sampler to read a point and move the text, and WorldDraw to display it. Point exposes the last
 * acquired point.
 */
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.GraphicsInterface;
using ModPlusAPI;
using HostMgd.ApplicationServices;
using HostMgd.EditorInput;

namespace solnoriaNotes
{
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
            // Starting from the origin means the first move shifts the text by the cursor's full
            // coordinates; e.g. text at (0,0,0) with the cursor at (5,3,0) moves by (5,3,0) and
            // sits under the cursor.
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
            PromptPointResult res = prompts.AcquirePoint(jigOpts);
            // This is assigned before the status check, so after a cancel Point() returns whatever
            // value the failed prompt result holds.
            _currentPoint = res.Value;
            if (res.Status != PromptStatus.OK) return SamplerStatus.Cancel;
            if (!CursorHasMoved()) return SamplerStatus.NoChange;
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
