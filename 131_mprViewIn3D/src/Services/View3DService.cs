/*
 * Finds or makes the 3D view that receives the section box, and makes it the active view. An
 * active non-template 3D view wins. Next comes a non-template 3D view named after the Revit user,
 * and last a new isometric view given that name. Null is returned when there is no document, no 3D
 * view family type, or creation fails.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ModPlusAPI;
using System;
using System.Linq;

namespace mprViewIn3D.Services
{
    public class View3DService
    {
        /// <summary>Возвращает активный 3D-вид, либо переключается на существующий 3D-вид с именем «3D - пользователь», либо создаёт новый, задаёт ему это имя и переключается</summary>
        public static View3D Get3DView()
        {
            UIDocument uidoc = RenbeRia.ModPlus.UiApplication.ActiveUIDocument;
            Document doc = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document;
if(doc == null) return null;
            // Without an application username, the name falls back to "3D - User".
            string username = uidoc.Application?.Application?.Username ?? "User";
string targetName = "3D - " + username;

            // Если уже открыт 3D-вид, который нужно переиспользовать — просто активируем
            if(uidoc.ActiveGraphicalView is View3D existing && !existing.IsTemplate)
            {
                // ActiveView can differ from ActiveGraphicalView, so the view is reassigned only
                // when it is not already the active one.
                if(uidoc.ActiveView?.Id != existing.Id)
                    uidoc.ActiveView = existing;
                return existing;
            }

            // Ищем существующий 3D-вид пользователя
            View3D targetView = new FilteredElementCollector(doc)
            .OfClass(typeof(View3D))
            .Cast<View3D>()
            .FirstOrDefault(v => !v.IsTemplate
                && v.ViewType == ViewType.ThreeD
                && v.Name.Equals(targetName, StringComparison.CurrentCultureIgnoreCase));
            if (targetView != null)
            {
                uidoc.ActiveView = targetView;
                return targetView;
            }

            // Создаём новый 3D-вид
            ViewFamilyType vft = new FilteredElementCollector(doc)
            .OfClass(typeof(ViewFamilyType))
            .Cast<ViewFamilyType>()
            .FirstOrDefault(x => x.ViewFamily == ViewFamily.ThreeDimensional);
            // The type used is the first three-dimensional family type the collector returns; with
            // none, no view is made.
            if(vft == null) return null;
            using(Transaction trans = new Transaction(doc, Language.GetItem("create3D")))
            {
                try
                {
                    trans.Start();
View3D view3 = View3D.CreateIsometric(doc, vft.Id);
                    if(view3 == null)
                    {
                        trans.RollBack();
                        return null;
                    }

                    // If renaming throws, for example because another view already has the name,
                    // the catch rolls back and null is returned.
                    view3.Name = targetName;
                    trans.Commit();
targetView = view3;
            }
                catch
                {
                    if(trans.GetStatus() == TransactionStatus.Started) trans.RollBack();
                    return null;
                }
            }
                // The view is activated only after the transaction has been committed and
                // disposed.
                uidoc.ActiveView = targetView;
            return targetView;
        }
    }
}
