/*
 * Lists the CAD files linked into a Revit document as LinkItem rows and links new DWG files. It
 * also deletes, unloads, loads, reloads or repoints existing links. Every operation finds
 * ImportInstance or CADLinkType elements with a FilteredElementCollector and matches existing
 * links by comparing the type's Name with LinkItem.Name. WorksetHelper supplies the workset names
 * and tooltips shown for each row. When Add is asked to, it places a new link in a user workset
 * named after the file. Unloading deletes the instance but keeps its CADLinkType, so TryLoad can
 * later link the file again from the path stored on that type.
 */
namespace obmeRio.Handlers
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Enums;
    using Helpers;
    using Models;
    using ModPlusAPI;

    public class CadLinkHandler : LinkHandlerBase
    {
        /// <summary>
        /// A null item gives a null Type, which differs from Cad, so the method returns false
        /// instead of throwing.
        /// </summary>
        public override bool CanHandle(LinkItem item)
        {
            return item?.Type == LinkType.Cad;
        }

        public override IEnumerable<LinkItem> CollectLinks(Document document)
        {
            var links = new List<LinkItem>();
            // The collector also returns plain imports, so the IsLinked filters below keep only
            // linked files.
            var importInstances = new FilteredElementCollector(document)
                .OfClass(typeof(ImportInstance))
                .Cast<ImportInstance>()
                .ToList();
            // Groups linked instances by type so each row can show the worksets of all placements
            // of the same file. A DWG placed three times gives one group of three.
            var instancesByTypeId = importInstances
                .Where(importInstance => importInstance.IsLinked)
                .GroupBy(importInstance => importInstance.GetTypeId())
                .ToDictionary(group => group.Key, group => group.ToList());
            // One row is added per linked instance, not per type, so a file placed three times
            // yields three rows with the same name and the same instance-workset data.
            foreach (var importInstance in importInstances)
            {
                if (!importInstance.IsLinked)
                {
                    continue;
                }
                // Instances whose type element is missing or is not a CADLinkType are skipped.
                if (!(document.GetElement(importInstance.GetTypeId()) is CADLinkType linkType))
                {
                    continue;
                }
                // Only types backed by an external file reference have a path to read.
                if (!linkType.IsExternalFileReference())
                {
                    continue;
                }
                ExternalFileReference extRef = linkType.GetExternalFileReference();
                string path = ModelPathUtils.ConvertModelPathToUserVisiblePath(extRef.GetAbsolutePath());
                string name = linkType.Name;
                var worksetName = WorksetHelper.GetWorksetName(linkType);
                // The current instance passed the IsLinked check, so its type id is a key of
                // instancesByTypeId, and the lookup finds all placements of this type.
                var instanceWorksetNames = instancesByTypeId.TryGetValue(importInstance.GetTypeId(), out var typeInstances)
                    ? typeInstances.Select(WorksetHelper.GetWorksetName).ToList()
                    : new List<string>();
                // Text is the single instance workset, "-" when there is none, or the localized
                // "diffWorkset" label with a tooltip when the placements differ.
                var instanceWorkset = WorksetHelper.CreateInstanceWorksetDisplay(instanceWorksetNames);
                var status = LinkStatusType.Loaded;
                // This scan yields only Loaded or NotFound. A row is NotFound when the path is
                // empty or the file cannot be reached.
                if (string.IsNullOrEmpty(path) || !LinkHelper.IsFileAccessible(path))
                {
                    status = LinkStatusType.NotFound;
                }

                // GetCommonInstanceWorksetId returns a real id only when every placement shares
                // one workset; otherwise it returns InvalidWorksetId.
                var instances = typeInstances ?? new List<ImportInstance>();
                links.Add(new LinkItem
                {
                    Name = name,
                    Type = LinkType.Cad,
                    Status = status,
                    Path = path ?? string.Empty,
                    WorksetName = worksetName,
                    FirstInstanceWorksetName = instanceWorksetNames.FirstOrDefault() ?? string.Empty,
                    WorksetToolTip = WorksetHelper.CreateLinkWorksetToolTip(worksetName, instanceWorksetNames),
                    InstanceWorksetName = instanceWorkset.Text,
                    InstanceWorksetToolTip = instanceWorkset.ToolTip,
                    SelectedTypeWorksetId = linkType.WorksetId,
                    SelectedInstanceWorksetId = GetCommonInstanceWorksetId(instances),
                    SelectedTypeWorksetName = worksetName,
                    SelectedInstanceWorksetName = instanceWorkset.Text
                });
            }

            return links;
        }

        public override void Add(Document document, string filePath, LinkOptions options)
        {
            // Maps the user's positioning choice to Revit placement. Any value not listed falls
            // back to Origin.
            ImportPlacement placement;
            switch (options.Positioning)
            {
                case LinkPositioningType.SharedCoordinates:
                    placement = ImportPlacement.Shared;
                    break;
                case LinkPositioningType.OriginToOrigin:
                    placement = ImportPlacement.Origin;
                    break;
                case LinkPositioningType.CenterToCenter:
                    placement = ImportPlacement.Centered;
                    break;
                case LinkPositioningType.ProjectBasePoint:
                    placement = ImportPlacement.Site;
                    break;
                default:
                    placement = ImportPlacement.Origin;
                    break;
            }

            // These are the same import settings TryLoad uses, except that TryLoad always places
            // at Origin.
            var importOptions = new DWGImportOptions
            {
                Placement = placement,
                ColorMode = ImportColorMode.Inverted,
                Unit = ImportUnit.Default
            };
            // A failed link or an invalid id ends the method silently, with no exception and no
            // workset changes.
            if (!document.Link(filePath, importOptions, null, out var eid) || eid == ElementId.InvalidElementId)
                return;
            var importInstance = document.GetElement(eid) as ImportInstance;
            var linkTypeId = importInstance?.GetTypeId();
            // linkType stays null when the instance is missing or its type is not a CAD link type;
            // Assign ignores null elements.
            var linkType = linkTypeId != null && linkTypeId != ElementId.InvalidElementId ? document.GetElement(linkTypeId) as CADLinkType : null;
            // A same-name workset takes priority for both the instance and the type. Otherwise the
            // instance uses InstanceWorksetId and falls back to WorksetId, and the type uses
            // WorksetId. For example, with the option off, InstanceWorksetId null and WorksetId 5,
            // both go to workset 5.
            var targetWorksetId = ResolveTargetWorksetId(document, filePath, options);
            WorksetHelper.Assign(importInstance, targetWorksetId ?? options.InstanceWorksetId ?? options.WorksetId);
            WorksetHelper.Assign(linkType, targetWorksetId ?? options.WorksetId);
        }

        /// <summary>
        /// Returns null when the option is off, when the built name is empty, or when no workset
        /// can be found or created, which includes non-workshared documents. For example, the
        /// prefix " X-" with the file Plan.dwg gives "X-Plan".
        /// </summary>
        private static WorksetId ResolveTargetWorksetId(Document document, string filePath, LinkOptions options)
        {
            if (options?.PlaceInSameNameWorkset != true)
                return null;
            var worksetName = WorksetHelper.BuildWorksetName(filePath, options.WorksetNamePrefix);
            if (string.IsNullOrEmpty(worksetName))
                return null;
            var worksetId = WorksetHelper.GetOrCreateUserWorkset(document, worksetName);
            return worksetId == WorksetId.InvalidWorksetId ? null : worksetId;
        }

        /// <summary>
        /// Deletes the first instance whose type name matches, then that type, and reports true. It
        /// returns false when no instance matches.
        /// </summary>
        public override bool TryDelete(Document document, LinkItem item)
        {
            var importInstances = new FilteredElementCollector(document)
                .OfClass(typeof(ImportInstance))
                .Cast<ImportInstance>()
                .ToList();
            foreach (var importInstance in importInstances)
            {
                if (!(document.GetElement(importInstance.GetTypeId()) is CADLinkType linkType) || linkType.Name != item.Name)
                {
                    continue;
                }
                document.Delete(importInstance.Id);
                document.Delete(linkType.Id);
                return true;
            }

            return false;
        }

        /// <summary>
        /// An already loaded row returns false. A missing file throws FileNotFoundException with a
        /// localized message that names the link.
        /// </summary>
        public override bool TryLoad(Document document, LinkItem item)
        {
            if (item.Status == LinkStatusType.Loaded)
                return false;
            if (item.Status == LinkStatusType.NotFound)
                throw new System.IO.FileNotFoundException(string.Format(Language.GetItem("handlerLinkFileNotFoundFormat"), item.Name));
            // The first type with the row's name supplies the path, and the file is linked again
            // at Origin as a new instance.
            var linkType = new FilteredElementCollector(document)
                .OfClass(typeof(CADLinkType))
                .Cast<CADLinkType>()
                .FirstOrDefault(t => t.Name == item.Name);
            if (linkType == null)
                return false;
            var extRef = linkType.GetExternalFileReference();
            string linkPath = ModelPathUtils.ConvertModelPathToUserVisiblePath(extRef.GetAbsolutePath());
            var linkOptions = new DWGImportOptions
            {
                Placement = ImportPlacement.Origin,
                ColorMode = ImportColorMode.Inverted,
                Unit = ImportUnit.Default
            };
            document.Link(linkPath, linkOptions, null, out ElementId linkInstanceId);
            // Success depends only on the out id. The bool returned by Link is not checked here.
            return linkInstanceId != ElementId.InvalidElementId;
        }

        /// <summary>
        /// Here "unload" deletes the first matching instance but leaves its CADLinkType in place.
        /// TryLoad depends on that type to find the path again.
        /// </summary>
        public override bool TryUnload(Document document, LinkItem item)
        {
            if (item.Status == LinkStatusType.Unloaded)
                return false;
            if (item.Status == LinkStatusType.NotFound)
                throw new System.IO.FileNotFoundException(string.Format(Language.GetItem("handlerLinkFileNotFoundFormat"), item.Name));
            var importInstances = new FilteredElementCollector(document)
                .OfClass(typeof(ImportInstance))
                .Cast<ImportInstance>()
                .ToList();
            foreach (var importInstance in importInstances)
            {
                if (!(document.GetElement(importInstance.GetTypeId()) is CADLinkType linkType) || linkType.Name != item.Name)
                {
                    continue;
                }
                document.Delete(importInstance.Id);
                return true;
            }

            return false;
        }

        /// <summary>
        /// CAD links have no separate local unload, so this does exactly what TryUnload does.
        /// </summary>
        public override bool TryUnloadLocally(Document document, LinkItem item) => TryUnload(document, item);

        /// <summary>
        /// Only NotFound is rejected; a loaded or unloaded row is reloaded alike. The method
        /// returns true whenever a type with the name exists, whatever Reload reports.
        /// </summary>
        public override bool TryReload(Document document, LinkItem item)
        {
            if (item.Status == LinkStatusType.NotFound)
                throw new System.IO.FileNotFoundException(string.Format(Language.GetItem("handlerLinkFileNotFoundFormat"), item.Name));
            var linkType = new FilteredElementCollector(document)
                .OfClass(typeof(CADLinkType))
                .Cast<CADLinkType>()
                .FirstOrDefault(t => t.Name == item.Name);
            if (linkType == null)
                return false;
            linkType.Reload();
            return true;
        }

        public override bool TryUpdatePath(Document document, LinkItem item, string newPath)
        {
            // A blank path returns false before the document is searched.
            if (string.IsNullOrWhiteSpace(newPath))
                return false;
            var importInstances = new FilteredElementCollector(document)
                .OfClass(typeof(ImportInstance))
                .Cast<ImportInstance>()
                .ToList();
            // The search starts from instances, so only a type with at least one placement can be
            // repointed. The adapter's result for that type's id is returned.
            foreach (var importInstance in importInstances)
            {
                if (!(document.GetElement(importInstance.GetTypeId()) is CADLinkType linkType) || linkType.Name != item.Name)
                {
                    continue;
                }

                var newLinkPath = ModelPathUtils.ConvertUserVisiblePathToModelPath(newPath);
                return ExternalFileUtilsAdapter.UpdateExternalFileReference(document, linkType.Id, newLinkPath);
            }

            return false;
        }
    }
}
