namespace ModPlus
{
    /// <summary>
    /// Команда плагина для Renga: класс в сборке плагина, который ModPlus создает и запускает, когда
    /// пользователь выбирает плагин в меню
    /// </summary>
    public interface IRengaFunction
    {
        /// <summary>
        /// Запуск команды
        /// </summary>
        void Start();
    }
}
