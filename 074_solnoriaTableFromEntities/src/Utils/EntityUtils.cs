/*
 * Gives uniform access to height, rotation, text, style, attachment and extents for MText and
 * DBText entities, and to closedness and thickness for lines and polylines; any other entity type
 * raises ArgumentException. The text extents feed the centre point, the table hit test and the X/Y
 * overlap checks. MergeTextObjectsIntoOne uses these together: it un-rotates clones of the texts
 * by the UCS rotation, picks a shared rotation and sort order, then joins the texts into one
 * MText. GetObjectsFromIds and GetStyleForTable read through the active document's top
 * transaction, so a caller must already have a transaction open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using solnoriaTableFromEntities.Comparers;
using solnoriaTableFromEntities.Enum;
using HostMgd.ApplicationServices;
using ModPlusAPI;
using Application = HostMgd.ApplicationServices.Application;

namespace solnoriaTableFromEntities.Utils
{
    /// <summary> Утилиты работы с объектами </summary>
    public static class EntityUtils
    {
        /// <summary> Получение высоты текста текстового объекта</summary>
        /// <param name="textEntity">Текстовый объект</param>
        public static double GetTextEntityTextHeight(Entity textEntity)
        {
            // Returns the nominal character height: MText.TextHeight, not the height of the whole
            // rendered block; GetTextEntityHeight gives that instead.
            switch (textEntity)
            {
                case MText mText:
                    return mText.TextHeight;
                case DBText dbText:
                    return dbText.Height;
                default:
                    throw new ArgumentException("Text entity type is not implemented for extentsinfo gathering");
            }
        }

        /// <summary> Получение высоты (от верха до низа, а не высота буквы) текстового объекта</summary>
        /// <param name="textEntity">Текстовый объект</param>
        public static double GetTextEntityHeight(Entity textEntity)
        {
            // For MText, ActualHeight covers every rendered line, so a three-line MText returns
            // roughly three line heights; a DBText has a single line, so its Height serves for
            // both height methods.
            switch (textEntity)
            {
                case MText mText:
                    return mText.ActualHeight;
                case DBText dbText:
                    return dbText.Height;
                default:
                    throw new ArgumentException("Text entity type is not implemented for extentsinfo gathering");
            }
        }

        /// <summary> Получение угла поворота текста текстового объекта </summary>
        /// <param name="textEntity">Текстовый объект</param>
        public static double GetTextEntityRotation(Entity textEntity)
        {
            switch (textEntity)
            {
                case MText mText:
                    return mText.Rotation;
                case DBText dbText:
                    return dbText.Rotation;
                default:
                    throw new ArgumentException("Text entity type is not implemented for extentsinfo gathering");
            }
        }

        /// <summary> Получение текста текстового объекта </summary>
        /// <param name="textEntity">Текстовый объект</param>
        /// <param name="withoutFormat">Без форматирования</param>
        public static string GetTextEntityText(Entity textEntity, bool withoutFormat)
        {
            // For MText, withoutFormat selects the plain Text over the raw Contents with its
            // formatting codes. A DBText ignores the flag and is always stripped.
            switch (textEntity)
            {
                case MText mText:
                    return withoutFormat ? mText.Text : mText.Contents;
                case DBText dbText:
                    return StripDBTextOfFormatting(dbText);
                default:
                    throw new ArgumentException("Text entity type is not implemented for extentsinfo gathering");
            }
        }

        /// <summary> Получение текста однострочного текста без управляющих кодов </summary>
        /// <param name="dbText">Объект текста</param>
        private static string StripDBTextOfFormatting(DBText dbText)
        {
            var resultString = dbText.TextString;
            // The "%%%" replacement must run first: "%%%u" becomes "%u" and survives, whereas
            // removing "%%u" first would leave only "%". Sequences other than these four stay in
            // the string.
            resultString = resultString.Replace("%%%", "%");
            resultString = resultString.Replace("%%u", string.Empty);
            resultString = resultString.Replace("%%o", string.Empty);
            resultString = resultString.Replace("%%k", string.Empty);
            return resultString;
        }

        /// <summary> Получение стиля текста текстового объекта</summary>
        /// <param name="textEntity">Текстовый объект</param>
        public static ObjectId GetTextEntityTextStyleId(Entity textEntity)
        {
            switch (textEntity)
            {
                case MText mText:
                    return mText.TextStyleId;
                case DBText dbText:
                    return dbText.TextStyleId;
                default:
                    throw new ArgumentException("Text entity type is not implemented for extentsinfo gathering");
            }
        }

        /// <summary> Получение привязки текстового объекта</summary>
        /// <param name="textEntity">Текстовый объект</param>
        public static AttachmentPoint GetTextEntityAttachment(Entity textEntity)
        {
            switch (textEntity)
            {
                case MText mText:
                    return mText.Attachment;
                case DBText dbText:
                    // DBText.Justify is returned as the same AttachmentPoint type, so callers such
                    // as ConvertAttachmentToCellAlignment can treat both text kinds alike.
                    return dbText.Justify;
                default:
                    throw new ArgumentException("Text entity type is not implemented for extentsinfo gathering");
            }
        }

        /// <summary> Получение признака закрытости объекта</summary>
        /// <param name="entity">Объект</param>
        public static bool GetGeometryEntityClosed(Entity entity)
        {
            switch (entity)
            {
                // A Line is never reported as closed; only the three polyline kinds read a Closed
                // flag.
                case Line _:
                    return false;
                case Polyline polyline:
                    return polyline.Closed;
                case Polyline2d polyline2d:
                    return polyline2d.Closed;
                case Polyline3d polyline3d:
                    return polyline3d.Closed;
                default:
                    throw new ArgumentException("Logic for this type of geometric entityt is not implemented");
            }
        }

        /// <summary> Получение толщины объекта</summary>
        /// <param name="entity">Объект</param>
        public static double GetGeometryEntityThickness(Entity entity)
        {
            switch (entity)
            {
                // Line and Polyline3d always report zero thickness here; only Polyline and
                // Polyline2d read a Thickness property.
                case Line _:
                    return 0;
                case Polyline polyline:
                    return polyline.Thickness;
                case Polyline2d polyline2d:
                    return polyline2d.Thickness;
                case Polyline3d _:
                    return 0;
                default:
                    throw new ArgumentException("Logic for this type of geometric entityt is not implemented");
            }
        }

        /// <summary> Получение центра текстового объекта</summary>
        /// <param name="textEntity">Текстовый объект</param>
        public static Point3d GetTextEntityCenter(Entity textEntity)
        {
            var extents = GetTextEntityExtents(textEntity);
            var max = extents.MaxPoint;
            var min = extents.MinPoint;
            // Midpoint of the extents box: min (0,0,0) and max (10,4,0) give (5,2,0).
            return min + (max - min) / 2;
        }

        /// <summary> Получение экстентов текстового объекта</summary>
        /// <param name="textEntity">Текстовый объект</param>
        public static Extents3d GetTextEntityExtents(Entity textEntity)
        {
            switch (textEntity)
            {
                // MText goes through GetActualGeometricExtents, which builds the box from
                // location, actual size and attachment. DBText uses the database-computed
                // GeometricExtents.
                case MText mText:
                    return GetActualGeometricExtents(mText);
                case DBText dbText:
                    return dbText.GeometricExtents;
                default:
                    throw new ArgumentException("Text entity type is not implemented for extentsinfo gathering");
            }
        }

        /// <summary> Получение объектов по списку их Id </summary>
        /// <param name="ids">Список Id объектов</param>
        public static List<Entity> GetObjectsFromIds(List<ObjectId> ids)
        {
            // Only the active document is used, so the ids must belong to its database.
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database dwg = doc.Database;

            var result = new List<Entity>();
            // No transaction is started or committed here. The objects stay owned by the caller's
            // open top transaction and are valid only while it lives.
            var trans = dwg.TransactionManager.TopTransaction;

            for (int i = 0; i < ids.Count; i++)
            {
                // Every object is opened for write, and the cast requires each id to refer to an
                // Entity.
                var tempEnt = (Entity) trans.GetObject(ids[i], OpenMode.ForWrite);
                result.Add(tempEnt);
            }

            return result;
        }

        /// <summary> Получение информации о попадании точек в ячейку таблицы </summary>
        /// <param name="table">Таблица в которой проверяются объекты</param>
        /// <param name="textEntity">Текстовый объекта</param>
        /// <param name="info">Information of the result of a hit test on a table</param>
        public static bool GetTextEntityHitInfoInTable(Table table, Entity textEntity, out TableHitTestInfo info)
        {
            var extents = GetTextEntityExtents(textEntity);
            var max = extents.MaxPoint;
            var min = extents.MinPoint;
            // The corner points are built with Z = 0 while the centre keeps the Z of the extents.
            var topLeft = new Point3d(min.X, max.Y, 0);
            var bottomRight = new Point3d(max.X, min.Y, 0);
            var center = GetTextEntityCenter(textEntity);
            // Checked in this order: centre, top-left, top-right, bottom-right, bottom-left. The
            // first point that lands in a table element decides the result, so a text straddling
            // two cells is assigned by its centre when possible.
            var pointsForChecking = new List<Point3d>(5)
                {center, topLeft, max, bottomRight, min};
            var tableExtents = table.GeometricExtents;
            for (int i = 0; i < pointsForChecking.Count; i++)
            {
                Point3d point = pointsForChecking[i];
                // The extents pre-check means table.HitTest only runs for points inside the
                // table's bounding box.
                if (GeometryUtils.IsPointInsideExtents(point, tableExtents))
                {
                    var testResult = table.HitTest(point, Vector3d.ZAxis);
                    // A default TableHitTestType counts as no hit, so the loop moves on to the
                    // next point.
                    if (testResult.Type != default(TableHitTestType))
                    {
                        info = testResult;
                        return true;
                    }
                }
            }

            // When no point hits, info holds the default value and the method returns false.
            info = default;
            return false;
        }

        /// <summary> Объединение списка текстовых объектов в одно многострочное строковое значение rtf/html </summary>
        /// <param name="textEntities">Список текстовых объектов</param>
        public static MText MergeTextObjectsIntoOne(List<Entity> textEntities)
        {
            if (textEntities.Count == 0) // Если нет объектов - возвращается пустой текст, чтобы ошибок не было
            {
                return new MText();
            }

            // Clones are transformed, so the caller's entities keep their position and rotation.
            var textEntitiesClones = textEntities.Select(te => (Entity) te.Clone()).ToList();
            // Rotating by 2π minus the UCS rotation is the same as rotating by its negative, which
            // brings the clones back into the world-aligned orientation before they are sorted and
            // compared.
            var ucsRad = 2 * Math.PI - CoordinateSystemUtils.GetCurrentUCSRotation();
            var matrixRotate = Matrix3d.Rotation(ucsRad,
                Vector3d.ZAxis, Point3d.Origin);
            foreach (Entity textEntityClone in textEntitiesClones)
            {
                textEntityClone.TransformBy(matrixRotate);
            }

            // The rotation and comparison type are derived from the rotated clones, not from the
            // originals.
            var commonRotation = GetCommonRotationFromTextEntities(textEntitiesClones, out var comparisonType);
            // The comparer receives the comparison type, so the same axis choice governs both the
            // sort order and the line-break test below.
            textEntitiesClones.Sort(new MtextPositionComparer(comparisonType));
            var result = string.Empty;
            Entity previousEntity = null;
            for (int i = 0; i < textEntitiesClones.Count; i++)
            {
                var te = textEntitiesClones[i];
                // MText contributes its raw Contents with formatting codes; DBText contributes its
                // stripped TextString.
                var textInteractive = GetTextEntityText(te, false);
                if (previousEntity != null)
                {
                    // For ByX ordering, texts that overlap vertically are on the same row and are
                    // glued without a separator. For ByY and ByReverseY, horizontal overlap plays
                    // that role.
                    bool intersectComparison =
                        comparisonType == TextPositionComparisonType.ByX
                            ? IsTextEntitiesIntersectInY(previousEntity, te)
                            : IsTextEntitiesIntersectInX(previousEntity, te);
                    if (!intersectComparison)
                    {
                        // A newline is added only between neighbours that do not overlap, so texts
                        // on the same visual line run together without a space.
                        textInteractive = "\n" + textInteractive;
                    }
                }

                result += textInteractive;

                previousEntity = te;
            }

            // The style and height come from textEntities[0], the first entity as passed in, not
            // the first one after sorting. Location is not set here, so the caller must place the
            // result.
            var resultMtext = new MText()
            {
                Contents = result,
                Rotation = commonRotation,
                TextStyleId = GetTextEntityTextStyleId(textEntities[0]),
                Attachment = AttachmentPoint.MiddleCenter,
                TextHeight = GetTextEntityTextHeight(textEntities[0])
            };
            return resultMtext;
        }

        /// <summary> Проверка пересечения объектов текста по X координате </summary>
        /// <param name="textEntity1">Текстовый объект 1</param>
        /// <param name="textEntity2">Текстовый объект 2</param>
        public static bool IsTextEntitiesIntersectInX(Entity textEntity1, Entity textEntity2)
        {
            var extents1 = GetTextEntityExtents(textEntity1);
            var extents2 = GetTextEntityExtents(textEntity2);
            // Delegates to GeometryUtils on the extents from GetTextEntityExtents, so MText is
            // measured by its computed box.
            return GeometryUtils.IsExtentsIntersectingInX(extents1, extents2);
        }

        /// <summary> Проверка пересечения объектов текста по Y координате </summary>
        /// <param name="textEntity1">Текстовый объект 1</param>
        /// <param name="textEntity2">Текстовый объект 2</param>
        public static bool IsTextEntitiesIntersectInY(Entity textEntity1, Entity textEntity2)
        {
            var extents1 = GetTextEntityExtents(textEntity1);
            var extents2 = GetTextEntityExtents(textEntity2);
            return GeometryUtils.IsExtentsIntersectingInY(extents1, extents2);
        }

        /// <summary> Получение экстентов MText объекта </summary>
        /// <param name="mtext">Объект текста</param>
        public static Extents3d GetActualGeometricExtents(MText mtext)
        {
            // The box is built around Location from the attachment name. Horizontal extent runs
            // from X−left to X+finalXWidth and vertical extent from Y−finalYHeight to Y+middle.
            // With the starting values (left 0, middle 0), a Top/Left attachment spans right and
            // down from Location.
            var textLocation = mtext.Location;
            var actualWidth = mtext.ActualWidth;
            var actualHeight = mtext.ActualHeight;

            var finalXWidth = actualWidth;
            double left = 0; // default for left, bottom, middle
            double bottom = 0;
            var middle = 0d;
            var finalYHeight = actualHeight;

            // it's faster to compare strings without decomposing here
            var attachmentString = mtext.Attachment.ToString();
            // Middle splits the height evenly: with H = 4, the box spans Y−2 to Y+2.
            if (attachmentString.Contains("Middle"))
            {
                finalYHeight /= 2.0;
                middle = finalYHeight;
            }

            // Bottom swaps the two vertical values. Without Middle, this gives finalYHeight 0 and
            // middle H, so the box spans Y to Y+H. Base attachments match neither Middle nor
            // Bottom and are therefore treated like Top.
            if (attachmentString.Contains("Bottom"))
            {
                var temp = finalYHeight;
                finalYHeight = middle;
                middle = temp;
            }

            // Substring(1) skips the leading "Mid" of "Middle…", so "MiddleLeft" is not taken as
            // horizontally centred while "TopMid" and "MiddleMid" are. Fit attachments match none
            // of these words and stay left-aligned.
            if ((attachmentString.Contains("Center") || attachmentString.Contains("Align")) ||
                attachmentString.Substring(1).Contains("Mid"))
            {
                finalXWidth /= 2.0;
                left = finalXWidth;
            }

            // Right swaps the horizontal values, so the box ends at Location. For BottomRight with
            // W = 10, H = 4 at (100,50), the corners are (90,50) and (100,54).
            if ((attachmentString.Contains("Right")))
            {
                var temp = left;
                left = finalXWidth;
                finalXWidth = temp;
            }

            var actualGeometricExtents = new Extents3d();
            // Both corners are placed at Z = 0, whatever the Location's Z.
            actualGeometricExtents.AddPoint(new Point3d(textLocation.X + finalXWidth, textLocation.Y + middle, 0));
            actualGeometricExtents.AddPoint(new Point3d(textLocation.X - left, textLocation.Y - finalYHeight, 0));
            // The UCS rotation is applied first and the text's own rotation second, both about
            // Location.
            actualGeometricExtents.TransformBy(Matrix3d.Rotation(CoordinateSystemUtils.GetCurrentUCSRotation(),
                Vector3d.ZAxis, textLocation));
            actualGeometricExtents.TransformBy(Matrix3d.Rotation(mtext.Rotation, Vector3d.ZAxis, textLocation));

            return actualGeometricExtents;
        }

        /// <summary> Получение вариации CellAlignment из AttachmentPoint</summary>
        /// <param name="attachment">Привязка AttachmentPoint</param>
        public static CellAlignment ConvertAttachmentToCellAlignment(AttachmentPoint attachment)
        {
            // Fit maps to Left, and Align and Mid map to Center. The Base row has no counterpart
            // in CellAlignment and falls back to the Bottom row.
            switch (attachment)
            {
                case AttachmentPoint.TopLeft:
                case AttachmentPoint.TopFit:
                    return CellAlignment.TopLeft;
                case AttachmentPoint.TopCenter:
                case AttachmentPoint.TopAlign:
                case AttachmentPoint.TopMid:
                    return CellAlignment.TopCenter;
                case AttachmentPoint.TopRight:
                    return CellAlignment.TopRight;
                case AttachmentPoint.MiddleLeft:
                case AttachmentPoint.MiddleFit:
                    return CellAlignment.MiddleLeft;
                case AttachmentPoint.MiddleCenter:
                case AttachmentPoint.MiddleAlign:
                case AttachmentPoint.MiddleMid:
                    return CellAlignment.MiddleCenter;
                case AttachmentPoint.MiddleRight:
                    return CellAlignment.MiddleRight;
                case AttachmentPoint.BottomLeft:
                case AttachmentPoint.BottomFit:
                    return CellAlignment.BottomLeft;
                case AttachmentPoint.BottomCenter:
                case AttachmentPoint.BottomAlign:
                case AttachmentPoint.BottomMid:
                    return CellAlignment.BottomCenter;
                case AttachmentPoint.BottomRight:
                    return CellAlignment.BottomRight;
                case AttachmentPoint.BaseLeft:
                case AttachmentPoint.BaseFit:
                    return CellAlignment.BottomLeft;
                case AttachmentPoint.BaseCenter:
                case AttachmentPoint.BaseAlign:
                case AttachmentPoint.BaseMid:
                    return CellAlignment.BottomCenter;
                case AttachmentPoint.BaseRight:
                    return CellAlignment.BottomRight;
                // Any attachment not listed, including unexpected values, yields MiddleCenter.
                default:
                    return CellAlignment.MiddleCenter;
            }
        }

        /// <summary> Получение стиля для добавляемой таблицы </summary>
        public static ObjectId GetStyleForTable()
        {
            UserSettings userSettings = UserSettings.Settings;
            var doc = Application.DocumentManager.MdiActiveDocument;
            var database = doc.Database;
            var trans = database.TransactionManager.TopTransaction;
            // The user's chosen style wins only when the option is on and a style is actually
            // selected. Otherwise the method falls back to the drawing's "Standard" table style,
            // and then to the database's current table style.
            if (userSettings.IsTableStyleNeeded && userSettings.SelectedData != null)
            {
                return userSettings.SelectedData.Id;
            }

            // Opening the dictionary needs the caller's open top transaction.
            var tableStyleDictionary =
                (DBDictionary) trans.GetObject(database.TableStyleDictionaryId, OpenMode.ForRead);
            return tableStyleDictionary.Contains("Standard")
                ? tableStyleDictionary.GetAt("Standard")
                : database.Tablestyle;
        }

        /// <summary> Получение общего угла поворота текста по списку текстовых объектов </summary>
        /// <param name="textEntities">Список текстовых объектов</param>
        /// <param name="comparisonType">Тип сравнения для объетов значений</param>
        /// <param name="checkCornerAngles">Проверка углов 45, 135, 225, 315 градусов</param>
        public static double GetCommonRotationFromTextEntities(List<Entity> textEntities,
            out TextPositionComparisonType comparisonType, bool checkCornerAngles = false)
        {
            // With no range matched, the result is 0 radians with ByX ordering.
            var angle = 0d;
            comparisonType = TextPositionComparisonType.ByX;
            // Each check requires every entity to fall in the range, and later matches overwrite
            // earlier ones. The ranges do not overlap, so a non-empty list matches at most one of
            // them. An empty list passes every check: it ends at 270°/ByReverseY, or at 315°/ByY
            // when corner angles are checked.
            if (IsTextEntitiesRotationInRange(textEntities, 80, 100))
            {
                angle = ((double) 90).DegreesToRadians();
                comparisonType = TextPositionComparisonType.ByY;
            }

            // Texts rotated near 270° read in the opposite direction to those near 90°, so they
            // get the reversed Y ordering.
            if (IsTextEntitiesRotationInRange(textEntities, 260, 280))
            {
                angle = ((double) 270).DegreesToRadians();
                comparisonType = TextPositionComparisonType.ByReverseY;
            }

            // The diagonal ranges are considered only on request; otherwise a 45° text set stays
            // at 0/ByX.
            if (!checkCornerAngles) return angle;
            if (IsTextEntitiesRotationInRange(textEntities, 20, 70))
            {
                angle = ((double) 45).DegreesToRadians();
                comparisonType = TextPositionComparisonType.ByY;
            }

            if (IsTextEntitiesRotationInRange(textEntities, 110, 160))
            {
                angle = ((double) 135).DegreesToRadians();
                comparisonType = TextPositionComparisonType.ByY;
            }

            if (IsTextEntitiesRotationInRange(textEntities, 200, 250))
            {
                angle = ((double) 225).DegreesToRadians();
                comparisonType = TextPositionComparisonType.ByY;
            }

            if (IsTextEntitiesRotationInRange(textEntities, 290, 340))
            {
                angle = ((double) 315).DegreesToRadians();
                comparisonType = TextPositionComparisonType.ByY;
            }

            return angle;
        }

        /// <summary> Проверка значения угла поворота текстовых объектов с учетом поворота ПСК </summary>
        /// <param name="textEntities">Список текстовых объектов</param>
        /// <param name="min">Минимум</param>
        /// <param name="max">Максимум</param>
        public static bool IsTextEntitiesRotationInRange(List<Entity> textEntities, double min, double max)
        {
            foreach (Entity textEntity in textEntities)
            {
                // The UCS rotation is subtracted so that the ranges are measured relative to the
                // current UCS. FormatAngle normalises the result before the conversion to degrees.
                var rotationRad = GetTextEntityRotation(textEntity) - CoordinateSystemUtils.GetCurrentUCSRotation();
                var rotationDegree = GeometryUtils.FormatAngle(rotationRad).RadiansToDegrees();
                // The loop stops at the first entity outside the interval, and an empty list
                // returns true.
                if (!GeometryUtils.IsAngleInInterval(rotationDegree, min, max)) return false;
            }

            return true;
        }
    }
}
