namespace mpConfigMvvm.Models
{
    /// <summary>
    /// Версия компонента ModPlus для показа
    /// </summary>
    public class ComponentVersion
    {
        /// <summary>Компонент</summary>
        public string Header { get; set; }

        /// <summary>Версия или сообщение о том, что компонента нет</summary>
        public string Version { get; set; }

        /// <summary>Компонента нет</summary>
        public bool IsMissing { get; set; }
    }
}
