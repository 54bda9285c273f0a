namespace mprInteriorPlanDimensions.Models.Wrappers
{
    using Autodesk.Revit.DB;
    using RenbeRia.Utils;
    using ModPlusAPI;

    /// <summary>
    /// ViewRange wrapper
    /// </summary>
    public class ViewRangeWrapper
    {
        /// <summary>Initializes a new instance of the <see cref="ViewRangeWrapper"/> class.</summary>
        public ViewRangeWrapper(ViewPlan viewPlan)
        {
            // The cut plane offset is relative to the level of the plan, in internal feet.
            PlaneHeight = viewPlan.GetViewRange().GetOffset(PlanViewPlane.CutPlane);
            PlaneLevel = viewPlan.GenLevel;
            // Absolute cut height, e.g. level at 3.0 ft plus offset 4.0 ft gives 7.0 ft.
            TotalHeight = PlaneHeight + PlaneLevel.ProjectElevation;
            // The display text shows the offset converted to millimetres.
            Name = $"{PlaneLevel.Name} {Language.GetItem("h42")}: {PlaneHeight.FtToMm()}";
        }

        /// <summary>ViewRange display name</summary>
        public string Name { get; }

        /// <summary>PlaneHeight + PlaneLevel.ProjectElevation</summary>
        public double TotalHeight { get; }

        /// <summary>Level for view plan</summary>
        public Level PlaneLevel { get; }

        /// <summary>Cut plane height offset</summary>
        public double PlaneHeight { get; }
    }
}
