/*
 * Holds the selection, expansion, visibility and check state of one tree node and pushes each
 * change to bound views through property-change notifications. Changes to IsSelected and IsChecked
 * also raise the two events so that listeners can react to a node changing.
 * SetIsCheckedStateWithoutRaisingEvent updates the check state and its binding without the event,
 * so a caller can set a node without setting off its own handlers.
 */
using System;
using System.Windows;
using ModPlusAPI.Mvvm;

namespace mprContextFilter.Models
{
    /// <summary>
    /// Базовый класс для элемента дерева
    /// </summary>
    public class BaseTreeItem : ObservableObject
    {
        /// <inheritdoc/>
        public event EventHandler<bool> OnSelectedStatusChanged;

        /// <inheritdoc/>
        public event EventHandler<bool?> OnCheckedStatusChanged;

        private Visibility _visibility;
        private bool _isSelected;
        private bool _isExpanded;
        private bool? _isChecked = false;

        /// <inheritdoc/>
        public Visibility Visibility
        {
            get => _visibility;
            set
            {
                _visibility = value;
                OnPropertyChanged("Visibility");
            }
        }

        /// <summary>
        /// Нужно ли использовать трех-состояечный Чекбокс
        /// </summary>
        public bool UseThreeStateIsChecked { get; set; } = true;

        /// <inheritdoc/>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
                // Raised on every set, even when the value is unchanged, because this setter has
                // no equality check, unlike IsExpanded.
                InvokeOnSelectedStatusChanged();
            }
        }

        /// <inheritdoc/>
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (value == _isExpanded)
                    return;
                _isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }

        /// <inheritdoc/>
        public bool? IsChecked
        {
            get
            {
                return _isChecked;
            }

            set
            {
                if (value == _isChecked)
                    return;

                // In two-state mode a null from a three-state checkbox click becomes the opposite
                // of the current state: from true it becomes false, and from false it becomes
                // true. _isChecked.Value is read only when value is null, and then _isChecked
                // cannot be null because equal values returned above.
                if (!UseThreeStateIsChecked)
                {
                    if (value is null && _isChecked!.Value)
                        value = false;
                    else if (value is null && !_isChecked!.Value)
                        value = true;
                }

                _isChecked = value;
                OnPropertyChanged("IsChecked");
                // Passes the possibly adjusted value, so listeners receive the state that was
                // actually stored.
                OnCheckedStatusChanged?.Invoke(this, value);
            }
        }

        /// <summary>
        /// Invoke select item changed
        /// </summary>
        protected void InvokeOnSelectedStatusChanged()
        {
            OnSelectedStatusChanged?.Invoke(this, IsSelected);
        }

        /// <summary>
        /// Set checked status without fire changed event
        /// </summary>
        /// <param name="value">New value</param>
        // ReSharper disable once MemberCanBePrivate.Global
        public void SetIsCheckedStateWithoutRaisingEvent(bool? value)
        {
            // Has no equality check, so the property change is raised even for an unchanged value,
            // but OnCheckedStatusChanged is never raised from here.
            _isChecked = value;
            OnPropertyChanged("IsChecked");
        }
    }
}
