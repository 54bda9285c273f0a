// The AutoCAD add-in (mpTableFromEntities) and the nanoCAD one (solnoriaTableFromEntities) build this file,
// the host's namespaces chosen by the symbol NANOCAD.
#if NANOCAD
namespace solnoriaTableFromEntities.Utils
#else
namespace mpTableFromEntities.Utils
#endif
{
    using System;
    using System.Collections.Generic;
#if NANOCAD
    using HostMgd.EditorInput;
    using Teigha.DatabaseServices;
    using Application = HostMgd.ApplicationServices.Application;
#else
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.EditorInput;
    using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
#endif

    /// <summary>
    /// Выбор объектов, из которых строится таблица
    /// </summary>
    public static class SelectionUtils
    {
        /// <summary>
        /// Типы текстов, из которых берется содержимое ячеек
        /// </summary>
        public static List<Type> GetAllowedTextEntityTypes()
        {
            return new List<Type> { typeof(DBText), typeof(MText) };
        }

        /// <summary>
        /// Типы объектов, из которых берутся линии таблицы
        /// </summary>
        public static List<Type> GetAllowedGeometryEntityTypes()
        {
            return new List<Type> { typeof(Line), typeof(Polyline), typeof(Polyline2d), typeof(Polyline3d) };
        }

        /// <summary>
        /// Выбор текстов и линий пользователем (выбранные до команды объекты берутся сразу)
        /// </summary>
        /// <param name="objectIds">Идентификаторы выбранных объектов</param>
        /// <returns>False, если выбор отменен или ничего не выбрано</returns>
        public static bool GetAllowedObjectsFromUser(out List<ObjectId> objectIds)
        {
            objectIds = new List<ObjectId>();
            var editor = Application.DocumentManager.MdiActiveDocument.Editor;
            var filter = new SelectionFilter(new[] { new TypedValue((int)DxfCode.Start, "TEXT,MTEXT,LINE,LWPOLYLINE,POLYLINE") });
            var result = editor.GetSelection(filter);
            if (result.Status != PromptStatus.OK)
                return false;

            objectIds.AddRange(result.Value.GetObjectIds());
            return objectIds.Count > 0;
        }
    }
}
