namespace ModPlusAPI.UserInfo
{
    using System.IO;

    /// <summary>
    /// Файл, прикрепленный к сообщению обратной связи
    /// </summary>
    internal class AttachmentFile
    {
        public AttachmentFile(string fileName)
        {
            FileName = fileName;
            Name = Path.GetFileName(fileName);
            SizeMb = new FileInfo(fileName).Length.ToSize(SizeExtensions.SizeUnits.MB);
        }

        /// <summary>Полный путь к файлу</summary>
        public string FileName { get; }

        /// <summary>Имя файла</summary>
        public string Name { get; }

        /// <summary>Размер в мегабайтах</summary>
        public double SizeMb { get; }
    }
}
