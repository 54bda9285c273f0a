/*
 * Backs the window for editing the shared list of favorite formula fields. The constructor copies
 * the stored fields into an observable collection and hooks every added field, so that any key
 * change re-runs the duplicate check. Commands add, remove or accept fields, or push one field's
 * value into every matching formula field of the main window's configurations. The closing handler
 * blocks the close while duplicate keys remain, or, after Accept, while a selected key is already
 * in use, and otherwise writes the whole list back to the shared settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using belviRex.Formula;
using belviRex.View.Windows;
using MessageBox = ModPlusAPI.Windows.MessageBox;
using MessageBoxIcon = ModPlusAPI.Windows.MessageBoxIcon;

namespace belviRex.View
{
    public class FavoriteFieldsContext : ObservableObject
    {
        /// <summary>
        /// Keys already in use by the caller; when null, selected fields are not checked against
        /// them on close.
        /// </summary>
        private readonly List<string> _existFieldKeys;

        public FavoriteFieldsContext(List<string> existFieldKeys = null)
        {
            _existFieldKeys = existFieldKeys;
            
            Fields = new ObservableCollection<Field>();
            // Subscribing before the loop below lets the loaded fields receive a key-change
            // handler through the same path as newly added ones.
            Fields.CollectionChanged += FieldsOnCollectionChanged;
            foreach (var field in Interop.CommonSettings.FavoriteFields)
            {
                // Selection is cleared on load so only fields picked in this session count as
                // selected when the window closes.
                field.IsSelected = false;
                Fields.Add(field);
            }
        }

        public ObservableCollection<Field> Fields { get; }

        public bool IsAcceptClicked { get; set; }

        public FavoriteFields FavoriteFieldsWindow { get; set; }

        #region Commands

        public ICommand AcceptCommand
        {
            get
            {
                return new RelayCommand<FavoriteFields>(
                    win =>
                    {
                        // Set before closing so the closing handler can tell Accept apart from
                        // other ways of closing the window.
                        IsAcceptClicked = true;
                        win.Close();
                    });
            }
        }

        public ICommand AddNewFieldCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    Fields.Add(new Field());
                    // A new field can clash with an existing key, so the flags are recomputed at
                    // once.
                    ValidateDuplicateKeys();
                });
            }
        }

        public ICommand RemoveFieldCommand
        {
            get
            {
                return new RelayCommand<Field>(field =>
                {
                    Fields.Remove(field);
                    // Removing one of two equal keys must clear the remaining field's duplicate
                    // flag.
                    ValidateDuplicateKeys();
                });
            }
        }

        /// <summary>
        /// Обновление всех полей в соответствии с данными, указанными в группе полей
        /// </summary>
        public ICommand UpdateByFiledCommand
        {
            get
            {
                return new RelayCommand<Field>(field =>
                {
                    SafeExecute.Execute(() =>
                    {
                        // Nothing changes unless the user confirms.
                        if (!MessageBox.ShowYesNo(Language.GetItem("msg22")))
                            return;

                        var mainContext = (MainContext)Command.MainWindow.DataContext;
                        var resultService = new ResultService();

                        // Stays false unless at least one formula field in any rule has the same
                        // key, which selects the warning below.
                        var fieldCorrect = false;

                        foreach (var configuration in mainContext.Configurations)
                        {
                            foreach (var strategy in configuration.Strategies)
                            {
                                foreach (var rule in strategy.Rules)
                                {
                                    // FormulaFields
                                    foreach (var formulaField in rule.Formula.Fields)
                                    {
                                        if (formulaField.Key == field.Key)
                                        {
                                            formulaField.Value = field.Value;
                                            fieldCorrect = true;
                                            resultService.Add(string.Format(Language.GetItem("msg23"), field.Key,
                                                configuration.DisplayName, strategy.GetDisplayName(), rule.Id));
                                        }
                                    }

                                    // EditFormulaFields
                                    foreach (var formulaField in rule.Formula.EditFields)
                                    {
                                        if (formulaField.Key == field.Key)
                                        {
                                            formulaField.Value = field.Value;
                                            fieldCorrect = true;
                                            resultService.Add(string.Format(Language.GetItem("msg23"), field.Key,
                                                configuration.DisplayName, strategy.GetDisplayName(), rule.Id));
                                        }
                                    }
                                }
                            }
                        }

                        if (!fieldCorrect)
                            resultService.Add(string.Format(Language.GetItem("msg24"), field.Key),
                                ResultItemType.Warning);

                        // Results are shown over this window, so FavoriteFieldsWindow must be set
                        // before the command runs.
                        resultService.Show(FavoriteFieldsWindow);
                    });
                });
            }
        }

        public ICommand OnClosingCommand
        {
            get
            {
                return new RelayCommand<CancelEventArgs>(args =>
                {
                    SafeExecute.Execute(() =>
                    {
                        // Duplicates block every close, Accept or not, until they are resolved.
                        if (Fields.Any(f => f.Duplicate))
                        {
                            MessageBox.Show(Language.GetItem("err56"), MessageBoxIcon.Warning);
                            args.Cancel = true;
                        }
                        else
                        {
                            // The key conflict check runs only when caller keys were given and
                            // Accept was pressed; for example, with existing keys "A" and "B", a
                            // selected field keyed "B" stops the close.
                            if (_existFieldKeys is not null && IsAcceptClicked)
                            {
                                foreach (var field in Fields.Where(f => f.IsSelected))
                                {
                                    if (_existFieldKeys.Contains(field.Key))
                                    {
                                        MessageBox.Show(string.Format(Language.GetItem("err51"), field.Key),
                                            MessageBoxIcon.Warning);
                                        // Reset so that a later close through the window frame is
                                        // not taken as Accept.
                                        IsAcceptClicked = false;
                                        args.Cancel = true;
                                        return;
                                    }
                                }
                            }
                    
                            // Reached on any close that is not cancelled, so edits are saved even
                            // when Accept was not pressed.
                            Interop.CommonSettings.FavoriteFields = Fields.ToList();
                        }
                    });
                });
            }
        }

        #endregion

        private void FieldsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only added fields are hooked; other actions leave handlers as they are.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var field in e.NewItems.OfType<Field>())
                {
                    field.PropertyChanged += FieldOnPropertyChanged;
                }
            }
        }

        private void FieldOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Field.Key))
            {
                ValidateDuplicateKeys();
            }
        }

        /// <summary>
        /// Clears every flag and then compares all pairs, so the result always reflects the current
        /// keys; for keys "A", "B", "A" the first and third fields are flagged and the second is
        /// not. The cost grows with the square of the count.
        /// </summary>
        private void ValidateDuplicateKeys()
        {
            SafeExecute.Execute(() =>
            {
                foreach (var field in Fields)
                {
                    field.Duplicate = false;
                }

                foreach (var leftField in Fields)
                {
                    foreach (var rightField in Fields)
                    {
                        // Pairs that Equals treats as the same item are skipped, so a field is not
                        // marked a duplicate of itself.
                        if (Equals(leftField, rightField))
                            continue;
                        if (leftField.Key.Equals(rightField.Key))
                        {
                            leftField.Duplicate = true;
                            rightField.Duplicate = true;
                        }
                    }
                }
            });
        }
    }
}
