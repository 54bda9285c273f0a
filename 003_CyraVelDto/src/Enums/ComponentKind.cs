namespace CyraVel.Dto.Enums
{
    /// <summary>
    /// Вид компонента в статистике
    /// </summary>
    public enum ComponentKind
    {
        Plugin,

        Function
    }
}
