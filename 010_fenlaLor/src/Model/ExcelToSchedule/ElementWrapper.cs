/*
 * Wraps a Revit element, keeping the element and its group id beside the identity fields held by
 * the base.
 */
namespace fenlaLor.Model.ExcelToSchedule
{
	using Autodesk.Revit.DB;

	internal class ElementWrapper : BaseElementWrapper
	{
		public ElementWrapper(Element element) : base(element.Id, element.UniqueId, element.Document)
		{
			Element = element;
			GroupId = element.GroupId;
		}

		public Element Element { get; }
		public ElementId GroupId { get; }
	}
}
