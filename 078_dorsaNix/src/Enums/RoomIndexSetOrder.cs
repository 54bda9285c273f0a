namespace dorsaNix.Enums
{
    /// <summary>
    /// Порядок задания индекса помещениям с одинаковым наименованием
    /// </summary>
    public enum RoomIndexSetOrder
    {
        /// <summary>По убыванию вычисленной площади</summary>
        ComputedAreaDesc,

        /// <summary>По возрастанию вычисленной площади</summary>
        ComputedAreaAsc
    }
}
