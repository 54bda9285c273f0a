// One source for mpSheetNumbers (AutoCAD) and solnoriaSheetNumbers (nanoCAD, symbol NANOCAD).
#if NANOCAD
namespace solnoriaSheetNumbers.Services
#else
namespace mpSheetNumbers.Services
#endif
{
    using System.Collections.Generic;
    using System.Linq;
    using Models;
#if NANOCAD
    using Teigha.DatabaseServices;
    using Teigha.Geometry;
#else
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.Geometry;
#endif

    /// <summary>
    /// Листы чертежа и их номера. Лист - это лист (вкладка) пространства листа или, в пространстве модели,
    /// форматка ModPlus. На листе ищутся форматка (объект с расширенными данными приложения
    /// <see cref="MpFormatsApplicationName"/>) и штамп (таблица стиля <see cref="StampTableStyleName"/>).
    /// Номер листа в документе пишется в графу "Лист" штампа, номер в томе - в атрибут
    /// <see cref="NumberAttributeTag"/> форматки (её поле для номера)
    /// </summary>
    public static class SheetNumbersService
    {
        /// <summary>
        /// Имя зарегистрированного приложения, чьи расширенные данные отмечают форматки ModPlus
        /// </summary>
        public const string MpFormatsApplicationName = "mpFormats";

        /// <summary>
        /// Стиль таблиц штампов (основных надписей): наименование листа - в ячейке (1, 0), номер листа
        /// ("Лист") - в ячейке (1, 1)
        /// </summary>
        public const string StampTableStyleName = "Основная надпись";

        /// <summary>
        /// Тег атрибута форматки, в который пишется номер листа в томе
        /// </summary>
        public const string NumberAttributeTag = "НОМЕР";

        private const int SheetRow = 1;
        private const int NameColumn = 0;
        private const int NumberColumn = 1;

        /// <summary>
        /// Листы пространства листа в порядке вкладок
        /// </summary>
        /// <param name="tr">Транзакция</param>
        /// <param name="db">Чертёж</param>
        public static List<LayoutSheet> GetLayoutSheets(Transaction tr, Database db)
        {
            var result = new List<LayoutSheet>();
            var layouts = (DBDictionary)tr.GetObject(db.LayoutDictionaryId, OpenMode.ForRead);
            foreach (DBDictionaryEntry entry in layouts)
            {
                var layout = (Layout)tr.GetObject(entry.Value, OpenMode.ForRead);
                if (layout.ModelType)
                    continue;
                var (format, stamp) = FindFormatAndStamp(Entities(tr, layout.BlockTableRecordId));
                var (name, number) = StampValues(stamp);
                result.Add(new LayoutSheet
                {
                    LayoutName = layout.LayoutName,
                    LayoutTabOrder = layout.TabOrder,
                    HasMpFormat = format != null,
                    HasMpStamp = stamp != null,
                    HasSheetName = !string.IsNullOrWhiteSpace(name),
                    SheetName = name,
                    NumberInDoc = number,
                    NumberInVolume = NumberAttribute(tr, format, OpenMode.ForRead)?.TextString ?? string.Empty,
                });
            }

            return result.OrderBy(s => s.LayoutTabOrder).ToList();
        }

        /// <summary>
        /// Листы пространства модели: форматки ModPlus, сверху вниз и слева направо
        /// </summary>
        /// <param name="tr">Транзакция</param>
        /// <param name="db">Чертёж</param>
        public static List<ModelSheet> GetModelSheets(Transaction tr, Database db)
        {
            var entities = Entities(tr, SymbolUtilityServices.GetBlockModelSpaceId(db));
            var formats = entities.Where(IsMpFormat)
                .OrderByDescending(f => f.GeometricExtents.MaxPoint.Y)
                .ThenBy(f => f.GeometricExtents.MinPoint.X);
            var result = new List<ModelSheet>();
            foreach (var format in formats)
            {
                var extents = format.GeometricExtents;
                var stamp = entities.OfType<Table>().FirstOrDefault(t => IsStamp(t) && IsInside(t.Position, extents));
                var (name, number) = StampValues(stamp);
                var numberAttribute = NumberAttribute(tr, format, OpenMode.ForRead);
                result.Add(new ModelSheet
                {
                    FormatObjectId = format.ObjectId,
                    StampObjectId = stamp?.ObjectId ?? ObjectId.Null,
                    HasFieldForNumber = numberAttribute != null,
                    HasMpStamp = stamp != null,
                    HasSheetName = !string.IsNullOrWhiteSpace(name),
                    SheetName = name,
                    NumberInDoc = number,
                    NumberInVolume = numberAttribute?.TextString ?? string.Empty,
                });
            }

            return result;
        }

        /// <summary>
        /// Записывает номера выбранных листов пространства листа в их штампы и форматки
        /// </summary>
        /// <param name="tr">Транзакция</param>
        /// <param name="db">Чертёж</param>
        /// <param name="sheets">Листы</param>
        public static void Apply(Transaction tr, Database db, IEnumerable<LayoutSheet> sheets)
        {
            var layouts = (DBDictionary)tr.GetObject(db.LayoutDictionaryId, OpenMode.ForRead);
            foreach (var sheet in sheets.Where(s => s.Selected && layouts.Contains(s.LayoutName)))
            {
                var layout = (Layout)tr.GetObject(layouts.GetAt(sheet.LayoutName), OpenMode.ForRead);
                var (format, stamp) = FindFormatAndStamp(Entities(tr, layout.BlockTableRecordId));
                Write(tr, stamp, format, sheet.NumberInDoc, sheet.NumberInVolume);
            }
        }

        /// <summary>
        /// Записывает номера выбранных листов пространства модели в их штампы и форматки
        /// </summary>
        /// <param name="tr">Транзакция</param>
        /// <param name="sheets">Листы</param>
        public static void Apply(Transaction tr, IEnumerable<ModelSheet> sheets)
        {
            foreach (var sheet in sheets.Where(s => s.Selected))
            {
                var stamp = sheet.StampObjectId.IsNull ? null : (Table)tr.GetObject(sheet.StampObjectId, OpenMode.ForRead);
                var format = (Entity)tr.GetObject(sheet.FormatObjectId, OpenMode.ForRead);
                Write(tr, stamp, format, sheet.NumberInDoc, sheet.NumberInVolume);
            }
        }

        /// <summary>
        /// Номера по порядку: каждому выбранному листу - следующий номер от начального
        /// </summary>
        /// <param name="count">Число листов</param>
        /// <param name="start">Начальный номер</param>
        public static List<string> Numbers(int count, int start) =>
            Enumerable.Range(start, count).Select(n => n.ToString()).ToList();

        private static (string Name, string Number) StampValues(Table stamp) =>
            stamp == null
                ? (string.Empty, string.Empty)
                : (stamp.Cells[SheetRow, NameColumn].GetTextString(FormatOption.IgnoreMtextFormat),
                    stamp.Cells[SheetRow, NumberColumn].GetTextString(FormatOption.IgnoreMtextFormat));

        private static void Write(Transaction tr, Table stamp, Entity format, string number, string volumeNumber)
        {
            if (stamp != null)
            {
                stamp.UpgradeOpen();
                stamp.Cells[SheetRow, NumberColumn].TextString = number ?? string.Empty;
            }

            if (format != null && NumberAttribute(tr, format, OpenMode.ForWrite) is AttributeReference attribute)
                attribute.TextString = volumeNumber ?? string.Empty;
        }

        private static (Entity Format, Table Stamp) FindFormatAndStamp(List<Entity> entities)
        {
            var format = entities.FirstOrDefault(IsMpFormat);
            var stamp = entities.OfType<Table>().FirstOrDefault(IsStamp);
            return (format, stamp);
        }

        /// <summary>
        /// The format's field for the number: its attribute with the tag; null for a format that is no block.
        /// </summary>
        private static AttributeReference NumberAttribute(Transaction tr, Entity format, OpenMode mode) =>
            format is BlockReference reference
                ? reference.AttributeCollection.Cast<ObjectId>()
                    .Select(id => (AttributeReference)tr.GetObject(id, mode))
                    .FirstOrDefault(a => a.Tag == NumberAttributeTag)
                : null;

        private static List<Entity> Entities(Transaction tr, ObjectId spaceId) =>
            ((BlockTableRecord)tr.GetObject(spaceId, OpenMode.ForRead)).Cast<ObjectId>()
            .Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<Entity>().ToList();

        private static bool IsMpFormat(Entity entity) => !(entity is Table) && entity.GetXDataForApplication(MpFormatsApplicationName) != null;

        private static bool IsStamp(Table table) =>
            table.TableStyleName == StampTableStyleName && table.Rows.Count > SheetRow && table.Columns.Count > NumberColumn;

        private static bool IsInside(Point3d point, Extents3d extents) =>
            point.X >= extents.MinPoint.X && point.X <= extents.MaxPoint.X &&
            point.Y >= extents.MinPoint.Y && point.Y <= extents.MaxPoint.Y;
    }
}
