using System.Linq;
using Autodesk.Revit.DB;

namespace mprDimByLine.Services
{
    /// <summary>
    /// Reference fix helper
    /// </summary>
    public static class ReferenceHelper
    {
        /// <summary>
        /// Fix reference
        /// </summary>
        /// <param name="reference">Source reference</param>
        /// <param name="doc">Active document</param>
        /// <param name="element">Source element</param>
        /// <param name="revitLinkInstance">Revit link instance (optional)</param>
        /// <returns>Actual reference</returns>
        public static Reference FixReference(
            this Reference reference,
            Document doc,
            Element element,
            RevitLinkInstance revitLinkInstance)
        {
            // Host element: if the element's UniqueId already appears in the stable string, the
            // reference is returned as it is.
            if (revitLinkInstance == null)
            {
                var rep = reference.ConvertToStableRepresentation(doc);
                var repSplit = rep.Split(':');

                // взять uniqueId элемента type_elementId:uniqueId или type_elementId:uniqueId:type:symbolId:type
                // проверить наличие этого элемента в ссылке
                // если элемент не найден в ссылке - построить новую представленность единственная проблема - порядок элементов в ссылке - нужно пересобирать
                // если элемент найден - вернуть ссылку как есть
                var desUid = element.UniqueId;
                if (repSplit.Contains(desUid))
                    return reference;
                var newRep = string.Empty;

                // For family instances the element's UniqueId with an INSTANCE prefix is put in
                // front of the whole old representation.
                if (element is FamilyInstance)
                {
                    newRep = desUid + ":0:INSTANCE:";
                    foreach (var s in repSplit)
                        newRep += $"{s}:";
                }
                else
                {
                    // type_elementId:uniqueId:type:symbolId:type --> type_elementId:uniqueId:type:symbolId
                    newRep = desUid + ":";
                    // For other elements the first token is replaced by the element's UniqueId and
                    // the rest is kept.
                    for (int i = 1; i < repSplit.Length; i++)
                        newRep += $"{repSplit[i]}:";
                }

                // The loops above leave a trailing separator, which must be removed before
                // parsing.
                newRep = newRep.TrimEnd(':');
                return Reference.ParseFromStableRepresentation(doc, newRep);
            }
            else
            {
                // https://forums.autodesk.com/t5/revit-api-forum/fixing-dimensioning-reference/td-p/10813825
                // map link reference to host reference
                var linkRevitUniqueId = revitLinkInstance.UniqueId;
                var desUid = element.Id.ToString();

                // Datum elements in links are referenced by a fixed surface token on the link
                // instance.
                if (element is Grid || element is Level || element is ReferencePlane)
                {
                    var linkReferenceStableStr = linkRevitUniqueId + ":0:RVTLINK:" + desUid + ":0:SURFACE";

                    return Reference.ParseFromStableRepresentation(doc, linkReferenceStableStr);
                }

                var s = reference.ConvertToStableRepresentation(element.Document);

                // GeometryObject:
                // "2acc39cf-1743-422b-903b-d28d96eaba46-0079f9fb:420106:RVTLINK:608337:6c8b1abd-0022-0003-8c35-180c213e4fd2-00000207:2"
                // ElementID of linked Element:
                // "2acc39cf-1743-422b-903b-d28d96eaba46-0079f9fb:420106:RVTLINK:608337:1548093:2"
                // Linked Instance Element UniqueId: 6c8b1abd-0022-0003-8c35-180c213e4fd2-000001f8
                // Linked file ElementId: 12624141

                // Split
                var arr = s.Split(':');
                // The host string is the link's UniqueId, then RVTLINK, the linked element id, and
                // the second and third tokens of the linked reference.
                var format = linkRevitUniqueId + ":0:RVTLINK:" + desUid + ":" + arr[1] + ":" + arr[2];

                return Reference.ParseFromStableRepresentation(doc, format);
            }
        }
    }
}
