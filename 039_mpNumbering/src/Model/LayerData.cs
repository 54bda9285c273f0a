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
    /// Данные слоя для выбора
    /// </summary>
    public class LayerData : ObservableObject, IWindowData, ICloneable<LayerData>
    {
        private bool? _isChecked;
        private bool _isVisible;

        /// <summary>
        /// Инициализация нового экземпляра класса <see cref="LayerData"/>
        /// </summary>
        public LayerData()
        {
            // Empty rather than null so the name can be compared or searched without a null check.
            Name = string.Empty;
            IsChecked = false;
        }

        /// <summary>
        /// Инициализация нового экземпляра класса <see cref="LayerData"/>
        /// </summary>
        /// <param name="name">Имя слоя</param>
        /// <param name="isChecked">Отмечен ли слой</param>
        public LayerData(string name, bool isChecked)
        {
            Name = name;
            // IsChecked is nullable, but this constructor can only set true or false.
            IsChecked = isChecked;
        }

        /// <summary>
        /// Имя слоя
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
        public LayerData Clone()
        {
            return new LayerData
            {
                Name = Name,
                IsChecked = IsChecked
            };
        }
    }
}
