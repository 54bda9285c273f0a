namespace ModPlus.Helpers
{
    using System.Windows;

    /// <summary>
    /// Показ окон плагинов в Renga
    /// </summary>
    public static class WindowExtensions
    {
        /// <summary>
        /// Показать окно немодально: Renga остается доступной, пока окно открыто
        /// </summary>
        /// <param name="window">Окно</param>
        public static void ShowModeless(this Window window)
        {
            window.Show();
        }
    }
}
