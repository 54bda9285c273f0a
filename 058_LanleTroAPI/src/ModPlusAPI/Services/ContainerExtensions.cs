namespace ModPlusAPI;

using ModPlusAPI.Services;
using SimpleInjector;

/// <summary>
/// Регистрация сервисов библиотеки в контейнере плагина
/// </summary>
public static class ContainerExtensions
{
    /// <summary>
    /// Регистрирует сервисы библиотеки: фабрику моделей, создающую экземпляры этим контейнером
    /// </summary>
    /// <param name="container">Контейнер плагина</param>
    public static void AddServices(this Container container)
    {
        container.RegisterInstance(new ModelsFactory(container));
    }
}
