namespace mpConfig
{
    using System;
    using System.Diagnostics;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using ModPlusAPI;
    using ModPlusAPI.Web;
    using MessageBox = ModPlusAPI.Windows.MessageBox;

    /// <summary>
    /// Конфигуратор: показывает заставку и главное окно
    /// </summary>
    public class App : Application
    {
        /// <summary>
        /// Узел языка конфигуратора (имя сборки, как у поставщиков языка окна)
        /// </summary>
        public const string LangItem = "mpConfig";

        private static TextBlock _splashText;

        /// <summary>Заставка, которую закрывает главная модель представления после загрузки</summary>
        public static Window SplashScreen { get; private set; }

        /// <summary>Не хватило прав на запись в папку ModPlus: нужен перезапуск от имени администратора</summary>
        public static bool NeedToReloadWithAdminRights { get; set; }

        [STAThread]
        public static void Main()
        {
            new App().Run();
        }

        /// <summary>
        /// Показать шаг запуска на заставке
        /// </summary>
        /// <param name="message">Шаг</param>
        public static void ShowMessage(string message)
        {
            Debug.WriteLine(message);
            if (_splashText != null)
                _splashText.Text = message;
        }

        /// <summary>
        /// Отвечает ли сайт; проверяется до <paramref name="attempts"/> раз
        /// </summary>
        /// <param name="attempts">Число попыток</param>
        public static async Task<bool> HasAllConnections(int attempts)
        {
            for (var i = 0; i < attempts; i++)
            {
                if (await Connection.CheckConnectionToSiteAsync())
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Если не хватило прав, предложить перезапустить конфигуратор от имени администратора
        /// </summary>
        public static void CheckNeedToRestart()
        {
            if (!NeedToReloadWithAdminRights)
                return;
            NeedToReloadWithAdminRights = false;
            Current.Dispatcher.Invoke(() =>
            {
                if (!MessageBox.ShowYesNo(Language.GetItem(LangItem, "msg38")))
                    return;
                Process.Start(new ProcessStartInfo(Environment.ProcessPath) { UseShellExecute = true, Verb = "runas" });
                Current.Shutdown();
            });
        }

        /// <inheritdoc />
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // the splash closes while the main window is being made: only the main window ends the program
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            _splashText = new TextBlock { Margin = new Thickness(24), Text = "ModPlus" };
            SplashScreen = new Window
            {
                Width = 360,
                SizeToContent = SizeToContent.Height,
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Content = _splashText
            };
            SplashScreen.Closed += (_, _) => _splashText = null;
            SplashScreen.Show();
            ShowMessage("1. create main window");
            MainWindow = new MainWindow();
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            MainWindow.Show();
        }
    }
}
