namespace pelteTra.Model
{
    using System.Collections.Generic;

    /// <summary>
    /// Возможное сочетание группы текстов и группы отрезков в одну выноску
    /// </summary>
    public class MatchCandidate
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MatchCandidate"/> class.
        /// </summary>
        public MatchCandidate(
            TextGroup textGroup,
            TextGroup textUnderShelf,
            SegmentGroup segmentGroup,
            Segment shelf,
            List<List<Node>> paths,
            List<LeaderLine> lines,
            double score)
        {
            TextGroup = textGroup;
            TextUnderShelf = textUnderShelf;
            SegmentGroup = segmentGroup;
            Shelf = shelf;
            Paths = paths;
            Lines = lines;
            Score = score;
        }

        public TextGroup TextGroup { get; }

        /// <summary>
        /// Текст под полкой, если есть
        /// </summary>
        public TextGroup TextUnderShelf { get; }

        public SegmentGroup SegmentGroup { get; }

        /// <summary>
        /// Полка, если есть
        /// </summary>
        public Segment Shelf { get; }

        /// <summary>
        /// Пути узлов линий, в порядке линий
        /// </summary>
        public List<List<Node>> Paths { get; }

        public List<LeaderLine> Lines { get; }

        /// <summary>
        /// Оценка: меньше - лучше
        /// </summary>
        public double Score { get; }

        /// <summary>
        /// Группы текстов, занятые выноской
        /// </summary>
        public IEnumerable<TextGroup> TextGroups =>
            TextUnderShelf == null ? new[] { TextGroup } : new[] { TextGroup, TextUnderShelf };
    }
}
