namespace miveNix.Services.Failures.Models
{
    using System;
    using Autodesk.Revit.DB;

    /// <summary>
    /// Пользовательские идентификаторы ошибок
    /// </summary>
    internal static class CustomFailureIds
    {
        /// <summary>
        /// Ошибки для закрепленных элементов
        /// </summary>
        public static readonly FailureDefinitionId PinnedFailures = new FailureDefinitionId(
            new Guid("9F6A0F41-6E44-4A92-9C61-7D3E4C65F101"));

        /// <summary>
        /// Ошибки для элементов, входящих в группу модели
        /// </summary>
        public static readonly FailureDefinitionId InGroupFailures = new FailureDefinitionId(
            new Guid("A1F4C2E3-9B7D-4F5A-8C21-6D3E9A7B2F10"));

        /// <summary>
        /// Ошибка, вызывающая отмену операции (с возможностью просмотра элементов-виновников в рамках текущей транзакции)
        /// </summary>
        public static readonly FailureDefinitionId RollbackElements = new FailureDefinitionId(
            new Guid("6D8B9A42-8C3F-4F1F-BF7B-2A9F8A5C9C41"));

        /// <summary>
        /// Ошибка блокирующие передвижки
        /// </summary>
        public static readonly FailureDefinitionId CausingElements = new FailureDefinitionId(
            new Guid("8F5E7C43-3D9A-4E2A-9B7F-3A1D4C6E52B8"));

        /// <summary>
        /// Ошибка-обертка для внутреннего исключения
        /// </summary>
        public static readonly FailureDefinitionId Exceptions = new FailureDefinitionId(
            new Guid("8F3D2C6A-9B41-4E2D-A7F1-6C9E5B2D4A13"));
    }
}
