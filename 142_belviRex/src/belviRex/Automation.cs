namespace belviRex
{
    using Services;

    /// <summary>
    /// Автоматизация плагина, другими плагинами
    /// </summary>
    public static class Automation
    {
        /// <summary>
        /// Метод выполняет указанную команду
        /// </summary>
        /// <param name="instruction">Инструкция для выполнения</param>
        /// <returns>Результат выполнения или Failed (при ошибках)</returns>
        public static string Execute(string instruction)
        {
            // Any failure is turned into the string "Failed", so callers in other plug-ins never
            // receive an exception.
            try
            {
                return AutomationService.Run(instruction);
            }
            catch (System.Exception exception)
            {
                // Logging is wrapped on its own so a logger failure cannot stop "Failed" from
                // being returned.
                try
                {
                    App.Logger.Log(exception);
                }
                catch
                {
                    // ignore
                }

                return "Failed";
            }
        }
    }
}
