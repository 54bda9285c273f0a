namespace pelteTra.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Группа текстов, стоящих рядом и составляющих один текст выноски
    /// </summary>
    public class TextGroup
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TextGroup"/> class.
        /// </summary>
        /// <param name="texts">Тексты группы (не пустой список)</param>
        public TextGroup(List<SourceText> texts)
        {
            Texts = texts;
            Rotation = texts[0].Rotation;
            Height = texts.Max(t => t.Height);
            Box = LocalBox.FromPoints(texts.SelectMany(t => t.Corners), Rotation);
        }

        /// <summary>
        /// Тексты группы
        /// </summary>
        public List<SourceText> Texts { get; }

        /// <summary>
        /// Угол поворота группы (угол первого текста)
        /// </summary>
        public double Rotation { get; }

        /// <summary>
        /// Наибольшая высота текста в группе
        /// </summary>
        public double Height { get; }

        /// <summary>
        /// Рамка группы в системе, повернутой на угол группы
        /// </summary>
        public LocalBox Box { get; }

        /// <summary>
        /// Строки группы сверху вниз. Тексты одного ряда соединяются через пробел слева направо
        /// </summary>
        public IEnumerable<string> Lines
        {
            get
            {
                var rows = new List<List<(SourceText Text, LocalBox Box)>>();
                foreach (var item in Texts
                             .Select(t => (Text: t, Box: LocalBox.FromPoints(t.Corners, Rotation)))
                             .OrderByDescending(p => p.Box.CenterY))
                {
                    var row = rows.LastOrDefault();
                    if (row != null && IsSameRow(row[0].Box, item.Box))
                        row.Add(item);
                    else
                        rows.Add(new List<(SourceText, LocalBox)> { item });
                }

                foreach (var row in rows)
                {
                    if (row.Count == 1)
                    {
                        foreach (var line in row[0].Text.Lines)
                            yield return line;
                    }
                    else
                    {
                        yield return string.Join(" ", row.OrderBy(p => p.Box.MinX).SelectMany(p => p.Text.Lines));
                    }
                }
            }
        }

        private static bool IsSameRow(LocalBox a, LocalBox b)
        {
            // Same rule as joining texts into a group: the rows overlap by half the lower box.
            var overlapY = Math.Min(a.MaxY, b.MaxY) - Math.Max(a.MinY, b.MinY);
            return overlapY >= 0.5 * Math.Min(a.Height, b.Height);
        }
    }
}
