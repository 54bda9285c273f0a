/*
 * Holds the settings used when adding a link: placement, workset choices, and the rules for naming
 * a same-name workset.
 */
namespace obmeRio.Handlers
{
    using Autodesk.Revit.DB;
    using Enums;

    public class LinkOptions
    {
        public LinkPositioningType Positioning { get; set; }

        public OnAddBehaviorType OnAddBehavior { get; set; }

        public WorksetId WorksetId { get; set; }

        /// <summary>
        /// CadLinkHandler.Add puts the new instance here and falls back to WorksetId when this is
        /// null.
        /// </summary>
        public WorksetId InstanceWorksetId { get; set; }

        public string LinkedWorksetsCloseNamePart { get; set; }

        public bool PlaceInSameNameWorkset { get; set; }

        public string WorksetNamePrefix { get; set; }

        /// <summary>
        /// Copies each property by assignment, so the WorksetId objects are shared with the source,
        /// not duplicated.
        /// </summary>
        public LinkOptions Clone()
        {
            return new LinkOptions
            {
                Positioning = this.Positioning,
                OnAddBehavior = this.OnAddBehavior,
                WorksetId = this.WorksetId,
                InstanceWorksetId = this.InstanceWorksetId,
                LinkedWorksetsCloseNamePart = this.LinkedWorksetsCloseNamePart,
                PlaceInSameNameWorkset = this.PlaceInSameNameWorkset,
                WorksetNamePrefix = this.WorksetNamePrefix
            };
        }
    }
}
