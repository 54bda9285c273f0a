namespace ModPlusAPI.Abstractions
{
    /// <summary>
    /// Объект, создающий свою копию
    /// </summary>
    /// <typeparam name="T">Тип копии</typeparam>
    public interface ICloneable<out T>
    {
        /// <summary>
        /// Создает копию объекта
        /// </summary>
        T Clone();
    }
}
