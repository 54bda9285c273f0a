using System.Diagnostics.CodeAnalysis;
using Autodesk.Revit.DB;
using ModPlusAPI.Mvvm;

namespace belviRex.Models.Wrappers
{
    /// <summary>
    /// Обертка для <see cref="RevitLinkType"/>
    /// </summary>
    [SuppressMessage("ReSharper", "CheckNamespace")]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class RevitLinkTypeWrapper : ObservableObject
    {
        private bool _isChecked;
        private bool _isVisible;

        /// <summary>
        /// Конструктор "задающий по умолчанию проверенные значения"
        /// </summary>
        /// <param name="revitLinkType"><see cref="RevitLinkType"/></param>
        public RevitLinkTypeWrapper(RevitLinkType revitLinkType)
        {
            // New items start selected and visible. The fields are set directly, so no change
            // notification fires during construction.
            _isChecked = true;
            _isVisible = true;
            // Name and Id are copied, so the wrapper does not hold on to the RevitLinkType.
            Name = revitLinkType.Name;
            Id = revitLinkType.Id;
        }

        /// <summary>
        /// Имя типа связанного файла
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Идентификатор типа связанного файла
        /// </summary>
        public ElementId Id { get; }

        /// <summary>
        /// Флаг - выбран ли этот тип связанного файла для использования при обработке
        /// </summary>
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                // Notification is raised only when the value actually changes.
                if (_isChecked == value)
                    return;
                _isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }
        
        /// <summary>
        /// Флаг - видимый для пользователя или нет
        /// </summary>
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                // As with IsChecked, setting the same value raises no notification.
                if (_isVisible == value)
                    return;
                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }
    }
}
