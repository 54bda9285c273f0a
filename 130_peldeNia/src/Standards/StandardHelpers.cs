namespace peldeNia.Standards
{
    using System.IO;
    using HostMgd.ApplicationServices;
    using ModPlusAPI;
    using peldeNia.Models;
    using peldeNia.Services;
    using Teigha.DatabaseServices;

    /// <summary>
    /// Вспомогательные методы стандартов: имена и идентификаторы типов линий, стрелок и текстовых стилей
    /// </summary>
    public static class StandardHelpers
    {
        /// <summary>
        /// Вспомогательный чертеж, в котором хранятся блоки стрелок сохраненных стилей
        /// </summary>
        public static string HelperDwgFileName => Path.Combine(Constants.UserDataDirectory, "peldeNiaHelper.dwg");

        /// <summary>
        /// Создать вспомогательный чертеж, если его нет
        /// </summary>
        public static void ExtractHelperDwg()
        {
            if (File.Exists(HelperDwgFileName))
                return;
            Directory.CreateDirectory(Path.GetDirectoryName(HelperDwgFileName));
            using (var helperDb = new Database(true, true))
            {
                helperDb.SaveAs(HelperDwgFileName, DwgVersion.AC1027);
            }
        }

        /// <summary>
        /// Имя типа линий; пустая строка для пустого идентификатора
        /// </summary>
        public static string GetLineTypeName(this ObjectId lineTypeId)
        {
            return GetName<LinetypeTableRecord>(lineTypeId);
        }

        /// <summary>
        /// Тип линий текущего чертежа по имени. Пустое имя - пустой идентификатор; тип линий, которого
        /// нет в чертеже, заменяется сплошным
        /// </summary>
        public static ObjectId GetLineTypeObjectId(string lineTypeName)
        {
            if (string.IsNullOrEmpty(lineTypeName))
                return ObjectId.Null;
            var db = Application.DocumentManager.MdiActiveDocument.Database;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var lineTypes = (LinetypeTable)tr.GetObject(db.LinetypeTableId, OpenMode.ForRead);
                var id = lineTypes.Has(lineTypeName) ? lineTypes[lineTypeName]
                    : lineTypes.Has("Continuous") ? lineTypes["Continuous"] : ObjectId.Null;
                tr.Commit();
                return id;
            }
        }

        /// <summary>
        /// Имя блока стрелки; пустая строка для стрелки по умолчанию (пустой идентификатор)
        /// </summary>
        public static string GetArrowBlockName(this ObjectId arrowBlockId)
        {
            return GetName<BlockTableRecord>(arrowBlockId);
        }

        /// <summary>
        /// Блок стрелки текущего чертежа по имени. Стандартную стрелку чертеж получает через размерную
        /// переменную, иная берется из вспомогательного чертежа. Пустое имя - стрелка по умолчанию
        /// </summary>
        /// <param name="arrowName">Имя блока стрелки</param>
        /// <param name="sysVarName">Размерная переменная стрелки (Dimblk, Dimblk1, Dimblk2, Dimldrblk)</param>
        public static ObjectId GetArrowObjectId(string arrowName, string sysVarName)
        {
            if (string.IsNullOrEmpty(arrowName))
                return ObjectId.Null;
            var db = Application.DocumentManager.MdiActiveDocument.Database;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var blockTable = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                if (!blockTable.Has(arrowName))
                {
                    // Setting the variable makes the host add a standard arrow block; the old value
                    // is put back at once.
                    var oldValue = Application.GetSystemVariable(sysVarName) as string;
                    try
                    {
                        Application.SetSystemVariable(sysVarName, arrowName);
                    }
                    catch (Teigha.Runtime.Exception)
                    {
                        // not a standard arrow
                    }

                    Application.SetSystemVariable(sysVarName, string.IsNullOrEmpty(oldValue) ? "." : oldValue);
                }

                if (!blockTable.Has(arrowName))
                    CopyArrowFromHelperDwg(db, arrowName);

                var id = blockTable.Has(arrowName) ? blockTable[arrowName] : ObjectId.Null;
                tr.Commit();
                return id;
            }
        }

        /// <summary>
        /// Данные текстового стиля по идентификатору
        /// </summary>
        public static TextStyleData GetTextStyleByObjectId(this ObjectId textStyleId)
        {
            if (textStyleId.IsNull)
                return null;
            using (var tr = textStyleId.Database.TransactionManager.StartTransaction())
            {
                var data = TextServise.ToData(tr.GetObject(textStyleId, OpenMode.ForRead) as TextStyleTableRecord);
                tr.Commit();
                return data;
            }
        }

        private static string GetName<T>(ObjectId id)
            where T : SymbolTableRecord
        {
            if (id.IsNull)
                return string.Empty;
            using (var tr = id.Database.TransactionManager.StartTransaction())
            {
                var name = (tr.GetObject(id, OpenMode.ForRead) as T)?.Name ?? string.Empty;
                tr.Commit();
                return name;
            }
        }

        private static void CopyArrowFromHelperDwg(Database db, string arrowName)
        {
            if (!File.Exists(HelperDwgFileName))
                return;
            using (var helperDb = new Database(false, true))
            {
                helperDb.ReadDwgFile(HelperDwgFileName, FileShare.ReadWrite, true, string.Empty);
                var ids = new ObjectIdCollection();
                using (var tr = helperDb.TransactionManager.StartTransaction())
                {
                    var blockTable = (BlockTable)tr.GetObject(helperDb.BlockTableId, OpenMode.ForRead);
                    if (blockTable.Has(arrowName))
                        ids.Add(blockTable[arrowName]);
                    tr.Commit();
                }

                if (ids.Count > 0)
                    helperDb.WblockCloneObjects(ids, db.BlockTableId, new IdMapping(), DuplicateRecordCloning.Ignore, false);
            }
        }
    }
}
