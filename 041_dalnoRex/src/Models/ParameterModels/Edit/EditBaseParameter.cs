/*
 * Models an existing parameter in the edit table. Its identity, type, group and permission
 * properties are set only by derived classes. Pending user changes are queued as BaseEditAction
 * objects in Actions, and the Marked flags and remove operations read or change that collection.
 * Match compares the parameter with an entry from the shared parameter file by name, GUID and data
 * type.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.Revit.DB;
using dalnoRex.Enums;
using dalnoRex.Models.EditActions;
using ModPlusAPI;
using ModPlusAPI.Mvvm;

namespace dalnoRex.Models.ParameterModels.Edit
{
    /// <summary>Edit without creation (sharedParameter, established parameter)</summary>
    public abstract class EditBaseParameter : BaseTableParameter
    {
        /// <summary>
        /// Backing field for Guid; its setter also rewrites the inherited GuidString, so GetGuid
        /// returns the same value.
        /// </summary>
        private Guid _guid;

        protected EditBaseParameter()
        {
            Actions = new ObservableCollection<BaseEditAction>();
        }

        /// <summary>
        /// Hides the base Name so only derived classes can set it here. The base setter, which
        /// raises the notification, is still public through a BaseTableParameter reference.
        /// </summary>
        public new string Name
        {
            get => base.Name;
            protected set => base.Name = value;
        }

        public Guid Guid
        {
            get => _guid;
            protected set
            {
                _guid = value;
                GuidString = value.ToString();
            }
        }

        public bool IsShared { get; protected set; }

        public ForgeTypeId DataType { get; protected set; }

        public string DataTypeLabel { get; protected set; }

        /// <summary>
        /// The TypeId string of DataType; Match compares it as the second way data types can agree.
        /// </summary>
        public string DataTypeString => DataType.TypeId;

        public string Group { get; protected set; }

        public bool CanChangeGroup { get; protected set; }

        public string InstanceOrTypeString
        {
            get
            {
                switch (InstanceOrType)
                {
                    case InstanceOrType.Instance:
                        return ModPlusAPI.Language.GetCommonItem("instance");
                    case InstanceOrType.Type:
                        return ModPlusAPI.Language.GetCommonItem("type");
                    default:
                        // Any value other than Instance and Type shows an indented localized
                        // label.
                        return $"    {ModPlusAPI.Language.GetItem("t158")}";
                }
            }
        }

        public InstanceOrType InstanceOrType { get; protected set; }

        public bool CanChangeInstanceOrType { get; protected set; }

        public bool CanRename { get; protected set; }

        public bool CanRemove { get; protected set; }

        // Действия
        public ObservableCollection<BaseEditAction> Actions { get; }

        /// <summary>
        /// Evaluated from Actions on every read, so it reflects the collection at that moment.
        /// </summary>
        public bool MarkedForRemove => Actions.OfType<RemoveAction>().Any();

        public bool MarkedForReplace => Actions.OfType<ReplaceSharedWithFamilyParameterAction>().Any();

        // Обработчики событий
        public System.Windows.Input.ICommand RemoveActionCommand =>
            new RelayCommand<BaseEditAction>(action => SafeExecute.Execute(() =>
            {
                // A new command object is built on each read of RemoveActionCommand; the whole
                // removal runs inside SafeExecute.Execute.
                Actions.Remove(action);

                // При удалении 'Заменить на семейный'
                if (action.GetType() == typeof(ReplaceSharedWithFamilyParameterAction))
                {
                    // ToList copies the matches first; removing from Actions while enumerating it
                    // directly would throw.
                    foreach (var renameAction in Actions.OfType<RenameAction>().ToList())
                    {
                        Actions.Remove(renameAction);
                    }
                }
            }));

        public void RemoveAction<T>()
            where T : BaseEditAction
        {
            // Snapshot for the same reason: removing items from an ObservableCollection during its
            // own enumeration throws.
            List<T> actions = Actions.OfType<T>().ToList();
            foreach (T action in actions)
            {
                Actions.Remove(action);
            }
        }

        /// <summary>Is same SPF parameter or project/family template parameter</summary>
        /// <param name="guid">SPF parameter GUID</param>
        /// <param name="name">Parameter name</param>
        /// <param name="dataType">Data type</param>
        /// <param name="dataTypeString">Data type class </param>
        public bool Match(string guid, string name, string dataType, string dataTypeString)
        {
            if (name != Name) return false; // Название не совпадает
            if (IsShared && Guid.ToString() != guid) return false; // Параметр проектного/семейного типа или GUID не совпадает
            // Data types count as different only when both checks fail. For example, an equal
            // label passes even if the TypeId strings differ, and a non-shared parameter skips the
            // GUID check entirely.
            if (DataTypeLabel != dataType && DataTypeString != dataTypeString) return false; // Тип данных не совпадает ни по одному из значений
            return true;
        }
    }
}
