/*
 * Base for Revit element wrappers that keeps an element's id, unique id and document, and makes
 * equality and hashing depend on the unique id alone.
 */
namespace fenlaLor.Model.ExcelToSchedule
{
	using Autodesk.Revit.DB;

	public abstract class BaseElementWrapper
	{
		protected BaseElementWrapper(ElementId id, string uniqueId, Document document)
		{
			Id = id;
			UniqueId = uniqueId;
			Document = document;
		}

		public ElementId Id { get; }
		public string UniqueId { get; }
		public Document Document { get; }

		public override int GetHashCode()
		{
			return UniqueId.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			// A non-wrapper argument becomes null here and compares unequal.
			return Equals(obj as BaseElementWrapper);
		}

		public bool Equals(BaseElementWrapper obj)
		{
			return obj != null && obj.UniqueId == UniqueId;
		}
	}
}
