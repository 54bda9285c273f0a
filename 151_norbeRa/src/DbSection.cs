namespace norbeRa
{
    using System.Collections.Generic;

    /// <summary>
    /// Раздел, документы которого - файлы XML его папки в каталоге базы данных
    /// </summary>
    public abstract class DbSection : IDbSection
    {
        private List<DbDocument> _documents;

        /// <inheritdoc />
        public abstract string Name { get; }

        /// <summary>
        /// Documents are read on first use and kept by the section.
        /// </summary>
        public List<DbDocument> Documents => _documents ??= DbDocument.LoadAll(Name);
    }
}
