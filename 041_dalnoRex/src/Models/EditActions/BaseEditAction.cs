using ModPlusAPI.Mvvm;
using dalnoRex.Models.ParameterModels.Edit;

namespace dalnoRex.Models.EditActions
{
    /// <summary>
    /// Базовая модель действия при изменении
    /// </summary>
    public abstract class BaseEditAction : ObservableObject
    {
        /// <summary>
        /// Заголовок
        /// </summary>
        public abstract string Title { get; }
        
        /// <summary>
        /// Полный заголовок
        /// </summary>
        public abstract string FullTitle { get; }
        
        /// <summary>
        /// Действие связано с изменением определения параметра (тача/общности/и т.д), влияет на стиль таблицы на вкладке окна
        /// </summary>
        public abstract bool IsChangeDefinitionAction { get; }

        /// <summary>
        /// Получить класс передачи данных
        /// </summary>
        public abstract ActionDto GetDto();

        /// <summary>
        /// Попытаться добавить действие к параметру. Если невозможно - <see langword="false"/>
        /// </summary>
        /// <param name="parameter">Параметр</param>
        /// <returns>Значение <see langword="true"/> если действие допустимо <see langword="false"/> - действие невозможно</returns>
        public abstract bool TryAddToParameter(EditBaseParameter parameter);
    }
}
