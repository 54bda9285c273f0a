using System;
using System.Collections.Generic;
using System.Linq;
using ModPlusAPI;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace mpTableFromEntities.Utils;

public class FractionMerger
{
    /// <summary>
    /// Попытка из textEntities выделить дроби. 
    /// </summary>
    /// <param name="textEntities"> Тексты из выделения. 
    /// В случае, если определяется дробь, то вместо 2-ух текстов
    /// добавляется 1 с использованием mtext b установкой служебных ф-ций (stack)</param>
    /// <param name="rows"> Ряды для поиска дробей</param>
    public static void FindAndMergeHorizontalFraction(List<Entity> textEntities, List<Line> rows)
    {
        var settings = UserSettings.Settings;

        // используется for, чтобы исключить изменение textEntities внутри foreach
        for (var i = 0; i < textEntities.Count; i++)
        {
            int j = i + 1; 
            while (j < textEntities.Count)
            {
                var textEntity1 = textEntities[i];
                var textEntity2 = textEntities[j];

                var te1Extents = EntityUtils.GetTextEntityExtents(textEntity1);
                var te2Extents = EntityUtils.GetTextEntityExtents(textEntity2);

                // меняем за верхний и нижный текст
                if (te1Extents.MaxPoint.Y < te2Extents.MaxPoint.Y)
                {
                    (te1Extents, te2Extents) = (te2Extents, te1Extents);
                    (textEntity1, textEntity2) = (textEntity2, textEntity1);
                }

                var upperExtentsMinPoint = te1Extents.MinPoint;
                var upperExtentsMaxPoint = te1Extents.MaxPoint;

                var lowerExtentsMinPoint = te2Extents.MinPoint;
                var lowerExtentsMaxPoint = te2Extents.MaxPoint;

                // отсекаем, при условии что верхний текст должен находится выше нижнего
                // так же проверка на пересечение по X
                if (upperExtentsMinPoint.Y < lowerExtentsMaxPoint.Y ||
                    !GeometryUtils.IsMinMaxIntersectsWithEnoughDistance(
                        upperExtentsMinPoint.X,
                        upperExtentsMaxPoint.X,
                        lowerExtentsMinPoint.X,
                        lowerExtentsMaxPoint.X,
                        checkFullOverlap: false))
                {
                    j++;
                    continue;
                }

                for (var ri = 0; ri < rows.Count; ri++)
                {
                    var row = rows[ri];

                    // так как зона для поиска общая, нам необходимо понять, что строка относится к дробям
                    // 1 - Горизонатали в паре текстов должы быть одной высоты
                    // 2 - у строки столько же xовых координат сколько у текстов + допуск

                    // высота 0.5 в качестве константы. Или высота строки с высотой по дрбному тексту (высоте по Y < 0.5 высотами букв mtext)
                    var rowY = row.StartPoint.Y;
                    var distanceFromUpperText = Math.Abs(upperExtentsMinPoint.Y - rowY);
                    var distanceFromLowerText = Math.Abs(rowY - lowerExtentsMaxPoint.Y);
                    var distanceRelationship =
                        distanceFromUpperText /
                        EntityUtils.GetTextEntityHeight(textEntity1); // на высоту текста, так как высота строки и высота текста малы
                    var distanceRelationship2 =
                        distanceFromLowerText /
                        EntityUtils.GetTextEntityHeight(textEntity2); // на высоту текста, так как высота строки и высота текста малы

                    const double tolerance = 0.5;

                    if (distanceRelationship > tolerance || distanceRelationship2 > tolerance)
                    {
                        continue;
                    }

                    var rowXMinimum = Math.Min(row.StartPoint.X, row.EndPoint.X);
                    var rowXMaximum = Math.Max(row.StartPoint.X, row.EndPoint.X);

                    // The line counts as a fraction bar when its X span contains, or lies within,
                    // the span of either text.
                    if (CheckFullIntersection(rowXMinimum, rowXMaximum, upperExtentsMinPoint.X, upperExtentsMaxPoint.X)
                        || CheckFullIntersection(rowXMinimum, rowXMaximum, lowerExtentsMinPoint.X,
                            lowerExtentsMaxPoint.X))
                    {
                        // The used line is removed from rows so it cannot be matched to another
                        // pair or used as a table row.
                        rows.Remove(row);
                        textEntities.Remove(textEntity1);
                        textEntities.Remove(textEntity2);
                        if (settings.IsDeleteonOnCreationNeeded)
                        {
                            textEntity1.Erase();
                            textEntity2.Erase();
                        }

                        // создаем и кладем mText в textEntities, в качества ассоциирвоанного с дробным текстом                         
                        var mTextFractional = new MText()
                        {
                            Contents = ConcatTextInStack(
                                EntityUtils.GetTextEntityText(textEntity1, true),
                                EntityUtils.GetTextEntityText(textEntity2, true)),
                            Attachment = AttachmentPoint.MiddleCenter
                        };
                        // The fraction is centred on the midpoint of the line, at the line's
                        // height.
                        var centerX = rowXMinimum + (rowXMaximum - rowXMinimum) / 2;
                        mTextFractional.Location = new Point3d(centerX, rowY, 0);

                        Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                        Database db = doc.Database; 
                        
                        mTextFractional.TextStyleId = db.Textstyle;
                        // The height is divided by 0.7 because the stack format scales it by 0.7.
                        // A source height of 2.5 gives 3.571…, so each stacked part renders at
                        // 2.5.
                        mTextFractional.TextHeight = EntityUtils.GetTextEntityTextHeight(textEntity1) / 0.7;
                        textEntities.Add(mTextFractional);
                        // Indices step back after the list has shrunk, so that the remaining texts
                        // and the appended fraction are compared again.
                        i = i == 0 ? 0 : i - 1;
                        j = i; // необходимо, чтобы mText, положенный в textEntities, еще раз необходимо прошел обработку по текущему ряду
                        break; // break из цикла по ri
                    }
                }
                j++; 
            }
        }
    }

    /// <summary>
    /// True when either interval lies entirely within the other. Shared endpoints count as inside.
    /// </summary>
    private static bool CheckFullIntersection(double min1, double max1, double min2, double max2)
    {
        var first = min1 >= min2 && max1 <= max2;
        var second = min2 >= min1 && max2 <= max1;
        return first || second;
    }

    /// <summary>
    /// Produces a stacked fraction at 0.7 of the height. For "1" and "2" the result is
    /// {\H0.7x;\S1/2;}.
    /// </summary>
    private static string ConcatTextInStack(string upperText, string lowerText)
    {
        return $@"{{\H0.7x;\S{upperText}/{lowerText};}}";
    }
}
