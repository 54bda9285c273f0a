/*
 * Lets the user drag an entity to a picked insertion point. Sampler reads the cursor point and
 * reports whether it moved, and Update writes that point to the entity's position.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using ModPlusAPI;
using Table = Autodesk.AutoCAD.DatabaseServices.Table;

namespace mpTotals
{
    internal class TableJig : EntityJig
    {
        private Point3d _mInsertPt;
        private Point3d _mActualPoint;

        public TableJig(BlockReference table) : base(table)
        {
            _mInsertPt = table.Position;
        }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            var jigOpts = new JigPromptPointOptions
            {
                UserInputControls =
                    UserInputControls.Accept3dCoordinates |
                    UserInputControls.NoZeroResponseAccepted |
                    UserInputControls.AcceptOtherInputString |
                    UserInputControls.NoNegativeResponseAccepted,
                Message = "\n" + Language.GetItem("h54")
            };

            var res = prompts.AcquirePoint(jigOpts);
            // Returning NoChange for the same point skips an update and redraw on each sample
            // where the cursor has not moved.
            if (_mActualPoint == res.Value)
                return SamplerStatus.NoChange;
            _mActualPoint = res.Value;
            return SamplerStatus.OK;
        }

        protected override bool Update()
        {
            try
            {
                _mInsertPt = _mActualPoint;
                ((Table)Entity).Position = _mInsertPt;
            }
            catch (Exception)
            {
                // Any exception while moving makes Update return false, which reports that the
                // entity was not updated.
                return false;
            }

            return true;
        }
    }
}
