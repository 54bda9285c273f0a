/*
 * Base for reinforcement settings that raise change notifications. Derived types supply a note and
 * a save name, and this base adds a description. SetFrom copies state from another instance by
 * reflection over its public properties. The copy clones parameter objects, fills wrapper objects
 * in place, and assigns plain values and collections directly.
 */
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ModPlusAPI.Mvvm;

namespace Reinforcement.Common.Models.ReinforcementAdvancedData
{
    public abstract class BaseReinforcementData : ObservableObject
    {
        private string _description = string.Empty;

        public abstract string Note { get; set; }

        public abstract string GetSaveName();

        public string Description
        {
            get => _description;
            set
            {
                if (_description == value)
                    return;
                _description = value;
                OnPropertyChanged();
            }
        }

        protected virtual void CopyPropertiesFrom(BaseReinforcementData rd)
        {
            // Properties come from rd's runtime type and are written to this instance, so rd is
            // expected to be the same type as this instance.
            foreach (var pr in rd.GetType().GetProperties())
            {
                if (pr.GetSetMethod() == null)
                {
                    // Только свойства, которые можно переназначить
                    continue;
                }

                // Cloned so the two instances do not share one parameters object. The notification
                // is raised here because these properties do not raise one themselves.
                if (pr.PropertyType == typeof(RebarParameters))
                {
                    pr.SetValue(this, ((RebarParameters)pr.GetValue(rd)).Clone());
                    OnPropertyChanged(pr.Name);
                }
                else if (pr.PropertyType == typeof(RebarBarTypeWrapper))
                {
                    ((RebarBarTypeWrapper)pr.GetValue(this)).SetFrom((RebarBarTypeWrapper)pr.GetValue(rd));
                }
                else
                {
                    // Other reference types are skipped unless they are enumerable. Strings are
                    // enumerable, so Description, Note and other strings are copied, while enums
                    // and numbers fall through as value types.
                    if (pr.PropertyType.IsClass && !typeof(IEnumerable).IsAssignableFrom(pr.PropertyType))
                    {
                        continue;
                    }

                    var propertyValue = pr.GetValue(rd);
                    // Enumerable values are assigned by reference, so after the copy both
                    // instances share the same collection.
                    pr.SetValue(this, propertyValue);
                }
            }
        }

        public void SetFrom(BaseReinforcementData rd)
        {
            CopyPropertiesFrom(rd);
        }
    }
}
