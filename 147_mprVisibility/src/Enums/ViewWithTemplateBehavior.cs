namespace mprVisibility.Enums
{
    /// <summary>
    /// Sets how the panel treats a view whose visibility is controlled by a view template.
    /// </summary>
    internal enum ViewWithTemplateBehavior
    {
        /// <summary>
        /// Включить временный режим
        /// </summary>
        EnableTemporaryMode,
        /// <summary>
        /// Изменить шаблон
        /// </summary>
        ChangeTemplate,
        /// <summary>
        /// Отключить элемент управления (шаблон)
        /// </summary>
        DisableModification
    }
}
