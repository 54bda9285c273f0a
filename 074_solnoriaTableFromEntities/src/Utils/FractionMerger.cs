using Teigha.DatabaseServices;
using Teigha.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using HostMgd.ApplicationServices;
using Application = HostMgd.ApplicationServices.Application;

namespace solnoriaTableFromEntities.Utils
{
    /// <summary> Объединение текстовых объектов написанных дробью </summary>
    public class FractionMerger
    {
        /// <summary> Поиск дроби и объединение их в текстовый объект MText</summary>
        /// <param name="textEntities">Список текстовых объектов</param>
        /// <param name="rows">Линии оконтуривающие линии таблицы</param>
        public static void FindAndMergeHorizontalFraction(List<Entity> textEntities, List<Line> rows)
        {
            UserSettings settings = UserSettings.Settings;
            for (int i = 0; i < textEntities.Count; i++)
            {
                var start = i + 1;
                for (int j = start; j < textEntities.Count; j++)
                {
                    // Если первый объект ниже второго - меняем их местами, чтобы j всегда обозначал объект ниже
                    Entity firstEntity = textEntities[i];
                    Entity secondEntity = textEntities[j];
                    var firstTextExtents = EntityUtils.GetTextEntityExtents(firstEntity);
                    var secondTextExtents = EntityUtils.GetTextEntityExtents(secondEntity);
                    // The pair is ordered by top edge so firstEntity is always the upper text and
                    // secondEntity the lower one.
                    if (firstTextExtents.MaxPoint.Y < secondTextExtents.MaxPoint.Y)
                    {
                        var tempExtents = secondTextExtents;
                        secondTextExtents = firstTextExtents;
                        firstTextExtents = tempExtents;
                        var tempEntity = secondEntity;
                        secondEntity = firstEntity;
                        firstEntity = tempEntity;
                    }

                    // Проверка пересечения текстов по X координате
                    var firstMin = firstTextExtents.MinPoint;
                    var firstMax = firstTextExtents.MaxPoint;
                    var lastMin = secondTextExtents.MinPoint;
                    var lastMax = secondTextExtents.MaxPoint;
                    // The upper text must lie fully above the lower one and both must overlap
                    // enough in X to count as a fraction.
                    if (firstMin.Y < lastMax.Y || !GeometryUtils.IsMinMaxIntersectsWithEnoughDistance(firstMin.X,
                        firstMax.X, lastMin.X, lastMax.X, false))
                        continue;
                    // Объединяемая линия должна быть ниже объединяемых текстов и выше
                    for (int k = 0; k < rows.Count; k++)
                    {
                        var row = rows[k];
                        var rowY = row.StartPoint.Y;
                        // Жесткое условие на вхождение линии в пределах высот строк
                        var spaceBetweenFirstAndSecondText = Math.Abs(firstMin.Y - rowY);
                        var spaceBetweenSecondAndLastText = Math.Abs(rowY - lastMax.Y);
                        var firstTextHeight = EntityUtils.GetTextEntityHeight(firstEntity);
                        var secondTextHeight = EntityUtils.GetTextEntityHeight(secondEntity);

                        // A zero text height gives an infinite or NaN ratio, so such a text never
                        // matches.
                        var mulOne = spaceBetweenFirstAndSecondText / firstTextHeight;
                        var mulTwo = spaceBetweenSecondAndLastText / secondTextHeight;
                        var maxMul = 0.5;
                        // Если отступ текста сверху больше половины высоты текстовой строки или больше половины от высоты нижней текстовой строки, то пропускается
                        if (mulOne > maxMul || mulTwo > maxMul)
                        {
                            continue;
                        }

                        // ↓ Призвана обойти случай, когда линия начинается/заканчивается перед/за границами объекта, но потом
                        // совпадают по X координате
                        // TopLeft           BottomLeft
                        //  |                       |
                        //  |                       :
                        //  >-----------------------:----------->
                        //  :                        |
                        //  :                        |
                        //  :                        |
                        // TopRight            BottomRight

                        var rowStart = Math.Min(row.StartPoint.X, row.EndPoint.X);
                        var rowEnd = Math.Max(row.StartPoint.X, row.EndPoint.X);
                        var containsFirst = CheckFullIntersection(rowStart, rowEnd, firstMin.X, firstMax.X);
                        var containsSecond = CheckFullIntersection(rowStart, rowEnd, lastMin.X, lastMax.X);
                        // At least one text's X span must lie within the line's span, or the
                        // line's span within the text's.
                        if (containsFirst == false && containsSecond == false)
                            continue;
                        // The used line and both texts are removed so they cannot join another
                        // fraction.
                        rows.Remove(row);
                        textEntities.Remove(firstEntity);
                        textEntities.Remove(secondEntity);
                        if (settings.IsDeleteonOnCreationNeeded)
                        {
                            firstEntity.Erase();
                            secondEntity.Erase();
                        }

                        // Text is read after Erase; the texts are already open, so their
                        // properties can still be read.
                        var stackedText = new MText
                        {
                            Contents = ConcatTextInStack(EntityUtils.GetTextEntityText(firstEntity, true),
                                EntityUtils.GetTextEntityText(secondEntity, true)),
                            Attachment = AttachmentPoint.MiddleCenter
                        };
                        var xLoc = rowStart + (rowEnd - rowStart) / 2;
                        stackedText.Location = new Point3d(xLoc, rowY, 0);
                        Document doc = Application.DocumentManager.MdiActiveDocument;
                        Database dwg = doc.Database;
                        stackedText.TextStyleId = dwg.Textstyle;
                        // Dividing by 0.7 offsets the \H0.7x scale in the stack, so each part
                        // keeps the source text height.
                        stackedText.TextHeight = EntityUtils.GetTextEntityTextHeight(firstEntity) / 0.7;

                        // The new MText joins the list and can pair with another text in a later
                        // pass.
                        textEntities.Add(stackedText);
                        // Removing two items shifts indices, so the outer loop steps back one and
                        // the inner loop restarts from i + 1.
                        i = i == 0 ? 0 : i - 1;
                        j = i;
                        break;
                    }
                }
            }
        }

        /// <summary> Проверка входит ли диапазон одной пары координат min, max в другую </summary>
        /// <param name="min1">Минимальное значение координаты первого объекта</param>
        /// <param name="max1">Максимальное значение координаты первого объекта</param>
        /// <param name="min2">Минимальное значение координаты второго объекта</param>
        /// <param name="max2">Максимальное значение координаты второго объекта</param>
        private static bool CheckFullIntersection(double min1, double max1, double min2, double max2)
        {
            // True when either range lies fully inside the other, boundaries included.
            var containsFirst = min1 >= min2 && max1 <= max2;
            var containsSecond = min2 >= min1 && max2 <= max1;
            return containsFirst || containsSecond;
        }

        /// <summary> Текст написанный дробью </summary>
        /// <param name="upperText">Верхняя часть дроби</param>
        /// <param name="lowerText">Нижняя часть дроби</param>
        private static string ConcatTextInStack(string upperText, string lowerText)
        {
            // \S stacks upper over lower with "/" as a horizontal fraction bar, scaled to 0.7 of
            // the height inside its own braces.
            return $"{{\\H0.7x;\\S{upperText}/{lowerText};}}";
        }
    }
}
