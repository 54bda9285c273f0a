using System;
using System.Windows.Input;
using ModPlusAPI.Mvvm;

namespace belviRex.Models
{
    /// <summary>
    /// A named group of configurations shown in the configuration sidebar.
    /// </summary>
    public class ConfigurationGroup : ObservableObject
    {
        /// <summary>
        /// Rename and remove behaviour is supplied by the owner, so a group holds no reference to
        /// the configuration list itself.
        /// </summary>
        private readonly Action<ConfigurationGroup> _startRename;
        private readonly Action<ConfigurationGroup> _applyRename;
        private readonly Action<ConfigurationGroup> _cancelRename;
        private readonly Action<ConfigurationGroup> _remove;

        private string _editName;
        private bool _isEditing;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationGroup"/> class.
        /// </summary>
        public ConfigurationGroup(
            string name,
            int count,
            Action<ConfigurationGroup> startRename,
            Action<ConfigurationGroup> applyRename,
            Action<ConfigurationGroup> cancelRename,
            Action<ConfigurationGroup> remove)
        {
            // Name and Count are fixed at construction; after a rename or removal the owner must
            // build new group objects to show updated values.
            Name = name;
            Count = count;
            _startRename = startRename;
            _applyRename = applyRename;
            _cancelRename = cancelRename;
            _remove = remove;
        }

        /// <summary>
        /// Gets the display name of the group (named groups only; use <see cref="ConfigurationGroupFilter.IsAll"/> for All).
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the number of configurations in the group.
        /// </summary>
        public int Count { get; }

        /// <summary>
        /// Gets or sets the editable name while renaming.
        /// </summary>
        public string EditName
        {
            get => _editName;
            set
            {
                // EditName is separate from Name so a cancelled rename leaves the shown name
                // unchanged.
                if (_editName == value)
                    return;
                _editName = value;
                OnPropertyChanged(nameof(EditName));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the inline editor is shown.
        /// </summary>
        public bool IsEditing
        {
            get => _isEditing;
            set
            {
                if (_isEditing == value)
                    return;
                _isEditing = value;
                OnPropertyChanged(nameof(IsEditing));
            }
        }

        /// <summary>
        /// Begins an inline rename session.
        /// </summary>
        public ICommand StartRenameCommand
        {
            get
            {
                // The callbacks are invoked without null checks, so the constructor expects all
                // four to be non-null.
                return new RelayCommand(() => _startRename(this));
            }
        }

        /// <summary>
        /// Completes the rename session.
        /// </summary>
        public ICommand ApplyRenameCommand
        {
            get
            {
                return new RelayCommand(() => _applyRename(this));
            }
        }

        /// <summary>
        /// Cancels the rename session.
        /// </summary>
        public ICommand CancelRenameCommand
        {
            get
            {
                return new RelayCommand(() => _cancelRename(this));
            }
        }

        /// <summary>
        /// Removes the group from all assigned configurations.
        /// </summary>
        public ICommand RemoveCommand
        {
            get
            {
                return new RelayCommand(() => _remove(this));
            }
        }
    }
}
