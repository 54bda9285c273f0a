using System;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;

#if NANOCAD
namespace solnoriaNumbering.Model
#else
namespace mpNumbering.Model
#endif
{
    /// <summary>
    /// Данные листа для выбора
    /// </summary>
    public class LayoutData : ObservableObject, IWindowData, ICloneable<LayoutData>
    {
        private bool? _isChecked;
        private bool _isVisible;

        /// <summary>
        /// Инициализация нового экземпляра класса <see cref="LayoutData"/>
        /// </summary>
        public LayoutData()
        {
            // Empty rather than null so the name can be compared or searched without a null check.
            Name = string.Empty;
            IsChecked = false;
        }

        /// <summary>
        /// Инициализация нового экземпляра класса <see cref="LayoutData"/>
        /// </summary>
        /// <param name="name">Имя листа</param>
        /// <param name="isChecked">Отмечен ли лист</param>
        public LayoutData(string name, bool isChecked)
        {
            Name = name;
            // IsChecked is nullable, but this constructor can only set true or false.
            IsChecked = isChecked;
        }

        /// <summary>
        /// Имя листа
        /// </summary>
        public string Name { get; set; }

        /// <summary>Выбран</summary>
        public bool? IsChecked
        {
            get => _isChecked;
            set
            {
                _isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        /// <summary>Элемент видимый (не скрыт поиском)</summary>
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        /// <summary>
        /// The copy has IsVisible false whatever the source had, so search visibility has to be set
        /// again.
        /// </summary>
        public LayoutData Clone()
        {
            return new LayoutData
            {
                Name = Name,
                IsChecked = IsChecked
            };
        }
    }
}
