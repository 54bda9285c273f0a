namespace norbeRa
{
    using System.Collections.Generic;

    /// <summary>
    /// Раздел базы данных изделий
    /// </summary>
    public interface IDbSection
    {
        /// <summary>
        /// Имя раздела; оно же имя папки его документов и значение <see cref="DbDocument.DataBaseName"/>
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Документы раздела
        /// </summary>
        List<DbDocument> Documents { get; }
    }
}
