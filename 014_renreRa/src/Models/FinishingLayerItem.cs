/*
 * Models one finishing layer as a bindable item with an ordered collection of parts and a flag
 * saying whether this layer's side face forms the room contour. Clone copies the flag and clones
 * each part in order, leaving Number at its default of 0. Whoever numbers the layers must
 * therefore set the number again on the copy.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using ModPlusAPI.Mvvm;

namespace renreRa.Models
{
    /// <summary>
    /// Финишный слой
    /// </summary>
    public class FinishingLayerItem : ObservableObject
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _number;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isBorderRoom = true;

        /// <summary>
        /// Номер
        /// </summary>
        public int Number
        {
            get => _number;
            // Only code in the same assembly can set the number. A new value raises a
            // notification, and an equal value does nothing.
            internal set
            {
                if (value == _number)
                    return;
                _number = value;
                OnPropertyChanged(nameof(Number));
            }
        }

        /// <summary>
        /// Слой, боковая грань которого образует контур помещения
        /// </summary>
        public bool IsBorderRoom
        {
            get => _isBorderRoom;
            set
            {
                if (value == _isBorderRoom)
                    return;
                _isBorderRoom = value;
                OnPropertyChanged(nameof(IsBorderRoom));
            }
        }

        /// <summary>
        /// Части слоя
        /// </summary>
        public ObservableCollection<FinishingPartItem> Parts { get; } = new ObservableCollection<FinishingPartItem>();

        /// <summary>
        /// Создает копию текущего объекта
        /// </summary>
        /// <returns></returns>
        public FinishingLayerItem Clone()
        {
            var result = new FinishingLayerItem { IsBorderRoom = IsBorderRoom };

            // Parts has no setter, so the copy is filled by adding each part's clone to its own
            // collection, keeping the original order.
            foreach (var part in Parts)
            {
                result.Parts.Add(part.Clone());
            }

            return result;
        }
    }
}
