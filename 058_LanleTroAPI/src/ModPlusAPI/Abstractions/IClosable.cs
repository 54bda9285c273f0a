namespace ModPlusAPI.Abstractions
{
    /// <summary>
    /// Объект (окно), который можно закрыть из модели представления
    /// </summary>
    public interface IClosable
    {
        /// <summary>
        /// Закрыть
        /// </summary>
        void Close();
    }
}
