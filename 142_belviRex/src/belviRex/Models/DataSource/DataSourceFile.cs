using System;
using System.Xml.Serialization;
using ModPlusAPI.Abstractions;
using belviRex.Services;

namespace belviRex.Models.DataSource
{
    /// <summary>
    /// File with additional data for expressions
    /// </summary>
    public class DataSourceFile : ICloneable<DataSourceFile>
    {
        private string _fullFileName;
        
        /// <summary>
        /// File name
        /// </summary>
        public string FileName { get; set; }
        
        /// <summary>
        /// Full file path
        /// </summary>
        public string FullFileName
        {
            get => _fullFileName;
            // Stored in portable form. The getter returns the portable path, and
            // ResolvedFullFileName turns it back into an absolute path.
            set => _fullFileName = PortablePathService.ToPortable(value);
        }
        
        [XmlIgnore] 
        public string ResolvedFullFileName => PortablePathService.ToAbsolute(FullFileName);

        /// <summary>
        /// Clone file
        /// </summary>
        /// <returns></returns>
        public DataSourceFile Clone() =>
            new()
            {
                FileName = FileName,
                FullFileName = FullFileName
            };
    }
}
