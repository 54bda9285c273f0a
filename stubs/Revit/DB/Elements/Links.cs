// Stand-in of the Revit API for running the add-ins here: linked models and CAD imports, model paths, and other
// elements (parts, point clouds, direct shapes, structural connections).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class ModelPath
    {
        internal ModelPath(string path) => Path = path ?? string.Empty;

        internal string Path { get; }

        public bool Empty => Path.Length == 0;

        public override string ToString() => Path;
    }

    public class FilePath : ModelPath
    {
        public FilePath(string path) : base(path)
        {
        }
    }

    public static class ModelPathUtils
    {
        public static ModelPath ConvertUserVisiblePathToModelPath(string strPath) => new ModelPath(strPath);

        public static string ConvertModelPathToUserVisiblePath(ModelPath path) => path?.Path ?? string.Empty;
    }

    public class ExternalFileReference
    {
        public ExternalFileReference(ModelPath path, ExternalFileReferenceType type)
        {
            Path = path;
            ExternalFileReferenceType = type;
        }

        internal ModelPath Path { get; set; }

        public ExternalFileReferenceType ExternalFileReferenceType { get; }

        /// <summary>
        /// Only whether the file exists on disk decides the status here, so an unloaded link whose
        /// file is present still reads Loaded; Revit reports an unloaded link as Unloaded.
        /// </summary>
        public LinkedFileStatus GetLinkedFileStatus() =>
            File.Exists(Path?.Path ?? string.Empty) ? LinkedFileStatus.Loaded : LinkedFileStatus.NotFound;

        /// <summary>
        /// Gives the stored path unchanged, the same as GetPath; in Revit a relative stored path
        /// comes back resolved to an absolute one.
        /// </summary>
        public ModelPath GetAbsolutePath() => Path;

        public ModelPath GetPath() => Path;
    }

    public enum ExternalFileReferenceType
    {
        RevitLink,
        CADLink,
    }

    /// <summary>A linked model: its type holds the path, its instance the link document and the placement.</summary>
    public class RevitLinkType : ElementType
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_RvtLinks;

        internal Document LinkDocument { get; set; }

        /// <summary>
        /// Always false in this stub, while Revit gives true for a link nested inside another
        /// linked model.
        /// </summary>
        public bool IsNestedLink => false;

        public bool LocallyUnloaded { get; set; }

        public static bool IsLoaded(Document document, ElementId typeId) =>
            (document.GetElement(typeId) as RevitLinkType)?.LinkDocument != null;

        public LinkLoadResult LoadFrom(ModelPath path, WorksetConfiguration config)
        {
            ExternalFileReference = new ExternalFileReference(path, ExternalFileReferenceType.RevitLink);
            var result = Reload();
            config?.ApplyTo(LinkDocument);
            return result;
        }

        public LinkLoadResult Load()
        {
            LocallyUnloaded = false;
            return Reload();
        }

        /// <summary>False where another open document has a link type that holds the same link document.</summary>
        public bool IsNotLoadedIntoMultipleOpenDocuments() =>
            LinkDocument == null || Document.Application.Documents.OfType<Document>().Count(d =>
                new FilteredElementCollector(d).OfClass(typeof(RevitLinkType)).Cast<RevitLinkType>().Any(t => t.LinkDocument == LinkDocument)) <= 1;

        public LinkLoadResult Reload()
        {
            var path = ExternalFileReference?.Path?.Path;
            LinkDocument = string.IsNullOrEmpty(path) ? LinkDocument : Document.Application.OpenDocumentFile(path) ?? LinkDocument;
            if (LinkDocument != null)
                LinkDocument.IsLinked = true;
            return new LinkLoadResult(LinkDocument != null ? LinkLoadResultType.LinkLoaded : LinkLoadResultType.LinkNotFound) { ElementId = Id };
        }

        /// <summary>
        /// The callback is never called here; Revit asks it whether to save changed shared
        /// coordinates before unloading.
        /// </summary>
        public void Unload(ISaveSharedCoordinatesCallback callback) => LinkDocument = null;

        public void UnloadLocally(ISaveSharedCoordinatesCallback callback)
        {
            LinkDocument = null;
            LocallyUnloaded = true;
        }

        public static LinkLoadResult Create(Document document, ModelPath path, RevitLinkOptions options)
        {
            var type = document.AddElement(new RevitLinkType { Name = System.IO.Path.GetFileName(path.Path) });
            var result = type.LoadFrom(path, options?.WorksetConfiguration);
            result.ElementId = type.Id;
            return result;
        }
    }

    public class LinkLoadResult
    {
        internal LinkLoadResult(LinkLoadResultType type) => LoadResult = type;

        public LinkLoadResultType LoadResult { get; }

        public ElementId ElementId { get; internal set; } = ElementId.InvalidElementId;
    }

    public enum LinkLoadResultType
    {
        LinkLoaded,
        LinkNotFound,
    }

    public interface ISaveSharedCoordinatesCallback
    {
        SaveModifiedLinksOptions GetSaveModifiedLinksOption(RevitLinkType link);
    }

    public enum SaveModifiedLinksOptions
    {
        SaveLinks,
        DoNotSaveLinks,
    }

    public class RevitLinkOptions
    {
        public RevitLinkOptions(bool relative) => IsRelative = relative;

        public RevitLinkOptions(bool relative, WorksetConfiguration config) : this(relative) => WorksetConfiguration = config;

        public bool IsRelative { get; }

        public WorksetConfiguration WorksetConfiguration { get; }
    }

    public class RevitLinkInstance : Instance
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_RvtLinks;

        public Transform Transform { get; set; } = Transform.Identity;

        public override Transform GetTransform() => Transform;

        /// <summary>Moves the link so that its base point meets the host's (the base points being at the origins here).</summary>
        public void MoveBasePointToHostBasePoint(bool resetToTheEastWestNorthSouth) => Transform = Transform.Identity;

        public Document GetLinkDocument() => (Document?.GetElement(GetTypeId()) as RevitLinkType)?.LinkDocument;

        public static RevitLinkInstance Create(Document document, ElementId revitLinkTypeId) => Create(document, revitLinkTypeId, ImportPlacement.Origin);

        /// <summary>
        /// The placement argument is ignored and the instance keeps the identity transform; Revit
        /// positions the link by the placement, such as by shared coordinates.
        /// </summary>
        public static RevitLinkInstance Create(Document document, ElementId revitLinkTypeId, ImportPlacement placement)
        {
            var instance = new RevitLinkInstance();
            instance.ChangeTypeId(revitLinkTypeId);
            return document.AddElement(instance);
        }
    }

    public class CADLinkType : ElementType
    {
        internal string PathName { get; set; }

        public ExternalResourceLoadStatus LoadFrom(string path)
        {
            PathName = path;
            ExternalFileReference = new ExternalFileReference(new ModelPath(path), ExternalFileReferenceType.CADLink);
            return File.Exists(path) ? ExternalResourceLoadStatus.Success : ExternalResourceLoadStatus.Failure;
        }

        public ExternalResourceLoadStatus Reload() => LoadFrom(PathName);

        /// <summary>
        /// Empty body in this stub, so the CAD link stays as it was, whereas Revit unloads it.
        /// </summary>
        public void Unload()
        {
        }
    }

    public enum ExternalResourceLoadStatus
    {
        Success,
        Failure,
    }

    public class ImportInstance : Instance
    {
        public bool IsLinked { get; set; } = true;

        public Transform Transform { get; set; } = Transform.Identity;

        public override Transform GetTransform() => Transform;
    }

    public class DWGImportOptions
    {
        public bool ThisViewOnly { get; set; }

        public ImportPlacement Placement { get; set; } = ImportPlacement.Origin;

        public ImportUnit Unit { get; set; } = ImportUnit.Default;

        public ImportColorMode ColorMode { get; set; }
    }

    public class Part : Element
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Parts;

        internal List<LinkElementId> Sources = new List<LinkElementId>();

        public ICollection<LinkElementId> GetSourceElementIds() => Sources.ToList();
    }

    public class DividedSurface : Element
    {
        public ElementId HostId { get; set; } = ElementId.InvalidElementId;

        public Element Host => Document?.GetElement(HostId);
    }

    public class PointCloudInstance : Instance
    {
        internal List<string> Scans = new List<string>();
        internal List<string> Regions = new List<string>();

        public IList<string> GetScans() => Scans.ToList();

        public IList<string> GetRegions() => Regions.ToList();
    }

    public class DirectShape : Element
    {
        public void SetShape(IList<GeometryObject> shape)
        {
            GeometryObjects.Clear();
            GeometryObjects.AddRange(shape);
        }

        public static DirectShape CreateElement(Document document, ElementId categoryId)
        {
            var shape = new DirectShape { Category = Category.GetCategory(document, categoryId) };
            return document.AddElement(shape);
        }
    }

    public class StructuralConnectionHandler : Element
    {
    }
}
