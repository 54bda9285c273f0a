namespace obmeRio.Models
{
    /// <summary>
    /// Строка файла Excel
    /// </summary>
    public class LinkExcelRow
    {
        /// <summary>
        /// Путь к файлу связи
        /// </summary>
        public string Path { get; set; }
        
        /// <summary>
        /// Имя рабочего набора типоразмера
        /// </summary>
        public string TypeWorksetName { get; set; }
        
        /// <summary>
        /// Имя рабочего набора экземпляра
        /// </summary>
        public string InstanceWorksetName { get; set; }
    }
}
