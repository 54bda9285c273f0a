using System;

namespace RenbeRia
{
    /// <summary>
    /// Данные версии приложения ModPlus для Revit
    /// </summary>
    public static class VersionData
    {
        /// <summary>
        /// Идентификатор приложения ModPlus в Revit (AddInId манифеста .addin, который пишет конфигуратор)
        /// </summary>
        public static readonly Guid AddInId = new Guid("5f0b2f4e-8c1d-4b6a-9e3f-2a7c4d9b1e60");
    }
}
