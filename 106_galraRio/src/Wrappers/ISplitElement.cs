namespace galraRio.Wrappers
{
    /// <summary>
    /// Разрезаемый элемент (стена или колонна)
    /// </summary>
    public interface ISplitElement
    {
        /// <summary>Отметка низа</summary>
        double GetBottomZ();

        /// <summary>Отметка верха</summary>
        double GetTopZ();

        /// <summary>Можно ли разрезать элемент плоскостью элемента</summary>
        bool CanBeSplittedBy(ISplitByElement splitByElement);
    }
}
