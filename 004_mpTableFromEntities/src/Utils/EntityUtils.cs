/*
 * Lets the rest of the code treat MText and DBText alike by switching on the entity type to read
 * height, rotation, text, style, justification and extents, and throws ArgumentException for any
 * other type. Text extents feed the centre point, table hit-testing and the X/Y overlap checks,
 * while MText extents are rebuilt from location, actual size, attachment and rotations.
 * MergeTextObjectsIntoOne clones texts, undoes the UCS rotation, picks a reading order from their
 * common rotation and joins them into one MText. GetObjectsFromIds and GetStyleForTable read
 * through the active document's top transaction, so a transaction must already be running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using ModPlusAPI;
using mpTableFromEntities.Comparers;
using mpTableFromEntities.Enum;
using DatabaseServices = Autodesk.AutoCAD.DatabaseServices;

namespace mpTableFromEntities.Utils
{
    public static class EntityUtils
    {
        /// <summary>
        /// Nominal character height: MText.TextHeight for MText and Height for DBText; the merge
        /// code uses it to size new MText.
        /// </summary>
        public static double GetTextEntityTextHeight(Entity textEntity)
        {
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
        
        /// <summary>
        /// For MText this is ActualHeight, the height of the whole rendered block, so a three-line
        /// MText gives about three times its TextHeight; DBText gives its single-line Height.
        /// </summary>
        public static double GetTextEntityHeight(Entity textEntity)
        {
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
        
        /// <summary>
        /// Returns the entity's own rotation in radians; IsTextEntitiesRotationInRange normalises
        /// it and converts it to degrees.
        /// </summary>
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
        
        /// <summary>
        /// withoutFormat picks MText.Text (plain) over MText.Contents (with format codes), but
        /// DBText is always run through StripDBTextOfFormatting whatever the flag.
        /// </summary>
        public static string GetTextEntityText(Entity textEntity, bool withoutFormat)
        {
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

        /// <summary>
        /// DBText.Justify uses the same AttachmentPoint enum as MText.Attachment, so both can go to
        /// ConvertAttachmentToCellAlignment.
        /// </summary>
        public static AttachmentPoint GetTextEntityAttachment(Entity textEntity)
        {
            switch (textEntity)
            {
                case MText mText:
                    return mText.Attachment;
                case DBText dbText:
                    return dbText.Justify;
                default:
                    throw new ArgumentException("Text entity type is not implemented for extentsinfo gathering");
            }
        }
        
        /// <summary>
        /// A Line is always reported as open; any type outside the four listed throws.
        /// </summary>
        public static bool GetGeometryEntityClosed(Entity entity)
        {
            return entity switch
            {
                Line => false,
                Polyline polyline => polyline.Closed,
                Polyline2d polyline2D => polyline2D.Closed,
                Polyline3d polyline3D => polyline3D.Closed,
                _ => throw new ArgumentException("Logic for this type of geometric entityt is not implemented")
            };
        }
        
        /// <summary>
        /// Line and Polyline3d are both reported as zero thickness instead of reading a property.
        /// </summary>
        public static double GetGeometryEntityThickness(Entity entity)
        {
            return entity switch
            {
                Line => 0,
                Polyline polyline => polyline.Thickness,
                Polyline2d polyline2D => polyline2D.Thickness,
                Polyline3d => 0,
                _ => throw new ArgumentException("Logic for this type of geometric entityt is not implemented")
            };
        }
        
        /// <summary>
        /// Midpoint of the text extents, e.g. min (0,0) and max (10,4) give (5,2); for MText this
        /// follows GetActualGeometricExtents.
        /// </summary>
        public static Point3d GetTextEntityCenter(Entity textEntity)
        {
            var textExtents = GetTextEntityExtents(textEntity);
            var maxPoint = textExtents.MaxPoint;
            var minPoint = textExtents.MinPoint;
            return minPoint + (maxPoint - minPoint) / 2;
        }
        
        /// <summary>
        /// MText takes the rebuilt box from GetActualGeometricExtents, while DBText uses its own
        /// GeometricExtents.
        /// </summary>
        public static Extents3d GetTextEntityExtents(Entity textEntity)
        {
            switch (textEntity)
            {
                case MText mText:
                    return GetActualGeometricExtents(mText);
                case DBText dbText:
                    return dbText.GeometricExtents;
                default:
                    throw new ArgumentException("Text entity type is not implemented for extentsinfo gathering");
            }
        }
        
        /// <summary>
        /// Turns the "%%%" sequence into a single "%" before the others run, then drops the %%u,
        /// %%o and %%k toggles; the matches are case-sensitive and other %% codes stay as they are.
        /// </summary>
        private static string StripDBTextOfFormatting(DBText dbText)
        {
            string txt = dbText.TextString;
            txt = txt.Replace("%%%", "%");
            txt = txt.Replace("%%u", string.Empty);
            txt = txt.Replace("%%o", string.Empty);
            txt = txt.Replace("%%k", string.Empty);
            return txt;
        }

        /// <summary>
        /// Opens every id ForWrite in the active document's top transaction and returns the
        /// entities in the same order as ids; an id that is not an Entity fails at the cast.
        /// </summary>
        public static List<Entity> GetObjectsFromIds(List<ObjectId> ids)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            List<Entity> res = new List<Entity>();
            Transaction tr = db.TransactionManager.TopTransaction;
            for (int i = 0; i < ids.Count; i++)
            {
                Entity ent = (Entity)tr.GetObject(ids[i], OpenMode.ForWrite);
                res.Add(ent);
            }

            return res;
        }

        /// <summary>
        /// Probes up to five points of the text box against the table and returns the first HitTest
        /// result whose type is not None; if none hit, info is default and the result is false.
        /// </summary>
        public static bool GetTextEntityHitInfoInTable(Table table, Entity textEntity, out TableHitTestInfo info)
        {
            Extents3d textEntExtents = GetTextEntityExtents(textEntity);
            Point3d maxPoint = textEntExtents.MaxPoint;
            Point3d minPoint = textEntExtents.MinPoint;
            Point3d maxPointOpposite = new Point3d(minPoint.X, maxPoint.Y, 0);
            Point3d minPointOpposite = new Point3d(maxPoint.X, minPoint.Y, 0);
            Point3d textCenter = GetTextEntityCenter(textEntity);
            // Probe order is centre, then the top-left, top-right, bottom-right and bottom-left
            // corners (the built corners have Z = 0), so a centred text is found by its centre
            // first.
            List<Point3d> testPoints = new List<Point3d>() { textCenter, maxPointOpposite, maxPoint, minPointOpposite, minPoint };
            Extents3d tableExtents = table.GeometricExtents;
            for (var i = 0; i < testPoints.Count; i++)
            {
                var tp = testPoints[i];
                // Only points inside the table's geometric extents are passed to HitTest.
                if (GeometryUtils.IsPointInsideExtents(tp, tableExtents))
                {
                    var hitInfo = table.HitTest(tp, Vector3d.ZAxis);
                    if (hitInfo.Type != DatabaseServices.TableHitTestType.None)
                    {
                        info = hitInfo;
                        return true;
                    }
                }
            }

            info = default;
            return false;
        }

        /// <summary>
        /// Joins texts into one MText, returning a new empty MText for an empty list.
        /// </summary>
        public static MText MergeTextObjectsIntoOne(List<Entity> textEntities)
        {
            if (textEntities.Count == 0)
                return new MText();

            // Works on clones so the rotation below does not move the caller's entities.
            var cloned = textEntities.Select(te => (Entity)te.Clone()).ToList();

            // Из-за конкатенации в mtext объекта используются локальные координаты
            double helperAngle = Math.PI * 2 - CoordinateSystemUtils.GetCurrentUCSRotation();
            // Rotating by 2π minus the UCS rotation about the world origin undoes the UCS turn,
            // e.g. a 30° UCS gives a 330° rotation, so sorting and overlap checks run in
            // UCS-aligned axes.
            var helperMatrix = Matrix3d.Rotation(
                helperAngle,
                Vector3d.ZAxis,
                Point3d.Origin);
            foreach (var te in cloned)
            {
                te.TransformBy(helperMatrix);
            }
            
            // Decides both the rotation of the result and the sort mode: ByX for ordinary text,
            // ByY or ByReverseY for text turned near 90° or 270°.
            var commonRotation = GetCommonRotationFromTextEntities(cloned, out TextPositionComparisonType comparisonType);

            cloned.Sort(new MtextPositionComparer(comparisonType));
            var text = string.Empty;
            Entity previousEntity = null;
            for (var i = 0; i < cloned.Count; i++)
            {
                var te = cloned[i];
                var currentTextValue = GetTextEntityText(te, false);
                // A line break is added only when the current text does not overlap the previous
                // one across the reading direction. For ByX that is the Y axis, so texts at the
                // same height join with no separator, and a text lower down starts a new line.
                if (previousEntity is not null && !(comparisonType == TextPositionComparisonType.ByX ? IsTextEntitiesIntersectInY(previousEntity, te) : IsTextEntitiesIntersectInX(previousEntity, te)))
                    currentTextValue = "\n" + currentTextValue;
                text += currentTextValue;
                previousEntity = te;
            }

            // Style and text height come from the first entity of the original, unsorted list, not
            // from the first text after sorting.
            return new MText()
            {
                Contents = text,
                Rotation = commonRotation,
                TextStyleId = GetTextEntityTextStyleId(textEntities[0]),
                Attachment = AttachmentPoint.MiddleCenter,
                TextHeight = GetTextEntityTextHeight(textEntities[0])
            };
        }

        /// <summary>
        /// True when the two text boxes overlap along X, as judged by
        /// GeometryUtils.IsExtentsIntersectingInX.
        /// </summary>
        public static bool IsTextEntitiesIntersectInX(Entity textEntity1, Entity textEntity2)
        {
            var te1Extents = GetTextEntityExtents(textEntity1);
            var te2Extents = GetTextEntityExtents(textEntity2);
            return GeometryUtils.IsExtentsIntersectingInX(te1Extents, te2Extents);
        }

        /// <summary>
        /// Same check along Y; the merge uses it for horizontal (ByX) text.
        /// </summary>
        public static bool IsTextEntitiesIntersectInY(Entity textEntity1, Entity textEntity2)
        {
            var te1Extents = GetTextEntityExtents(textEntity1);
            var te2Extents = GetTextEntityExtents(textEntity2);
            return GeometryUtils.IsExtentsIntersectingInY(te1Extents, te2Extents);
        }

        // Так как для mtext штатные свойства возвращают некорректные значения,
        // написан метод для созадние extents из точек
        public static Extents3d GetActualGeometricExtents(MText mtext)
        {
            // The defaults describe a top-left attachment: the box runs the full width to the
            // right of Location and the full height below it.
            Point3d location = mtext.Location;
            double width = mtext.ActualWidth;
            double height = mtext.ActualHeight;

            double xDisplacementPositive = width;
            double xDisplacementNegative = 0;

            double yDisplacementPositive = 0;
            double yDisplacementNegative = height;

            // The attachment is matched by substrings of its enum name, so e.g. "BottomCenter"
            // hits both the Bottom and the Center branches below.
            string stringAttachment = mtext.Attachment.ToString();

            // высота из-за атачима вычитывает высоту не так как нужно. 
            if (stringAttachment.Contains("Middle"))
            {
                // Middle splits the height evenly, e.g. ActualHeight 4 gives 2 above and 2 below
                // Location.
                yDisplacementNegative /= 2;
                yDisplacementPositive = yDisplacementNegative;
            }

            // Bottom swaps the values so the box runs the full height above Location and nothing
            // below.
            if (stringAttachment.Contains("Bottom"))
            {
                (yDisplacementPositive, yDisplacementNegative) = (yDisplacementNegative, yDisplacementPositive);
            }

            // Dropping the first character stops "Middle…" names from matching "Mid", while TopMid
            // or MiddleMid still match; these cases split the width in half on each side.
            if (stringAttachment.Contains("Center") || stringAttachment.Contains("Align") || stringAttachment[1..].Contains("Mid"))
            {
                xDisplacementPositive /= 2;
                xDisplacementNegative = xDisplacementPositive;
            }

            // Right swaps the values so the box runs the full width to the left of Location.
            if (stringAttachment.Contains("Right"))
            {
                (xDisplacementNegative, xDisplacementPositive) = (xDisplacementPositive, xDisplacementNegative);
            }

            // The box is built from its two opposite corners, flattened to Z = 0.
            var extents = new Extents3d();
            extents.AddPoint(new Point3d(location.X + xDisplacementPositive, location.Y + yDisplacementPositive, 0));
            extents.AddPoint(new Point3d(location.X - xDisplacementNegative, location.Y - yDisplacementNegative, 0));

            double currentUcsRotation = CoordinateSystemUtils.GetCurrentUCSRotation();
            // The box is turned about Location by the current UCS rotation and then by the MText's
            // own rotation.
            extents.TransformBy(Matrix3d.Rotation(currentUcsRotation, Vector3d.ZAxis, location));

            double mtextRotation = mtext.Rotation;
            extents.TransformBy(Matrix3d.Rotation(mtextRotation, Vector3d.ZAxis, location));

            return extents;
        }

        /// <summary>
        /// Fit, Align and Mid attachments map like Left, Center and Center. The Base row maps to
        /// the Bottom row. Any value not listed becomes MiddleCenter.
        /// </summary>
        public static CellAlignment ConvertAttachmentToCellAlignment(AttachmentPoint attachment)
        {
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
                default:
                    return CellAlignment.MiddleCenter;
            }
        }
        
        /// <summary>
        /// Uses the table style chosen in user settings when that option is on and a selection
        /// exists. Otherwise it uses the "Standard" entry of the table style dictionary, and if
        /// that is missing, the database's current table style.
        /// </summary>
        public static ObjectId GetStyleForTable()
        {
            var settings = UserSettings.Settings;
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Transaction tr = db.TransactionManager.TopTransaction;
            if (settings.IsTableStyleNeeded && settings.SelectedData != null)
            {
                return settings.SelectedData.Id;
            }

            var tableStyleDictionary = (DBDictionary)tr.GetObject(db.TableStyleDictionaryId, OpenMode.ForRead);
            if (tableStyleDictionary.Contains("Standard"))
                return tableStyleDictionary.GetAt("Standard");
            return db.Tablestyle;
        }

        /// <summary>
        /// The 260–280° check runs after the 80–100° one, and every entity must fall in the range.
        /// So 85° and 95° give 90° with ByY, while a mix like 0° and 90° stays at 0 with ByX. An
        /// empty list passes both checks and ends at 270° with ByReverseY.
        /// </summary>
        public static double GetCommonRotationFromTextEntities(List<Entity> textEntities, out TextPositionComparisonType comparisonType)
        {
            var result = 0.0;
            comparisonType = TextPositionComparisonType.ByX;
            if (IsTextEntitiesRotationInRange(textEntities, 80, 100))
            {
                result = 90.0.DegreesToRadians();
                comparisonType = TextPositionComparisonType.ByY;

            }

            if (IsTextEntitiesRotationInRange(textEntities, 260, 280))
            {
                result = 270.0.DegreesToRadians();
                comparisonType = TextPositionComparisonType.ByReverseY;
            }

            return result;

        }

        /// <summary>
        /// Each rotation goes through GeometryUtils.FormatAngle and is converted to degrees before
        /// the interval check; the first entity outside the interval gives false, and an empty list
        /// gives true.
        /// </summary>
        public static bool IsTextEntitiesRotationInRange(List<Entity> textEntities, double min, double max)
        {
            foreach (Entity entity in textEntities)
            {
                var rotation = GetTextEntityRotation(entity);
                rotation = GeometryUtils.FormatAngle(rotation).RadiansToDegrees();
                if (!GeometryUtils.IsAngleInInterval(rotation, min, max))
                    return false;
            }

            return true;
        }
    }
}
