using System;
using Autodesk.Revit.DB;

namespace mideDor.Enum
{
    /// <summary>
    /// Перечень действий на выбор в случае, если файл экспорта уже есть
    /// </summary>
    public enum ExistFileResult
    {
        /// <summary>
        /// Choices when an export file already exists.
        /// </summary>
        Ok,
        Abort,
        Add,
        Rewrite
    }

    /// <summary>
    /// Версии формата DWG
    /// </summary>
    public enum DwgFileFormat
    {
        /// <summary>
        /// AutoCAD 2007-2009
        /// </summary>
        A2007,

        /// <summary>
        /// AutoCAD 2010-2012
        /// </summary>
        A2010,

        /// <summary>
        /// AutoCAD 2013-2017
        /// </summary>
        A2013,

        /// <summary>
        /// AutoCAD 2018+
        /// </summary>
        A2018
    }
}
