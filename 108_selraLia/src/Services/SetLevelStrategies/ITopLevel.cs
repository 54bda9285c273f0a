namespace selraLia.Services.SetLevelStrategies
{
    using Autodesk.Revit.DB;
    using Models;

    /// <summary>
    /// Стратегия меняет и верхний уровень элемента
    /// </summary>
    public interface ITopLevel
    {
        /// <summary>
        /// Назначить верхний уровень, сохранив положение верха элемента
        /// </summary>
        /// <returns>True - элемент изменен</returns>
        bool SetNewTopLevel(Element element, LevelModel topLevelModel);
    }
}
