namespace pelleLia.Enums
{
    /// <summary>
    /// По стержням какой сетки располагаются П-образные стержни на торцах плиты
    /// </summary>
    public enum UShapedRebarsOnSlabEndsStepBy
    {
        /// <summary>
        /// По стержням верхней сетки
        /// </summary>
        TopMeshRebars = 0,

        /// <summary>
        /// По стержням нижней сетки
        /// </summary>
        BottomMeshRebars = 1
    }
}
