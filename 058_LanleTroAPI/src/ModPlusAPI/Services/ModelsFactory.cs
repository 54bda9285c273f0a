using SimpleInjector;

namespace ModPlusAPI.Services;

/// <summary>
/// Переопределение создания экземпляра класса ядром
/// </summary>
public class ModelsFactory
{
    private readonly Container _container;

    /// <summary>
    /// Создание экземпляра класса ядром
    /// </summary>
    /// <param name="container">Экземпляра ядра плагина</param>
    internal ModelsFactory(Container container)
    {
        _container = container;
    }

    /// <summary>
    /// Создание экземпляра класса
    /// </summary>
    /// <typeparam name="T">Класс</typeparam>
    /// <returns>Созданный экземпляр</returns>
    public T Get<T>()
    {
        var type = typeof(T);
        // The container resolves T according to its registrations. Unregistered or unresolvable
        // types fail with the container's own exception.
        return (T)_container.GetInstance(type);
    }
}
