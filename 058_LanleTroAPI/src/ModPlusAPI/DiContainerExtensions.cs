namespace ModPlusAPI
{
    using ModPlusAPI.Services;
    using SimpleInjector;

    /// <summary>
    /// Регистрация сервисов библиотеки в контейнере плагина
    /// </summary>
    public static class DiContainerExtensions
    {
        /// <summary>
        /// Регистрирует сервисы библиотеки: сервис результатов работы - один на контейнер (на запуск команды)
        /// </summary>
        /// <param name="container">Контейнер плагина</param>
        public static void AddServices(this Container container)
        {
            container.Register<ResultService>(Lifestyle.Singleton);
        }

        /// <summary>
        /// Регистрирует фабрику моделей контейнера и возвращает ее. Вызывается после всех регистраций
        /// </summary>
        /// <param name="container">Контейнер плагина</param>
        public static ModelsFactory AddModelFactory(this Container container)
        {
            var modelsFactory = new ModelsFactory(container);
            container.RegisterInstance(modelsFactory);
            return modelsFactory;
        }
    }
}
