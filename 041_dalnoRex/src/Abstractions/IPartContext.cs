namespace dalnoRex.Abstractions
{
    /// <summary>
    /// Среда - этап использования модуля (1-й шаг, 2-й шаг и др.) 
    /// </summary>
    public interface IPartContext
    {
        /// <summary>
        /// Called when this stage becomes active.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Called when leaving this stage.
        /// </summary>
        void Closing();
    }
}
