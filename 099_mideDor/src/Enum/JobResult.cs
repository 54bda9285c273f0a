using System;
using mideDor.Model;
using mideDor.Services.Export;

namespace mideDor.Enum
{
    /// <summary>
    /// Чем завершилась печать
    /// </summary>
    public enum JobResult
    {
        /// <summary>
        /// Задача завершена
        /// </summary>
        Success,

        /// <summary>
        /// Operation was aborted
        /// </summary>
        Abort,

        /// <summary>
        /// Operation was failed. Exception
        /// </summary>
        Failed,

        /// <summary>
        /// Operation was cancelled by user
        /// </summary>
        Cancel
    }
}
