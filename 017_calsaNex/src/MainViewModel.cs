/*
 * A WPF view model for a Revit sheet-renumbering window. It reads the project's sheets into a tree
 * of BrowserSheetGroup and BrowserSheet items, either mirroring the project browser's sheet
 * organization or as one flat group, and tracks which group or sheet is selected. Most option
 * setters persist their value through UserConfigFileUtils and call ApplyTemporaryRenumbering. That
 * method restores the selected group's original numbers, previews new ones by the simple, advanced
 * or existing-number method, flags duplicates and sets CanApplyRenumbering. Commands and the drop
 * handler change the document inside RenbeRiaEvent.Run and SafeExecute. Handlers for view
 * activation and document closing reset the state, and Unsubscribe detaches them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using RenbeRia;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using calsaNex.Controls;
using calsaNex.Enums;
using calsaNex.Model;
using ModPlusStyle.Controls.Dialogs;
using Exception = System.Exception;

namespace calsaNex
{
    /// <summary>
    /// Main view model
    /// </summary>
    [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
    [SuppressMessage("ReSharper", "VirtualMemberNeverOverridden.Global")]
    public class MainViewModel : ObservableObject, ModPlus.GongSolutions.Wpf.DragDrop.IDropTarget
    {
        /// <summary>
        /// Source of the active document for every read and write in this class; its ViewActivated
        /// and DocumentClosed events are subscribed in the constructor and released in Unsubscribe.
        /// </summary>
        private readonly UIApplication _uiApplication;
        /// <summary>
        /// Owner window passed to every metro dialog and message box shown by the commands and the
        /// Used-part check.
        /// </summary>
        private readonly MainWindow _mainWindow;
        /// <summary>
        /// Per-user settings store, keyed by property name through nameof; created in the
        /// constructor before LoadSettings reads from it.
        /// </summary>
        private readonly UserConfigFileUtils _userConfigFileUtils;

        /// <summary>
        /// The three mode flags _useSimpleRenumbering, _useAdvancedRenumbering and
        /// _useExistsNumberChanging are kept mutually exclusive by their setters. LoadSettings
        /// writes these fields directly, so loading does not run those cross-resets or re-persist
        /// the values.
        /// </summary>
        private bool _useSwapRenumbering;
        private bool _useSimpleRenumbering;
        private bool _useAdvancedRenumbering;
        private bool _addParameterAsPrefix;
        private bool _addSpaceAfterPrefixParameter;
        private bool _addParameterAsSuffix;
        private bool _addSpaceBeforeSuffixParameter;
        private bool _changeNumberInSimpleNumeration;
        private bool _setParameter;
        private bool _setGroupSheetsCountToParameter;
        /// <summary>
        /// Chooses which sheets receive the group sheet count; passed unchanged to
        /// BrowserSheetGroup.ApplyRenumbering.
        /// </summary>
        private CountToParameterVariant _setGroupSheetsCountVariant;
        /// <summary>
        /// Zero-pad width for the counter in simple renumbering; with 2, the number 7 is shown as
        /// "07" by GetFormattedSheetNumber.
        /// </summary>
        private int _sheetNumberLength;
        private bool _useExistsNumberChanging;
        /// <summary>
        /// Direction and step for the existing-number method, applied to the first digit run of
        /// each original number.
        /// </summary>
        private DecreaseOrIncrease _existsNumberDecreaseOrIncrease;
        private int _existsNumberChangingValue;

        /// <summary>
        /// Names of sheet parameters whose values can be placed before or after the advanced
        /// number; each is validated against ParametersForRead in LoadSettings.
        /// </summary>
        private string _prefixParameterName;
        private string _suffixParameterName;
        private string _setParameterName;
        private string _setGroupSheetsCountParameterName;
        /// <summary>
        /// Rebuilt by FillPartToParameterVariants whenever the set of used number parts changes, so
        /// the ComboBox only offers parts that exist.
        /// </summary>
        private ObservableCollection<PartToParameterVariant> _partToParameterVariants;

        /// <summary>
        /// Sheet to reselect after a reload. It comes from the constructor, from the last selected
        /// sheet found in SaveGroupFullPath, or from the active sheet view on document switch.
        /// InvalidElementId means none, and null makes ReloadSheets select the first group.
        /// </summary>
        private ElementId _selectedSheetId;
        /// <summary>
        /// Hash of the active Document object, used in UiApplicationOnViewActivated to tell a view
        /// switch inside the same document from a switch to another document.
        /// </summary>
        private int _currentDocHash;

        /// <summary>
        /// Sheet display options
        /// </summary>
        public SheetDisplayOption SheetDisplayOption
        {
            // Returns the current display option; the setter below has no equality guard, so every
            // assignment (including the one in LoadSettings) rebuilds the sheet tree.
            get => _sheetDisplayOption;
            set
            {
                // The field is stored before ReloadSheets, because ReadSheetBrowser and
                // ChangeSwapRenumberingStatus both branch on the new option.
                _sheetDisplayOption = value;
                ReloadSheets();
                _userConfigFileUtils.SetValue(value, nameof(SheetDisplayOption));
                OnPropertyChanged();
                // IsVisibleSortBySheetName is derived from this option, so the view is told it
                // changed as well.
                OnPropertyChanged(nameof(IsVisibleSortBySheetName));
            }
        }

        /// <summary>
        /// Visible "Sort by sheet name" checkbox or not
        /// </summary>
        public bool IsVisibleSortBySheetName => SheetDisplayOption == SheetDisplayOption.All;

        /// <summary>
        /// Sort sheets in group by sheet name
        /// </summary>
        public bool SortBySheetName
        {
            get => _sortBySheetName;
            set
            {
                // Guarded so that only a real change rebuilds the tree; the value only affects
                // ReadAllSheetsIntoOneGroup, which orders the flat list by name or by number.
                if (_sortBySheetName == value)
                    return;
                _sortBySheetName = value;
                ReloadSheets();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Use drag adorner or not
        /// </summary>
        public bool UseDragAdorner
        {
            // Toggled by DragOver so the view can show the insert adorner only while a sheet
            // hovers over a sibling in its own group.
            get => _useDragAdorner;
            set
            {
                if (value == _useDragAdorner)
                    return;
                _useDragAdorner = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Use swap renumbering
        /// </summary>
        public bool UseSwapRenumbering
        {
            get => _useSwapRenumbering;
            set
            {
                if (value == _useSwapRenumbering)
                    return;
                _useSwapRenumbering = value;
                // Turning swap mode on hides the renumber setup; turning it off restores the setup
                // only when something is selected and reruns the preview, which was skipped while
                // swap mode was on.
                if (value)
                {
                    CanRenumberSetup = false;
                }
                else if (CurrentSelectedGroup != null ||
                    CurrentSelectedSheet != null)
                {
                    CanRenumberSetup = true;
                    ApplyTemporaryRenumbering();
                }
                // Persisted after the side effects, so a value forced to false by
                // ChangeSwapRenumberingStatus is also stored.
                _userConfigFileUtils.SetValue(value, nameof(UseSwapRenumbering));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Enable or disable swap renumbering
        /// </summary>
        public bool EnableSwapRenumbering
        {
            // Driven only by ChangeSwapRenumberingStatus; the view uses it to enable or disable
            // the swap option.
            get => _enableSwapRenumbering;
            set
            {
                if (value == _enableSwapRenumbering)
                    return;
                _enableSwapRenumbering = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets a reason for disabling swap renumbering
        /// </summary>
        public string DisabledSwapRenumberingReason
        {
            get => _disabledSwapRenumberingReason;
            set
            {
                // The text is a localized reason set by ChangeSwapRenumberingStatus, or
                // string.Empty when swap is allowed.
                if (_disabledSwapRenumberingReason == value)
                    return;
                _disabledSwapRenumberingReason = value;
                OnPropertyChanged();
                // VisibleDisabledSwapRenumberingReason is derived from this text, so it is raised
                // too.
                OnPropertyChanged(nameof(VisibleDisabledSwapRenumberingReason));
            }
        }

        /// <summary>
        /// Is the reason for disabling swap renumbering visible
        /// </summary>
        public bool VisibleDisabledSwapRenumberingReason => !string.IsNullOrEmpty(DisabledSwapRenumberingReason);

        /// <summary>
        /// Sheet position changed by drag'n'drop
        /// Uses in swap renumbering
        /// </summary>
        public bool SheetPositionChanged
        {
            get => _sheetPositionChanged;
            set
            {
                // Set to true by Drop when a sheet is moved without swap mode, and reset to false
                // by ReloadSheets and ApplyRenumbering; while true, swap renumbering is switched
                // off.
                if (value == _sheetPositionChanged)
                    return;
                _sheetPositionChanged = value;
                ChangeSwapRenumberingStatus();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Can apply renumbering on save button click
        /// </summary>
        public bool CanApplyRenumbering
        {
            // True only when the last preview produced no duplicate or invalid number; this value
            // is also the CanExecute of RestoreTemporaryRenumberingCommand.
            get => _canApplyRenumbering;
            set
            {
                if (value == _canApplyRenumbering)
                    return;
                _canApplyRenumbering = value;
                // A pending preview blocks swap mode, so every change here re-evaluates swap
                // availability.
                ChangeSwapRenumberingStatus();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Selected sheet group in sheet list
        /// </summary>
        public BrowserSheetGroup CurrentSelectedGroup
        {
            get => _currentSelectedGroup;
            set
            {
                // Selection changes arrive from the sheet and group IsSelected handlers, and are
                // reset to null when the document changes or closes.
                if (value == _currentSelectedGroup)
                    return;
                _currentSelectedGroup = value;
                // Setup is possible when a group or a sheet is selected, except in swap mode,
                // which forces it off on the next line.
                CanRenumberSetup = value != null || CurrentSelectedSheet != null;
                if (UseSwapRenumbering)
                    CanRenumberSetup = false;
                // Expanding the selected group lets the view show its sheets and their preview
                // numbers.
                if (value != null)
                    value.IsExpanded = true;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Selected sheet in sheet list
        /// </summary>
        public BrowserSheet CurrentSelectedSheet
        {
            get => _currentSelectedSheet;
            set
            {
                // Set together with CurrentSelectedGroup by BrowserSheetOnPropertyChanged; a group
                // selection sets it back to null.
                if (value == _currentSelectedSheet)
                    return;
                _currentSelectedSheet = value;
                // Same rule as for the group: any selection allows setup unless swap mode is on.
                CanRenumberSetup = value != null || CurrentSelectedGroup != null;
                if (UseSwapRenumbering)
                    CanRenumberSetup = false;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Use simple renumbering
        /// </summary>
        public bool UseSimpleRenumbering
        {
            get => _useSimpleRenumbering;
            set
            {
                // Guarded so that the cross-resets below cannot loop back into this setter.
                if (_useSimpleRenumbering == value)
                    return;
                _useSimpleRenumbering = value;
                // Turning one mode on turns the other two off through their setters, each of which
                // persists its value and reruns the preview; turning a mode off leaves the others
                // as they are.
                if (value)
                {
                    UseExistsNumberChanging = false;
                    UseAdvancedRenumbering = false;
                }

                _userConfigFileUtils.SetValue(value, nameof(UseSimpleRenumbering));
                OnPropertyChanged();
                // The preview runs last so it sees the final combination of mode flags.
                ApplyTemporaryRenumbering();
            }
        }

        /// <summary>
        /// Use advanced renumbering
        /// </summary>
        public bool UseAdvancedRenumbering
        {
            get => _useAdvancedRenumbering;
            set
            {
                if (value == _useAdvancedRenumbering)
                    return;
                // Unlike the simple mode, this value is persisted before the other modes are
                // switched off; the preview then runs with the final flags.
                _useAdvancedRenumbering = value;
                _userConfigFileUtils.SetValue(value, nameof(UseAdvancedRenumbering));
                if (value)
                {
                    UseSimpleRenumbering = false;
                    UseExistsNumberChanging = false;
                }
                ApplyTemporaryRenumbering();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Prefix
        /// </summary>
        public string Prefix
        {
            // Prefix and Suffix are not written to the settings store, so they only last for this
            // window's session.
            get => _prefix;
            set
            {
                // Any change reruns the preview, because both strings wrap every number in simple
                // renumbering.
                if (value == _prefix)
                    return;
                _prefix = value;
                ApplyTemporaryRenumbering();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Suffix
        /// </summary>
        public string Suffix
        {
            get => _suffix;
            set
            {
                if (value == _suffix)
                    return;
                _suffix = value;
                ApplyTemporaryRenumbering();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Start number value
        /// </summary>
        public int StartNumberValue
        {
            // No backing field: each read goes to the settings store with a default of 1, and the
            // setter has no equality guard, so every assignment persists and reruns the preview.
            get => _userConfigFileUtils.GetValue(1, nameof(StartNumberValue));
            set
            {
                _userConfigFileUtils.SetValue(value, nameof(StartNumberValue));
                ApplyTemporaryRenumbering();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Change number in simple numeration
        /// </summary>
        public bool ChangeNumberInSimpleNumeration
        {
            get => _changeNumberInSimpleNumeration;
            set
            {
                // When false, simple renumbering keeps each sheet's own number and only adds
                // Prefix and Suffix around it.
                if (_changeNumberInSimpleNumeration == value)
                    return;
                _changeNumberInSimpleNumeration = value;
                _userConfigFileUtils.SetValue(value, nameof(ChangeNumberInSimpleNumeration));
                ApplyTemporaryRenumbering();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set the simple renumbering from the selected sheet
        /// </summary>
        public bool SetRenumberingFromSelectedSheet
        {
            // When true and a sheet is selected, preview numbering starts at that sheet, and the
            // earlier sheets keep their numbers and take part in the duplicate check.
            get => _setRenumberingFromSelectedSheet;
            set
            {
                if (value == _setRenumberingFromSelectedSheet)
                    return;
                _setRenumberingFromSelectedSheet = value;
                ApplyTemporaryRenumbering();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Может пересчитать или нет. Пересчитать можно, если выделена группа или лист
        /// </summary>
        public bool CanRenumberSetup
        {
            // Controls whether the renumber setup panel is enabled; set by the selection setters
            // and by UseSwapRenumbering.
            get => _canRenumberSetup;
            set
            {
                if (value == _canRenumberSetup)
                    return;
                _canRenumberSetup = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Not persisted in its setter; SaveDataToConfigFile writes it under the same key that
        /// LoadSettings reads.
        /// </summary>
        public int SheetNumberLength
        {
            get => _sheetNumberLength;
            set
            {
                if (_sheetNumberLength == value)
                    return;
                _sheetNumberLength = value;
                OnPropertyChanged();
                ApplyTemporaryRenumbering();
            }
        }

        /// <summary>
        /// The existing-number method shifts the first run of digits in each original number;
        /// enabling it switches the other two modes off.
        /// </summary>
        public bool UseExistsNumberChanging
        {
            get => _useExistsNumberChanging;
            set
            {
                if (_useExistsNumberChanging == value)
                    return;
                _useExistsNumberChanging = value;
                if (value)
                {
                    UseSimpleRenumbering = false;
                    UseAdvancedRenumbering = false;
                }

                _userConfigFileUtils.SetValue(value, nameof(UseExistsNumberChanging));
                OnPropertyChanged();
                ApplyTemporaryRenumbering();
            }
        }

        /// <summary>
        /// Increase adds ExistsNumberChangingValue to that digit run; any other value subtracts it.
        /// </summary>
        public DecreaseOrIncrease ExistsNumberDecreaseOrIncrease
        {
            get => _existsNumberDecreaseOrIncrease;
            set
            {
                if (_existsNumberDecreaseOrIncrease == value)
                    return;
                _existsNumberDecreaseOrIncrease = value;
                _userConfigFileUtils.SetValue(value, nameof(ExistsNumberDecreaseOrIncrease));
                OnPropertyChanged();
                ApplyTemporaryRenumbering();
            }
        }

        /// <summary>
        /// Step added to or subtracted from the existing number; LoadSettings defaults it to 1.
        /// </summary>
        public int ExistsNumberChangingValue
        {
            get => _existsNumberChangingValue;
            set
            {
                if (_existsNumberChangingValue == value)
                    return;
                _existsNumberChangingValue = value;
                _userConfigFileUtils.SetValue(value, nameof(ExistsNumberChangingValue));
                OnPropertyChanged();
                ApplyTemporaryRenumbering();
            }
        }

        /// <summary>
        /// Команда перезагрузки листов
        /// </summary>
        public ICommand ReloadSheetsCommand => new RelayCommand(ReloadSheets);

        /// <summary>
        /// Команда пересчета
        /// </summary>
        public ICommand ApplyRenumberingCommand => new RelayCommand(ApplyRenumbering);

        /// <summary>
        /// Команда восстановления временного пересчета
        /// </summary>
        public ICommand RestoreTemporaryRenumberingCommand => new RelayCommand(
            () =>
            {
                // Restoring only makes sense for a selected group; it puts back the original
                // numbers, and clearing CanApplyRenumbering can make swap renumbering available
                // again.
                if (CurrentSelectedGroup != null)
                {
                    RestoreTemporaryNumbers(CurrentSelectedGroup);
                    CanApplyRenumbering = false;
                }
            },
            _ => CanApplyRenumbering);

        /// <summary>
        /// Команда повторения временного пересчета
        /// </summary>
        public ICommand RepeatTemporaryRenumberingCommand => new RelayCommand(
            ApplyTemporaryRenumbering,
            _ => !CanApplyRenumbering && CurrentSelectedGroup != null);

        /// <summary>
        /// Batch swap renumbering within all groups
        /// </summary>
        public ICommand BatchSwapRenumberingCommand => new RelayCommand<BrowserSheetGroup>(group =>
        {
            // Shows a dialog whose context reports through a callback whether the user confirmed
            // the batch swap for the given group.
            SafeExecute.Execute(() =>
            {
                var customDialog = new CustomDialog
                {
                    Title = Language.GetItem("h1")
                };

                // The callback swap-renumbers the group against the active document only on
                // confirmation, and it hides the dialog in both cases.
                var context = new BatchSwapRenumberingContext(
                    needRenumber =>
                    {
                        if (needRenumber)
                        {
                            // The document change goes through RenbeRiaEvent.Run wrapped in
                            // SafeExecute, like the other document changes in this class.
                            RenbeRia.RenbeRiaEvent.Run(() => SafeExecute.Execute(
                                () => group.SwapRenumber(_uiApplication.ActiveUIDocument.Document)));
                        }
                        DialogManager.HideMetroDialogAsync(
                            _mainWindow,
                            customDialog,
                            null);
                    },
                    group);

                // The control's DataContext is the context built above, so its buttons reach the
                // callback.
                customDialog.Content = new BatchSwapRenumberingControl
                {
                    DataContext = context
                };

                // The dialog is shown without awaiting; the command returns at once and the
                // callback closes the dialog later.
                DialogManager.ShowMetroDialogAsync(
                    _mainWindow,
                    customDialog);
            });
        });

        /// <summary>
        /// Remove sheet from document
        /// </summary>
        public ICommand RemoveSheetCommand => new AsyncCommand<BrowserSheet>(async sheet =>
        {
            await SafeExecute.ExecuteAsync(async () =>
            {
                // A sheet that is the active graphical view is not deleted; a localized message is
                // shown and the command ends.
                if (sheet.Id == RenbeRia.ModPlus.UiApplication.ActiveUIDocument.ActiveGraphicalView.Id)
                {
                    await DialogManager.ShowMessageAsync(
                        _mainWindow,
                        Language.GetItem("h54"),
                        null);

                    return;
                }

                // Asks for a yes/no confirmation with localized button texts; only the affirmative
                // answer deletes.
                var result = await DialogManager.ShowMessageAsync(
                    _mainWindow,
                    Language.GetItem("h52"),
                    null,
                    MessageDialogStyle.AffirmativeAndNegative,
                    new MetroDialogSettings
                    {
                        AffirmativeButtonText = Language.GetCommonItem("yes"),
                        NegativeButtonText = Language.GetCommonItem("no")
                    });
                if (result == MessageDialogResult.Affirmative)
                {
                    // The deletion runs through RenbeRiaEvent.Run in its own named transaction.
                    RenbeRia.RenbeRiaEvent.Run(() =>
                    {
                        SafeExecute.Execute(() =>
                        {
                            var doc = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document;
                            using (Transaction t = new Transaction(doc, Language.GetItem("h53")))
                            {
                                t.Start();

                                // If Delete throws, the browser item is not removed and the
                                // transaction is disposed without Commit, so the document change
                                // is not kept.
                                doc.Delete(sheet.Id);
                                // Removing the item from its parent group keeps the tree in step
                                // with the document without a full reload.
                                sheet.ParentGroup.SubItems.Remove(sheet);

                                t.Commit();
                            }
                        });
                    });
                }
            });
        });

        /// <summary>
        /// Параметры, загруженные из текущего документа
        /// </summary>
        public List<string> ParametersForRead { get; set; }

        /// <summary>
        /// Доступные для записи строковые параметры листа
        /// </summary>
        public List<string> AllowableStringParameters { get; private set; }

        /// <summary>
        /// Доступные для записи числовые параметры листа
        /// </summary>
        public List<string> AllowableIntegerParameters { get; private set; }

        /// <summary>
        /// Разделители, которые могут быть установлены между номерами
        /// </summary>
        public List<string> Splitters => new List<string> { ".", "_", "-", "*", "#", "%", "$", "=", "+", string.Empty };

        /// <summary>
        /// Запрещенные символы. Присутствие каких либо символов из этого списка необходимо запретить при определении номера и именовании листа
        /// </summary>
        public static string[] ProhibitedSymbols { get; } = new[] { @"\", ":", "{", "}", "[", "]", "|", ";", "<", ">", "?", "`", "~" };

        /// <summary>
        /// Первый разделитель
        /// </summary>
        public string FirstSplitter
        {
            // Placed between part one and part two of an advanced number; LoadDataFromConfigFile
            // and LoadSettings accept only stored values found in Splitters.
            get => _firstSplitter;
            set
            {
                if (value == _firstSplitter)
                    return;
                _firstSplitter = value;
                OnPropertyChanged();

                // Persisted after notifying, then the preview is rebuilt with the new separator.
                _userConfigFileUtils.SetValue(value, nameof(FirstSplitter));
                ApplyTemporaryRenumbering();
            }
        }

        /// <summary>
        /// Активен первый разделитель
        /// </summary>
        public bool IsEnableFirstSplitter
        {
            // Set by ChangeSplittersEnabled to SheetNumberPartOne.Used, since the first splitter
            // only separates part one from the part after it.
            get => _isEnableFirstSplitter;
            set
            {
                // No preview rerun here; the caller, SheetNumberPartOnPropertyChanged, reruns it
                // after updating both flags.
                if (Equals(value, _isEnableFirstSplitter))
                    return;
                _isEnableFirstSplitter = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Второй разделитель
        /// </summary>
        public string SecondSplitter
        {
            // Placed before part three of an advanced number when IsEnableSecondSplitter is true.
            get => _secondSplitter;
            set
            {
                if (value == _secondSplitter)
                    return;
                _secondSplitter = value;
                OnPropertyChanged();

                _userConfigFileUtils.SetValue(value, nameof(SecondSplitter));
                ApplyTemporaryRenumbering();
            }
        }

        /// <summary>
        /// Активен второй разделитель
        /// </summary>
        public bool IsEnableSecondSplitter
        {
            // True only when parts two and three are both used; otherwise part three is appended
            // with no separator.
            get => _isEnableSecondSplitter;
            set
            {
                if (Equals(value, _isEnableSecondSplitter))
                    return;
                _isEnableSecondSplitter = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Первая часть нумерации листов
        /// </summary>
        public SheetNumberPart SheetNumberPartOne { get; set; } = new SheetNumberPart("1", null) { Used = true };

        /// <summary>
        /// Вторая часть нумерации листов
        /// </summary>
        public SheetNumberPart SheetNumberPartTwo { get; set; } = new SheetNumberPart("2", null) { Used = true, IncrementNumber = true };

        /// <summary>
        /// Третья часть нумерации листов
        /// </summary>
        public SheetNumberPart SheetNumberPartThree { get; set; } = new SheetNumberPart("3", null) { Used = true };

        /// <summary>
        /// Добавить выбранный в документе параметр как префикс
        /// </summary>
        public bool AddParameterAsPrefix
        {
            // When on, the value of PrefixParameterName read from each sheet is put in front of
            // the advanced number.
            get => _addParameterAsPrefix;
            set
            {
                if (_addParameterAsPrefix == value)
                    return;
                _addParameterAsPrefix = value;
                _userConfigFileUtils.SetValue(value, nameof(AddParameterAsPrefix));
                OnPropertyChanged();
                ApplyTemporaryRenumbering();
            }
        }

        /// <summary>
        /// Выбранный параметр, значение которого указывать либо добавлять к номеру листа (как префикс)
        /// </summary>
        public string PrefixParameterName
        {
            // Only names from ParametersForRead are restored by LoadSettings; with none stored or
            // a stale one, the first readable parameter is used.
            get => _prefixParameterName;
            set
            {
                if (_prefixParameterName == value)
                    return;
                _prefixParameterName = value;
                _userConfigFileUtils.SetValue(value, nameof(PrefixParameterName));
                OnPropertyChanged();
                ApplyTemporaryRenumbering();
            }
        }

        /// <summary>
        /// Добавить пробел после префикса параметра
        /// </summary>
        public bool AddSpaceAfterPrefixParameter
        {
            // Adds one space between the parameter prefix and the number, e.g. "B1" + " " + "A_01"
            // gives "B1 A_01".
            get => _addSpaceAfterPrefixParameter;
            set
            {
                if (_addSpaceAfterPrefixParameter == value)
                    return;
                _addSpaceAfterPrefixParameter = value;
                _userConfigFileUtils.SetValue(value, nameof(AddSpaceAfterPrefixParameter));
                OnPropertyChanged();
                ApplyTemporaryRenumbering();
            }
        }

        /// <summary>
        /// Добавить выбранный в документе параметр как суффикс
        /// </summary>
        public bool AddParameterAsSuffix
        {
            // Mirror of AddParameterAsPrefix: the parameter value is appended after the advanced
            // number.
            get => _addParameterAsSuffix;
            set
            {
                if (_addParameterAsSuffix == value)
                    return;
                _addParameterAsSuffix = value;
                _userConfigFileUtils.SetValue(value, nameof(AddParameterAsSuffix));
                OnPropertyChanged();
                ApplyTemporaryRenumbering();
            }
        }

        /// <summary>
        /// Выбранный параметр, значение которого указывать либо добавлять к номеру листа (как суффикс)
        /// </summary>
        public string SuffixParameterName
        {
            // Restored by LoadSettings the same way as PrefixParameterName, against
            // ParametersForRead.
            get => _suffixParameterName;
            set
            {
                if (_suffixParameterName == value)
                    return;
                _suffixParameterName = value;
                _userConfigFileUtils.SetValue(value, nameof(SuffixParameterName));
                OnPropertyChanged();
                ApplyTemporaryRenumbering();
            }
        }

        /// <summary>
        /// Добавить пробел до суффикса параметра
        /// </summary>
        public bool AddSpaceBeforeSuffixParameter
        {
            // Adds one space between the number and the parameter suffix.
            get => _addSpaceBeforeSuffixParameter;
            set
            {
                if (_addSpaceBeforeSuffixParameter == value)
                    return;
                _addSpaceBeforeSuffixParameter = value;
                _userConfigFileUtils.SetValue(value, nameof(AddSpaceBeforeSuffixParameter));
                OnPropertyChanged();
                ApplyTemporaryRenumbering();
            }
        }

        /// <summary>
        /// Установить параметр листу
        /// </summary>
        public bool SetParameter
        {
            // In advanced mode, ApplyRenumbering is told to write SetParameterValue into the
            // parameter named by SetParameterName.
            get => _setParameter;
            set
            {
                if (Equals(value, _setParameter))
                    return;
                _setParameter = value;
                _userConfigFileUtils.SetValue(value, nameof(SetParameter));
                OnPropertyChanged();
                ApplyTemporaryRenumbering();
            }
        }

        /// <summary>
        /// Выбранный параметр, который будет установлен листу
        /// </summary>
        public string SetParameterName
        {
            // LoadSettings restores it only if it is in AllowableStringParameters, else falls back
            // to that list's first entry.
            get => _setParameterName;
            set
            {
                if (Equals(value, _setParameterName))
                    return;
                _setParameterName = value;
                _userConfigFileUtils.SetValue(value, nameof(SetParameterName));
                OnPropertyChanged();
                ApplyTemporaryRenumbering();
            }
        }

        /// <summary>
        /// Установить количество листов в группе в параметр
        /// </summary>
        public bool SetGroupSheetsCountToParameter
        {
            // In advanced mode, ApplyRenumbering is told to write the group's sheet count into
            // SetGroupSheetsCountParameterName.
            get => _setGroupSheetsCountToParameter;
            set
            {
                if (_setGroupSheetsCountToParameter == value)
                    return;
                _setGroupSheetsCountToParameter = value;
                _userConfigFileUtils.SetValue(value, nameof(SetGroupSheetsCountToParameter));
                OnPropertyChanged();
                ApplyTemporaryRenumbering();
            }
        }

        /// <summary>
        /// Выбранный параметр, в который будет установлено кол-во листов в группе
        /// </summary>
        public string SetGroupSheetsCountParameterName
        {
            // Restored by LoadSettings against AllowableIntegerParameters, which also contains the
            // writable string parameters.
            get => _setGroupSheetsCountParameterName;
            set
            {
                if (_setGroupSheetsCountParameterName == value)
                    return;
                _setGroupSheetsCountParameterName = value;
                _userConfigFileUtils.SetValue(value, nameof(SetGroupSheetsCountParameterName));
                OnPropertyChanged();
                ApplyTemporaryRenumbering();
            }
        }

        /// <summary>
        /// Варианты установки значения в параметр
        /// </summary>
        public CountToParameterVariant SetGroupSheetsCountVariant
        {
            // Persisted and passed unchanged to BrowserSheetGroup.ApplyRenumbering.
            get => _setGroupSheetsCountVariant;
            set
            {
                if (_setGroupSheetsCountVariant == value)
                    return;
                _setGroupSheetsCountVariant = value;
                _userConfigFileUtils.SetValue(value, nameof(SetGroupSheetsCountVariant));
                OnPropertyChanged();
                ApplyTemporaryRenumbering();
            }
        }

        /// <summary>
        /// Replaced as a whole by FillPartToParameterVariants, so the view rebinds to the new
        /// collection through this notification.
        /// </summary>
        public ObservableCollection<PartToParameterVariant> PartToParameterVariants
        {
            get => _partToParameterVariants;
            set
            {
                if (Equals(value, _partToParameterVariants))
                    return;
                _partToParameterVariants = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Chooses which piece of the advanced number becomes each sheet's SetParameterValue in
        /// ApplyTemporaryRenumbering.
        /// </summary>
        public PartToParameterVariant SelectedPartToParameterVariant
        {
            get => _selectedPartToParameterVariant;
            set
            {
                if (Equals(value, _selectedPartToParameterVariant))
                    return;
                _selectedPartToParameterVariant = value;
                // Stored as an enum value; LoadSettings reads it back into the field directly.
                _userConfigFileUtils.SetValue(value, nameof(SelectedPartToParameterVariant));
                OnPropertyChanged();
                ApplyTemporaryRenumbering();
            }
        }

        /// <summary>
        /// Номер листа в имени листа - префикс
        /// </summary>
        public SheetNumberPart NumberInSheetNamePrefix { get; set; } = new SheetNumberPart("SheetPrefix", Language.GetItem("h43"));

        /// <summary>
        /// Номер листа в имени листа - суффикс
        /// </summary>
        public SheetNumberPart NumberInSheetNameSuffix { get; set; } = new SheetNumberPart("SheetSuffix", Language.GetItem("h44"));

        /// <summary>
        /// async void because it awaits a message dialog. When the Used flags change and all three
        /// parts are off, the user is warned and part two is turned back on, so at least one part
        /// always builds the number.
        /// </summary>
        private async void SheetNumberPartOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SheetNumberPart.Used))
            {
                if (!SheetNumberPartOne.Used && !SheetNumberPartTwo.Used && !SheetNumberPartThree.Used)
                {
                    await DialogManager.ShowMessageAsync(_mainWindow, Language.GetItem("h22"), string.Empty);
                    SheetNumberPartTwo.Used = true;
                }

                // Splitter availability and the list of parameter variants both depend on which
                // parts are used, so both are refreshed before the preview.
                ChangeSplittersEnabled();
                FillPartToParameterVariants();
            }

            // Every other part property change (prefix, start number, length, direction) also
            // reruns the preview.
            ApplyTemporaryRenumbering();
        }

        /// <summary>
        /// The sheet-name prefix and suffix parts only affect the previewed names, so any change
        /// just reruns the preview.
        /// </summary>
        private void NumberInSheetOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ApplyTemporaryRenumbering();
        }

        /// <summary>
        /// Example: parts one and three used, part two off, gives first splitter enabled and second
        /// disabled, so "A" and "3" join as "A3" with no second splitter.
        /// </summary>
        private void ChangeSplittersEnabled()
        {
            IsEnableFirstSplitter = SheetNumberPartOne.Used;
            IsEnableSecondSplitter = SheetNumberPartTwo.Used && SheetNumberPartThree.Used;
        }

        /// <summary>
        /// WholeSheetNumber is always offered; each used part adds its full text variant and its
        /// bare number variant.
        /// </summary>
        private void FillPartToParameterVariants()
        {
            PartToParameterVariants = new ObservableCollection<PartToParameterVariant>
            {
                PartToParameterVariant.WholeSheetNumber
            };

            if (SheetNumberPartOne.Used)
            {
                PartToParameterVariants.Add(PartToParameterVariant.FirstPart);
                PartToParameterVariants.Add(PartToParameterVariant.FirstPartNumber);
            }

            if (SheetNumberPartTwo.Used)
            {
                PartToParameterVariants.Add(PartToParameterVariant.SecondPart);
                PartToParameterVariants.Add(PartToParameterVariant.SecondPartNumber);
            }

            if (SheetNumberPartThree.Used)
            {
                PartToParameterVariants.Add(PartToParameterVariant.ThirdPart);
                PartToParameterVariants.Add(PartToParameterVariant.ThirdPartNumber);
            }

            // Keeps the current choice if it still exists; otherwise falls back to
            // WholeSheetNumber through the setter, which persists it and reruns the preview. The
            // else raises a notification so the ComboBox reselects the item in the new collection.
            if (!PartToParameterVariants.Contains(SelectedPartToParameterVariant))
                SelectedPartToParameterVariant = PartToParameterVariant.WholeSheetNumber;
            else
                OnPropertyChanged(nameof(SelectedPartToParameterVariant));
        }

        /// <summary>
        /// Default splitters used until a stored one from Splitters is loaded.
        /// </summary>
        private string _firstSplitter = "_";
        private string _secondSplitter = "_";

        private bool _isEnableFirstSplitter = true;

        private bool _isEnableSecondSplitter = true;

        /// <summary>
        /// Written through the SheetDisplayOption setter in LoadSettings, with Groups as the
        /// default.
        /// </summary>
        private SheetDisplayOption _sheetDisplayOption;

        private bool _sortBySheetName;

        private bool _useDragAdorner;

        private bool _enableSwapRenumbering;

        private string _disabledSwapRenumberingReason;

        private bool _sheetPositionChanged;

        private bool _canApplyRenumbering;

        private BrowserSheetGroup _currentSelectedGroup;

        private BrowserSheet _currentSelectedSheet;

        private string _prefix;

        private string _suffix;

        private bool _setRenumberingFromSelectedSheet;

        private bool _canRenumberSetup;

        /// <summary>
        /// Starts at WholeSheetNumber, which FillPartToParameterVariants always offers.
        /// </summary>
        private PartToParameterVariant _selectedPartToParameterVariant = PartToParameterVariant.WholeSheetNumber;

        /// <summary>
        /// The order matters. Parameter lists are loaded before LoadSettings, because it validates
        /// stored parameter names against them. LoadSettings assigns SheetDisplayOption, which
        /// builds the sheet tree. Part handlers are attached only after loading, so initial values
        /// do not start previews.
        /// </summary>
        public MainViewModel(
            UIApplication uiApplication,
            MainWindow mainWindow,
            ElementId selectedSheetId)
        {
            _uiApplication = uiApplication;
            _mainWindow = mainWindow;
            _userConfigFileUtils = new UserConfigFileUtils(ModPlusConnector.Instance);
            // Remembered so UiApplicationOnViewActivated can tell when the user switches to
            // another document.
            _currentDocHash = uiApplication.ActiveUIDocument.Document.GetHashCode();
            _selectedSheetId = selectedSheetId;

            // Fills the variant list before LoadSettings, so the list exists when settings and
            // bindings read it.
            FillPartToParameterVariants();

            LoadParametersForRead();
            LoadAllowableSheetParameters();

            LoadSettings();

            // Sets swap availability and the reason text for the state produced by LoadSettings.
            ChangeSwapRenumberingStatus();

            // From here on, any change to a number part reruns the preview.
            SheetNumberPartOne.PropertyChanged += SheetNumberPartOnPropertyChanged;
            SheetNumberPartTwo.PropertyChanged += SheetNumberPartOnPropertyChanged;
            SheetNumberPartThree.PropertyChanged += SheetNumberPartOnPropertyChanged;
            NumberInSheetNamePrefix.PropertyChanged += NumberInSheetOnPropertyChanged;
            NumberInSheetNameSuffix.PropertyChanged += NumberInSheetOnPropertyChanged;

            // These handlers stay attached until Unsubscribe is called.
            _uiApplication.ViewActivated += UiApplicationOnViewActivated;
            _uiApplication.Application.DocumentClosed += ApplicationOnDocumentClosed;

            // Licensing state for the window's messages. When the function is bought, neither
            // message is shown and TrialPeriodDaysLeft stays 0.
            int days = 0;
            if (!Registration.IsFunctionBought(ModPlusConnector.Instance))
            {
                // Within the test period, days receives the number of days left and the trial
                // message is shown; otherwise the no-license message is shown.
                if (Registration.TestPeriodIsOn(ModPlusConnector.Instance, ref days))
                {
                    TrialPeriodDaysLeft = days;
                    IsVisibleTrialVersionMessage = true;
                }
                else
                {
                    IsVisibleTrialVersionMessage = false;
                    IsVisibleNoLicenseMessage = true;
                }
            }
        }

        /// <summary>
        /// Get-only; assigned once in the constructor from the registration check.
        /// </summary>
        public bool IsVisibleTrialVersionMessage { get; }

        public bool IsVisibleNoLicenseMessage { get; }

        public int TrialPeriodDaysLeft { get; }

        /// <summary>
        /// Top-level groups of the tree; replaced as a whole by each read, and cleared when the
        /// document changes or closes.
        /// </summary>
        public ObservableCollection<BrowserSheetGroup> SheetGroups { get; private set; } = new ObservableCollection<BrowserSheetGroup>();

        /// <inheritdoc />
        public void DropHint(ModPlus.GongSolutions.Wpf.DragDrop.IDropHintInfo dropHintInfo)
        {
            // ignore
        }

        /// <inheritdoc />
        public void DragEnter(ModPlus.GongSolutions.Wpf.DragDrop.IDropInfo dropInfo)
        {
            // ignore
        }

        /// <inheritdoc />
        public void DragOver(ModPlus.GongSolutions.Wpf.DragDrop.IDropInfo dropInfo)
        {
            // Dropping onto the centre of an item is refused, so a sheet can only be inserted
            // before or after another sheet.
            if (dropInfo.InsertPosition.HasFlag(ModPlus.GongSolutions.Wpf.DragDrop.RelativeInsertPosition.TargetItemCenter))
            {
                dropInfo.Effects = DragDropEffects.None;
            }
            else
            {
                var source = dropInfo.Data;
                var target = dropInfo.TargetItem;
                // Only a sheet dragged over another sheet of the same parent group can be moved;
                // sheets never move between groups.
                if (source is BrowserSheet sheetSource &&
                    target is BrowserSheet sheetTarget &&
                    sheetSource.ParentGroup == sheetTarget.ParentGroup)
                {
                    UseDragAdorner = true;
                    dropInfo.DropTargetAdorner = ModPlus.GongSolutions.Wpf.DragDrop.DropTargetAdorners.Insert;
                    dropInfo.Effects = DragDropEffects.Move;
                }
                else
                {
                    // Other targets only hide the adorner; Effects is not set in this branch.
                    UseDragAdorner = false;
                }
            }
        }

        /// <inheritdoc />
        public void DragLeave(ModPlus.GongSolutions.Wpf.DragDrop.IDropInfo dropInfo)
        {
            // ignore
        }

        /// <inheritdoc />
        public void Drop(ModPlus.GongSolutions.Wpf.DragDrop.IDropInfo dropInfo) => RenbeRia.RenbeRiaEvent.Run(() => SafeExecute.Execute(() =>
        {
            // Repeats the same-group check from DragOver, since the drop is the only place the
            // collection changes.
            var source = dropInfo.Data;
            var target = dropInfo.TargetItem;

            if (source is BrowserSheet sheetSource &&
                target is BrowserSheet sheetTarget &&
                sheetSource.ParentGroup == sheetTarget.ParentGroup)
            {
                var items = sheetSource.ParentGroup.SubItems;

                var fromIndex = items.IndexOf(sheetSource);

                var index = items.IndexOf(sheetTarget);

                // Converts the target position into a Move index. Example: items [A,B,C,D], drag D
                // (fromIndex 3) after B (index 1): 1 < 3 with AfterTargetItem gives 2, and
                // Move(3,2) yields [A,B,D,C]. Drag A (fromIndex 0) before C (index 2): 2 > 0 with
                // BeforeTargetItem gives 1, and Move(0,1) yields [B,A,C,D].
                if ((index == 0 || index < fromIndex) && dropInfo.InsertPosition == ModPlus.GongSolutions.Wpf.DragDrop.RelativeInsertPosition.AfterTargetItem)
                    index++;
                else if (dropInfo.InsertPosition == ModPlus.GongSolutions.Wpf.DragDrop.RelativeInsertPosition.BeforeTargetItem && index > fromIndex)
                    index--;

                items.Move(fromIndex, index);

                // In swap mode the new order is written to the document at once; if SwapRenumber
                // returns false, the move is reversed so the list matches the document again.
                if (UseSwapRenumbering)
                {
                    if (!sheetSource.ParentGroup.SwapRenumber(_uiApplication.ActiveUIDocument.Document))
                    {
                        items.Move(index, fromIndex);
                    }
                }
                else
                {
                    // Without swap mode, the move is only marked, which disables swap mode, and
                    // the new order is previewed.
                    SheetPositionChanged = true;
                    ApplyTemporaryRenumbering();
                }
            }
        }));

        /// <summary>
        /// Loads the five number parts and both splitters. The splitters go through their property
        /// setters, so each accepted value is persisted again and reruns the preview; a stored
        /// splitter is accepted only if it is non-empty and listed in Splitters.
        /// </summary>
        public void LoadDataFromConfigFile()
        {
            SheetNumberPartOne.LoadFromConfigFile(_userConfigFileUtils);
            SheetNumberPartTwo.LoadFromConfigFile(_userConfigFileUtils);
            SheetNumberPartThree.LoadFromConfigFile(_userConfigFileUtils);
            NumberInSheetNamePrefix.LoadFromConfigFile(_userConfigFileUtils);
            NumberInSheetNameSuffix.LoadFromConfigFile(_userConfigFileUtils);

            var splitter = _userConfigFileUtils.GetValue("FirstSplitter");
            if (!string.IsNullOrEmpty(splitter) && Splitters.Contains(splitter))
                FirstSplitter = splitter;

            splitter = _userConfigFileUtils.GetValue("SecondSplitter");
            if (!string.IsNullOrEmpty(splitter) && Splitters.Contains(splitter))
                SecondSplitter = splitter;
        }

        /// <summary>
        /// Writes the parts, splitters and SheetNumberLength through individual SetValue calls with
        /// false as last argument, then calls SaveConfigFile once at the end.
        /// </summary>
        public void SaveDataToConfigFile()
        {
            SheetNumberPartOne.SaveToConfigFile();
            SheetNumberPartTwo.SaveToConfigFile();
            SheetNumberPartThree.SaveToConfigFile();
            NumberInSheetNamePrefix.SaveToConfigFile();
            NumberInSheetNameSuffix.SaveToConfigFile();
            UserConfigFile.SetValue(ModPlusConnector.Instance.Name, "FirstSplitter", FirstSplitter, false);
            UserConfigFile.SetValue(ModPlusConnector.Instance.Name, "SecondSplitter", SecondSplitter, false);
            UserConfigFile.SetValue(ModPlusConnector.Instance.Name, "SheetNumberLength", SheetNumberLength.ToString(), false);
            UserConfigFile.SaveConfigFile();
        }

        /// <summary>
        /// Must be called when the window closes, or the two Revit event handlers keep pointing to
        /// this view model.
        /// </summary>
        public void Unsubscribe() => SafeExecute.Execute(() => RenbeRia.RenbeRiaEvent.Run(() =>
        {
            _uiApplication.ViewActivated -= UiApplicationOnViewActivated;
            _uiApplication.Application.DocumentClosed -= ApplicationOnDocumentClosed;
        }));

        /// <summary>
        /// Full paths of the groups expanded before a reload, matched again by path against the
        /// rebuilt groups.
        /// </summary>
        private readonly List<string> _expandedGroups = new List<string>();

        /// <summary>
        /// Expansion and the selected sheet are captured from the old tree, the tree is rebuilt,
        /// and both are restored on the new objects. Reselecting a sheet fires
        /// BrowserSheetOnPropertyChanged, which sets the current group and reruns the preview.
        /// </summary>
        private void ReloadSheets()
        {
            _expandedGroups.Clear();
            foreach (var group in SheetGroups)
                SaveGroupFullPath(group);

            ReadSheetBrowser();
            // Positions now come from the document again, so the drag-moved flag is cleared before
            // swap status is re-evaluated.
            SheetPositionChanged = false;
            ChangeSwapRenumberingStatus();
            foreach (var group in SheetGroups)
                ReExpand(group);

            // With no remembered sheet, the first group is selected instead; with an empty tree
            // this is null.
            if (_selectedSheetId == null)
            {
                CurrentSelectedGroup = SheetGroups.FirstOrDefault();
            }
        }

        /// <summary>
        /// Walks the tree depth first; when several sheets report IsSelected, the last one visited
        /// becomes _selectedSheetId.
        /// </summary>
        private void SaveGroupFullPath(BrowserSheetGroup browserSheetGroup)
        {
            var fp = browserSheetGroup.GetFullPath();
            if (browserSheetGroup.IsExpanded && !_expandedGroups.Contains(fp))
                _expandedGroups.Add(fp);
            foreach (var browserItem in browserSheetGroup.SubItems)
            {
                if (browserItem is BrowserSheetGroup browserGroup)
                    SaveGroupFullPath(browserGroup);
                if (browserItem is BrowserSheet browserSheet && browserSheet.IsSelected)
                    _selectedSheetId = browserSheet.Id;
            }
        }

        /// <summary>
        /// Groups are matched by full path, since each reload creates new group objects.
        /// </summary>
        private void ReExpand(BrowserSheetGroup browserSheetGroup)
        {
            var fp = browserSheetGroup.GetFullPath();
            if (_expandedGroups.Contains(fp))
                browserSheetGroup.IsExpanded = true;
            foreach (var browserItem in browserSheetGroup.SubItems)
            {
                if (browserItem is BrowserSheetGroup browserGroup)
                    ReExpand(browserGroup);
                // A sheet is reselected only when a real id is remembered and matches.
                if (_selectedSheetId != ElementId.InvalidElementId &&
                    browserItem is BrowserSheet browserSheet &&
                    _selectedSheetId == browserSheet.Id)
                    browserSheet.IsSelected = true;
            }
        }

        /// <summary>
        /// Commits the selected group's preview to the active document; parameter writing is
        /// requested only in advanced mode.
        /// </summary>
        private void ApplyRenumbering() => SafeExecute.Execute(() => RenbeRia.RenbeRiaEvent.Run(() =>
        {
            ResultService result = new ResultService();
            CurrentSelectedGroup?.ApplyRenumbering(
                _uiApplication.ActiveUIDocument.Document,
                UseAdvancedRenumbering && SetParameter,
                UseAdvancedRenumbering && SetGroupSheetsCountToParameter,
                SetGroupSheetsCountVariant,
                result);
            // The collected results are shown over the Revit window, with "; " as separator.
            result.Show(RenbeRia.ModPlus.GetRevitWindowHandle(), null, "; ");
            // Advanced mode can change numbers, names and parameters, so the tree is read again;
            // the other modes only clear the drag-moved flag.
            if (UseAdvancedRenumbering)
                ReloadSheets();
            else
                SheetPositionChanged = false;
        }));

        /// <summary>
        /// Загрузить список параметров листа, доступных для чтения
        /// </summary>
        private void LoadParametersForRead()
        {
            // Load list of parameters for ComboBox
            ParametersForRead = new List<string>();
            // Parameter names come only from the first sheet the collector returns; with no sheets
            // in the document the list stays empty.
            Document doc = _uiApplication.ActiveUIDocument.Document;
            var ids = new FilteredElementCollector(doc)
                .OfClass(typeof(ViewSheet)).WhereElementIsNotElementType()
                .ToElementIds()
                .ToList();

            if (ids.Any())
            {
                if (doc.GetElement(ids.First()) is ViewSheet viewSheet)
                {
                    foreach (Parameter i in viewSheet.Parameters)
                    {
                        // Parameters with StorageType.None hold no value to read, so they are left
                        // out.
                        if (i.StorageType != StorageType.None)
                        {
                            ParametersForRead.Add(i.Definition.Name);
                        }
                    }

                    ParametersForRead.Sort();
                }
            }

            // The list instance is replaced, so the binding is notified explicitly.
            OnPropertyChanged(nameof(ParametersForRead));
        }

        /// <summary>
        /// Получить список доступных строковых параметров листов  
        /// </summary>
        private void LoadAllowableSheetParameters()
        {
            // Load list of parameters for ComboBox
            AllowableStringParameters = new List<string>();
            AllowableIntegerParameters = new List<string>();
            // Takes parameters from the first sheet only; the sheet number itself and read-only
            // parameters are skipped because they cannot take a written value.
            Document doc = _uiApplication.ActiveUIDocument.Document;
            var ids = new FilteredElementCollector(doc)
                .OfClass(typeof(ViewSheet)).WhereElementIsNotElementType()
                .ToElementIds()
                .ToList();

            if (ids.Any())
            {
                if (doc.GetElement(ids.First()) is ViewSheet viewSheet)
                {
                    foreach (Parameter i in viewSheet.Parameters)
                    {
                        if (i.Definition is InternalDefinition id &&
                            id.BuiltInParameter == BuiltInParameter.SHEET_NUMBER)
                        {
                            continue;
                        }

                        if (i.IsReadOnly)
                        {
                            continue;
                        }

                        // String parameters can hold either a number text or a count, so they go
                        // into both lists.
                        if (i.StorageType == StorageType.String)
                        {
                            AllowableStringParameters.Add(i.Definition.Name);
                            AllowableIntegerParameters.Add(i.Definition.Name);
                        }
                        else if (i.StorageType == StorageType.Integer &&
                            i.Definition.GetDataType() != SpecTypeId.Boolean.YesNo)
                        {
                            AllowableIntegerParameters.Add(i.Definition.Name);
                        }
                        else if (i.StorageType == StorageType.Double &&
                            i.Definition.GetDataType() == SpecTypeId.Number)
                        {
                            AllowableIntegerParameters.Add(i.Definition.Name);
                        }
                    }

                    AllowableStringParameters.Sort();
                    AllowableIntegerParameters.Sort();
                }
            }

            OnPropertyChanged(nameof(AllowableStringParameters));
            OnPropertyChanged(nameof(AllowableIntegerParameters));
        }

        /// <summary>
        /// Reads every persisted option. Most go straight into backing fields to avoid setter side
        /// effects. SheetDisplayOption and the four parameter names go through their setters: the
        /// first rebuilds the tree, and the others validate the stored name and fall back to the
        /// first available entry.
        /// </summary>
        private void LoadSettings()
        {
            // Simple renumbering is the default mode when nothing is stored.
            _useSimpleRenumbering = _userConfigFileUtils.GetValue(true, nameof(UseSimpleRenumbering));
            _useExistsNumberChanging = _userConfigFileUtils.GetValue(false, nameof(UseExistsNumberChanging));
            _useAdvancedRenumbering = _userConfigFileUtils.GetValue(false, nameof(UseAdvancedRenumbering));
            _useSwapRenumbering = _userConfigFileUtils.GetValue(false, nameof(UseSwapRenumbering));

            _addParameterAsPrefix = _userConfigFileUtils.GetValue(false, nameof(AddParameterAsPrefix));
            _addSpaceAfterPrefixParameter = _userConfigFileUtils.GetValue(false, nameof(AddSpaceAfterPrefixParameter));
            _addParameterAsSuffix = _userConfigFileUtils.GetValue(false, nameof(AddParameterAsSuffix));
            _addSpaceBeforeSuffixParameter = _userConfigFileUtils.GetValue(false, nameof(AddSpaceBeforeSuffixParameter));
            _setParameter = _userConfigFileUtils.GetValue(false, nameof(SetParameter));
            _setGroupSheetsCountToParameter = _userConfigFileUtils.GetValue(false, nameof(SetGroupSheetsCountToParameter));
            // This setter call reads the sheets, so the lists and earlier fields must already be
            // loaded.
            SheetDisplayOption = _userConfigFileUtils.GetValue(SheetDisplayOption.Groups, nameof(SheetDisplayOption));
            _changeNumberInSimpleNumeration = _userConfigFileUtils.GetValue(true, nameof(ChangeNumberInSimpleNumeration));
            _existsNumberDecreaseOrIncrease = _userConfigFileUtils.GetValue(
                DecreaseOrIncrease.Increase,
                nameof(ExistsNumberDecreaseOrIncrease));
            _existsNumberChangingValue = _userConfigFileUtils.GetValue(1, nameof(ExistsNumberChangingValue));

            // Stored splitters outside the Splitters list are ignored and the default "_" stays.
            var splitter = _userConfigFileUtils.GetValue("FirstSplitter");
            if (!string.IsNullOrEmpty(splitter) && Splitters.Contains(splitter))
                _firstSplitter = splitter;

            splitter = _userConfigFileUtils.GetValue("SecondSplitter");
            if (!string.IsNullOrEmpty(splitter) && Splitters.Contains(splitter))
                _secondSplitter = splitter;

            // A stored name that the current document no longer has is replaced by the first
            // readable parameter; with no sheets, the name is left unset.
            var paramName = _userConfigFileUtils.GetValue(nameof(PrefixParameterName));
            if (!string.IsNullOrEmpty(paramName) && ParametersForRead.Contains(paramName))
                PrefixParameterName = paramName;
            else if (ParametersForRead.Any())
                PrefixParameterName = ParametersForRead.First();

            paramName = _userConfigFileUtils.GetValue(nameof(SuffixParameterName));
            if (!string.IsNullOrEmpty(paramName) && ParametersForRead.Contains(paramName))
                SuffixParameterName = paramName;
            else if (ParametersForRead.Any())
                SuffixParameterName = ParametersForRead.First();

            paramName = _userConfigFileUtils.GetValue(nameof(SetParameterName));
            if (!string.IsNullOrEmpty(paramName) && AllowableStringParameters.Contains(paramName))
                SetParameterName = paramName;
            else if (AllowableStringParameters.Any())
                SetParameterName = AllowableStringParameters.First();

            // The group count target is validated against the integer-capable list.
            paramName = _userConfigFileUtils.GetValue(nameof(SetGroupSheetsCountParameterName));
            if (!string.IsNullOrEmpty(paramName) && AllowableIntegerParameters.Contains(paramName))
                SetGroupSheetsCountParameterName = paramName;
            else if (AllowableIntegerParameters.Any())
                SetGroupSheetsCountParameterName = AllowableIntegerParameters.First();

            _selectedPartToParameterVariant = _userConfigFileUtils.GetValue(PartToParameterVariant.WholeSheetNumber, nameof(SelectedPartToParameterVariant));

            _setGroupSheetsCountVariant = _userConfigFileUtils.GetValue(CountToParameterVariant.ToAllSheets, nameof(SetGroupSheetsCountVariant));

            // Read under the same key that SaveDataToConfigFile writes.
            _sheetNumberLength = _userConfigFileUtils.GetValue(1, nameof(SheetNumberLength));
        }

        /// <summary>
        /// Устанавливает возможность перерасчета номеров при свопе
        /// </summary>
        private void ChangeSwapRenumberingStatus()
        {
            // Swap renumbering is refused while a drag move is unsaved, in the flat all-sheets
            // view, or while a preview is pending. Setting UseSwapRenumbering to false runs its
            // setter, which can rerun the preview and re-enter this method through
            // CanApplyRenumbering.
            if (SheetPositionChanged || SheetDisplayOption == SheetDisplayOption.All ||
                CanApplyRenumbering)
            {
                UseSwapRenumbering = false;
                EnableSwapRenumbering = false;

                // Only one reason is shown, in this priority: flat view, then drag move, then
                // pending preview.
                if (SheetDisplayOption == SheetDisplayOption.All)
                {
                    DisabledSwapRenumberingReason = Language.GetItem("h45");
                }
                else if (SheetPositionChanged)
                {
                    DisabledSwapRenumberingReason = Language.GetItem("h46");
                }
                else if (CanApplyRenumbering)
                {
                    DisabledSwapRenumberingReason = Language.GetItem("h47");
                }
            }
            else
            {
                // Swap mode is allowed but not switched on; only the checkbox is enabled and the
                // reason cleared.
                EnableSwapRenumbering = true;
                DisabledSwapRenumberingReason = string.Empty;
            }
        }

        /// <summary>
        /// Builds SheetGroups for the current display option, then attaches selection handlers
        /// through the whole tree.
        /// </summary>
        private void ReadSheetBrowser()
        {
            if (SheetDisplayOption == SheetDisplayOption.Groups)
                ReadSheetBrowserIntoGroups();
            else
                ReadAllSheetsIntoOneGroup();

            // Handlers are attached to the newly built groups so that selecting a group or sheet
            // drives CurrentSelectedGroup and the preview.
            foreach (var browserSheetGroup in SheetGroups)
            {
                SubscribeGroupPropertyChangedEvent(browserSheetGroup);
            }
        }

        /// <summary>
        /// Recursive: each nested group gets the group handler and each sheet the sheet handler.
        /// </summary>
        private void SubscribeGroupPropertyChangedEvent(BrowserSheetGroup browserSheetGroup)
        {
            browserSheetGroup.PropertyChanged += BrowserSheetGroup_PropertyChanged;
            foreach (var browserItem in browserSheetGroup.SubItems)
            {
                if (browserItem is BrowserSheetGroup browserGroup)
                    SubscribeGroupPropertyChangedEvent(browserGroup);
                if (browserItem is BrowserSheet browserSheet)
                    browserSheet.PropertyChanged += BrowserSheetOnPropertyChanged;
            }
        }

        /// <summary>
        /// Selecting a sheet first restores the previous group's original numbers, then makes the
        /// sheet's parent the current group and previews it.
        /// </summary>
        private void BrowserSheetOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(BrowserSheet.IsSelected) &&
                sender is BrowserSheet browserSheet && browserSheet.IsSelected)
            {
                if (CurrentSelectedGroup != null)
                    RestoreTemporaryNumbers(CurrentSelectedGroup);
                CurrentSelectedSheet = browserSheet;
                CurrentSelectedGroup = browserSheet.ParentGroup;
                ApplyTemporaryRenumbering();
            }
        }

        /// <summary>
        /// Groups expose the same property name as sheets, so nameof(BrowserSheet.IsSelected)
        /// matches the group's selection too; a group selection clears the selected sheet.
        /// </summary>
        private void BrowserSheetGroup_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(BrowserSheet.IsSelected) &&
                sender is BrowserSheetGroup browserSheetGroup && browserSheetGroup.IsSelected)
            {
                if (CurrentSelectedGroup != null)
                    RestoreTemporaryNumbers(CurrentSelectedGroup);
                CurrentSelectedSheet = null;
                CurrentSelectedGroup = browserSheetGroup;
                ApplyTemporaryRenumbering();
            }
        }

        /// <summary>
        /// Two browser folders are the same group only with the same parent, the same name and the
        /// same sheet collection. Example: folders named "A" in two different sheet collections
        /// become two groups.
        /// </summary>
        private static bool IsMatchGroup(BrowserSheetGroup group, FolderItemWrapper folderItem, BrowserSheetGroup parentGroup)
        {
            if (group.ParentGroup != parentGroup || group.Name != folderItem.Name)
                return false;

            bool hasIdForGroup = IsValidId(group.SheetCollectionId);
            bool hasIdForFolderItem = IsValidId(folderItem.SheetCollectionId);

            // A group from a sheet collection never merges with one outside any collection, even
            // with the same name.
            if (hasIdForGroup != hasIdForFolderItem)
                return false;

            return !hasIdForGroup || group.SheetCollectionId.Equals(folderItem.SheetCollectionId);
        }

        /// <summary>
        /// Treats null and InvalidElementId alike as "no id".
        /// </summary>
        private static bool IsValidId(ElementId id) => id != null && id != ElementId.InvalidElementId;

        /// <summary>
        /// Читает листы в группы, соответствующие структуре дерева в диспетчере проекта
        /// </summary>
        /// <remarks>
        /// # Чтение листов
        /// 1. Читаем все листы проекта
        /// 2. Для каждого листа получаем элементы дерева в диспетчере проекта
        ///    (при этом с помощью <see cref="BrowserOrganizationSorting{T}"/> подсчитываем число подэлементов каждого элемента)
        /// 3. Если для листа нет элементов дерева - добавляем его в список листов, не находящихся в дереве
        /// 4. Для листов с элементами дерева: создаем (или берем имеющиеся) группы до необходимой глубины и добавляем лист в самую глубокую из них
        /// 
        /// # Сортировка группы
        /// 1. Сортируем подэлементы в каждой группе согласно <see cref="BrowserOrganizationSorting{T}"/>
        /// </remarks>
        private void ReadSheetBrowserIntoGroups()
        {
            // Sorting is driven by the document's current browser organization for sheets.
            Document doc = _uiApplication.ActiveUIDocument.Document;
            var bo = BrowserOrganization.GetCurrentBrowserOrganizationForSheets(doc);
            var sorting = new BrowserOrganizationSorting<IBrowserItem>(bo);

            // Groups created so far, keyed by depth in the browser tree (0 is top level); used to
            // reuse a group when later sheets sit in the same folder.
            Dictionary<int, List<BrowserSheetGroup>> trueGroups = new Dictionary<int, List<BrowserSheetGroup>>();

            var topAssemblyGroups = new List<BrowserSheetGroup>();
            bool hasNotOrganizedSheets = false;
            var allIds = new FilteredElementCollector(doc)
                .OfClass(typeof(ViewSheet))
                .WhereElementIsNotElementType()
                .ToElementIds()
                .ToList();

            List<ViewSheet> sheetsNotOrganized = new List<ViewSheet>();
            List<ViewSheet> sheetsInAssemblies = new List<ViewSheet>();
            foreach (var id in allIds)
            {
                // Every id comes from a ViewSheet collector, so the cast is expected to succeed.
                var sheet = doc.GetElement(id) as ViewSheet;
                // Sheets tied to an assembly are grouped by assembly later, not by browser
                // folders.
                if (sheet.AssociatedAssemblyInstanceId != ElementId.InvalidElementId)
                {
                    sheetsInAssemblies.Add(sheet);
                    continue;
                }

                var folderItems = GetFolderItems(bo, id);
                // A sheet with no folder items sits outside the browser tree and goes into the
                // loose-sheet group.
                if (!folderItems.Any())
                {
                    sheetsNotOrganized.Add(sheet);
                    continue;
                }

                BrowserSheetGroup parentGroup = null;
                // folderItems[i] is taken as depth i. Each level reuses a matching group or
                // creates one under the previous level's group, so a sheet in folders X/Y ends in
                // group Y under X.
                for (int i = 0; i < folderItems.Count; i++)
                {
                    var folderItem = folderItems[i];
                    BrowserSheetGroup group = null;

                    if (trueGroups.TryGetValue(i, out var groupsOnSameLevel))
                        group = groupsOnSameLevel.FirstOrDefault(g => IsMatchGroup(g, folderItem, parentGroup));

                    if (group is null)
                    {
                        group = new BrowserSheetGroup(folderItem.Name, parentGroup, i)
                        {
                            SheetCollectionId = folderItem.SheetCollectionId ?? ElementId.InvalidElementId
                        };
                        // Groups whose folder has a grouping path are registered with the sheet,
                        // so the sorter can order them by that grouping; others are registered by
                        // name only.
                        if (folderItem.GroupingPath != null)
                            sorting.RegisterGroup(group, sheet, folderItem.GroupingPath, folderItem.Name);
                        else
                            sorting.RegisterGroup(group, folderItem.Name);

                        if (trueGroups.ContainsKey(i))
                            trueGroups[i].Add(group);
                        else
                            trueGroups.Add(i, new List<BrowserSheetGroup>(1) { group });

                        // Top-level groups have no parent here; they are collected from
                        // trueGroups[0] below.
                        parentGroup?.SubItems.Add(group);
                    }

                    parentGroup = group;
                }

                // The sheet always goes into the deepest group of its folder path.
                AddSheet(sheet, parentGroup, sorting);
            }

            if (sheetsInAssemblies.Any())
            {
                // One top-level group is made per assembly instance, whether or not it has sheets;
                // empty ones are dropped when the final list is built.
                var allAssemblies = new FilteredElementCollector(doc)
                    .WhereElementIsNotElementType()
                    .OfClass(typeof(AssemblyInstance))
                    .OfType<AssemblyInstance>()
                    .ToList();

                foreach (var assemblyInstance in allAssemblies)
                {
                    var group = new BrowserSheetGroup(assemblyInstance.Name, null, 0)
                    {
                        AssemblyId = assemblyInstance.Id
                    };

                    sorting.RegisterGroup(group, group.Name);

                    topAssemblyGroups.Add(group);
                }

                foreach (var sheet in sheetsInAssemblies)
                {
                    var parentGroup = topAssemblyGroups.FirstOrDefault(g => g.AssemblyId == sheet.AssociatedAssemblyInstanceId);
                    // A sheet whose assembly has no group is treated as unorganized.
                    if (parentGroup is null)
                    {
                        sheetsNotOrganized.Add(sheet);
                        continue;
                    }

                    // The sheet item also keeps the assembly id, used later when collecting
                    // numbers of other sheets.
                    AddSheet(sheet, parentGroup, sorting).AssemblyId = sheet.AssociatedAssemblyInstanceId;
                }
            }

            var sheetGroups = new List<BrowserSheetGroup>();

            if (trueGroups.TryGetValue(0, out var topLevelGroups))
            {
                // OrderBy on !IsSheetCollection puts sheet-collection groups first (false sorts
                // before true), then the browser sorter orders the rest.
                sheetGroups.AddRange(topLevelGroups
                    .OrderBy(g => !g.IsSheetCollection)
                    .ThenBy(g => g, sorting));
            }

            if (sheetsNotOrganized.Any())
            {
                // Localized name of the loose-sheet group; the group is added after the folder
                // groups.
                string name = hasNotOrganizedSheets
                    ? Language.GetCommonItem("notOrganized")
                    : Language.GetItem("all");
                var group = new BrowserSheetGroup(name, null, 0);
                foreach (var sheet in sheetsNotOrganized)
                {
                    AddSheet(sheet, group, sorting);
                }

                sheetGroups.Add(group);
            }

            // Assembly groups come last and only when they contain sheets.
            sheetGroups.AddRange(topAssemblyGroups.Where(x => x.SubItems.Any()).OrderBy(g => g, sorting));

            // Each top-level group sorts its own subtree with the same sorter.
            foreach (var browserSheetGroup in sheetGroups)
                browserSheetGroup.Sort(sorting);
            SheetGroups = new ObservableCollection<BrowserSheetGroup>(sheetGroups);

            foreach (var browserSheetGroup in SheetGroups)
            {
                browserSheetGroup.SaveSheetNumbersToCachedList(); // кэширую начальные значения, чтобы при перезаписи не брать данные из дерева
            }

            OnPropertyChanged(nameof(SheetGroups));
        }

        /// <summary>
        /// Creates the browser item, registers it with the sorter under the label "number - name",
        /// attaches the selection handler and appends it to the group.
        /// </summary>
        private BrowserSheet AddSheet(ViewSheet sheet, BrowserSheetGroup group, BrowserOrganizationSorting<IBrowserItem> sorting)
        {
            var browserSheet = new BrowserSheet(sheet, group);

            sorting.RegisterView(
                browserSheet,
                sheet,
                sheet.SheetNumber + " - " + sheet.Name);

            browserSheet.PropertyChanged += BrowserSheetOnPropertyChanged;
            group.SubItems.Add(browserSheet);

            return browserSheet;
        }

        /// <summary>
        /// Each folder item is copied into a FolderItemWrapper and then disposed, so the returned
        /// list does not depend on the disposed Revit objects.
        /// </summary>
        private static List<FolderItemWrapper> GetFolderItems(BrowserOrganization browserOrganization, ElementId sheetId)
        {
            var items = new List<FolderItemWrapper>();
            foreach (var item in browserOrganization.GetFolderItems(sheetId))
            {
                using (item)
                {
                    items.Add(new FolderItemWrapper(item));
                }
            }

            return items;
        }

        /// <summary>
        /// Чтение всех листов в одну группу
        /// </summary>
        private void ReadAllSheetsIntoOneGroup()
        {
            // Flat mode sorts every sheet, including assembly sheets, by name or number with
            // OrdinalStringComparer; no browser sorter is used and handlers are attached later by
            // ReadSheetBrowser.
            Document doc = _uiApplication.ActiveUIDocument.Document;
            List<ViewSheet> sheets = new FilteredElementCollector(doc)
                .OfClass(typeof(ViewSheet))
                .WhereElementIsNotElementType()
                .Cast<ViewSheet>()
                .OrderBy(v => SortBySheetName ? v.Name : v.SheetNumber, new OrdinalStringComparer())
                .ToList();
            BrowserSheetGroup group = new BrowserSheetGroup(Language.GetItem("all"), null, 0);
            foreach (var sheet in sheets)
            {
                group.SubItems.Add(new BrowserSheet(sheet, group));
            }

            SheetGroups = new ObservableCollection<BrowserSheetGroup>
            {
                group
            };

            OnPropertyChanged(nameof(SheetGroups));
        }

        /// <summary>
        /// Применить временный пересчет выбранным способом
        /// </summary>
        private void ApplyTemporaryRenumbering()
        {
            // The preview needs a selected group; the steps below also return for groups of groups
            // and in swap mode.
            if (CurrentSelectedGroup == null)
                return;

            // Если перебор идет не по листам, а группам
            if (CurrentSelectedGroup.SubItems.Any() && !(CurrentSelectedGroup.SubItems.First() is BrowserSheet))
                return;

            // При формировании свопом, тут ничего менять не надо
            if (UseSwapRenumbering)
                return;

            // If the selected sheet is not in this group, startIndex stays at 0 and the loops
            // below begin at the first item.
            int startIndex = 0;
            // Example: with the selected sheet at index 3, items 0 to 2 keep their numbers, and
            // those numbers are put into the duplicate list below.
            if (SetRenumberingFromSelectedSheet && CurrentSelectedSheet != null)
                startIndex = Math.Max(0, CurrentSelectedGroup.SubItems.IndexOf(CurrentSelectedSheet));

            // Every preview starts from the original numbers, so running it again never stacks
            // changes, and CanApplyRenumbering stays false if no mode is active.
            RestoreTemporaryNumbers(CurrentSelectedGroup);
            CanApplyRenumbering = false;

            if (!UseSimpleRenumbering && !UseAdvancedRenumbering && !UseExistsNumberChanging)
                return;

            // проверяемый лист может принимать значение номера листа из группы, в которой он размещен
            var numbersOfOtherSheets = GetNumbersOfOtherSheets();

            // Numbers already assigned within this group, in order, so a number repeated inside
            // the group is flagged just like one in another group.
            var numbers = new List<string>();
            bool wrongNumbers = false;

            if (startIndex > 0)
            {
                for (int i = 0; i < startIndex; i++)
                {
                    if (!(CurrentSelectedGroup.SubItems[i] is BrowserSheet sheet))
                        continue;
                    numbers.Add(sheet.SheetNumber);
                }
            }

            if (UseAdvancedRenumbering)
            {
                // A part counting down from 0 starts at its DecrementTopLimit instead; with limit
                // 5 it yields 5, 4, 3, 2, 1, 5, and so on.
                int numberPartOne = SheetNumberPartOne.Number;
                if (numberPartOne == 0 && SheetNumberPartOne.DecrementNumber)
                    numberPartOne = SheetNumberPartOne.DecrementTopLimit;

                int numberPartTwo = SheetNumberPartTwo.Number;
                if (numberPartTwo == 0 && SheetNumberPartTwo.DecrementNumber)
                    numberPartTwo = SheetNumberPartTwo.DecrementTopLimit;

                int numberPartThree = SheetNumberPartThree.Number;
                if (numberPartThree == 0 && SheetNumberPartThree.DecrementNumber)
                    numberPartThree = SheetNumberPartThree.DecrementTopLimit;

                int numberPartPrefix = NumberInSheetNamePrefix.Number;
                if (numberPartPrefix == 0 && NumberInSheetNamePrefix.DecrementNumber)
                    numberPartPrefix = NumberInSheetNamePrefix.DecrementTopLimit;

                int numberPartSuffix = NumberInSheetNameSuffix.Number;
                if (numberPartSuffix == 0 && NumberInSheetNameSuffix.DecrementNumber)
                    numberPartSuffix = NumberInSheetNameSuffix.DecrementTopLimit;

                for (int i = startIndex; i < CurrentSelectedGroup.SubItems.Count; i++)
                {
                    if (!(CurrentSelectedGroup.SubItems[i] is BrowserSheet sheetFromAdvancedRenumbering))
                        continue;

                    // Each part is its prefix plus the zero-padded number plus its suffix; prefix
                    // "A", number 3, length 2 and empty suffix give "A03".
                    var sheetNumberPartForSheet1 = SheetNumberPartOne.Prefix + GetFormattedSheetNumber(numberPartOne, SheetNumberPartOne.NumberLength) + SheetNumberPartOne.Suffix;
                    var sheetNumberPartForSheet2 = SheetNumberPartTwo.Prefix + GetFormattedSheetNumber(numberPartTwo, SheetNumberPartTwo.NumberLength) + SheetNumberPartTwo.Suffix;
                    var sheetNumberPartForSheet3 = SheetNumberPartThree.Prefix + GetFormattedSheetNumber(numberPartThree, SheetNumberPartThree.NumberLength) + SheetNumberPartThree.Suffix;

                    // Used parts are joined in order. Parts "A03", "1", "2" with FirstSplitter "_"
                    // and SecondSplitter "." give "A03_1.2".
                    var wholeSheetNumber = string.Empty;
                    if (SheetNumberPartOne.Used && !string.IsNullOrEmpty(sheetNumberPartForSheet1))
                        wholeSheetNumber += sheetNumberPartForSheet1;
                    if (SheetNumberPartTwo.Used && !string.IsNullOrEmpty(sheetNumberPartForSheet2))
                    {
                        if (IsEnableFirstSplitter)
                            wholeSheetNumber += FirstSplitter + sheetNumberPartForSheet2;
                        else
                            wholeSheetNumber += sheetNumberPartForSheet2;
                    }

                    if (SheetNumberPartThree.Used && !string.IsNullOrEmpty(sheetNumberPartForSheet3))
                    {
                        if (IsEnableSecondSplitter)
                            wholeSheetNumber += SecondSplitter + sheetNumberPartForSheet3;
                        else
                            wholeSheetNumber += sheetNumberPartForSheet3;
                    }

                    // The parameter value is taken before the parameter prefix and suffix are
                    // added, so it holds only the chosen part of the number.
                    switch (SelectedPartToParameterVariant)
                    {
                        case PartToParameterVariant.WholeSheetNumber:
                            sheetFromAdvancedRenumbering.SetParameterValue = wholeSheetNumber;
                            break;
                        case PartToParameterVariant.FirstPart:
                            sheetFromAdvancedRenumbering.SetParameterValue = sheetNumberPartForSheet1;
                            break;
                        case PartToParameterVariant.FirstPartNumber:
                            sheetFromAdvancedRenumbering.SetParameterValue =
                                GetFormattedSheetNumber(numberPartOne, SheetNumberPartOne.NumberLength);
                            break;
                        case PartToParameterVariant.SecondPart:
                            sheetFromAdvancedRenumbering.SetParameterValue = sheetNumberPartForSheet2;
                            break;
                        case PartToParameterVariant.SecondPartNumber:
                            sheetFromAdvancedRenumbering.SetParameterValue =
                                GetFormattedSheetNumber(numberPartTwo, SheetNumberPartTwo.NumberLength);
                            break;
                        case PartToParameterVariant.ThirdPart:
                            sheetFromAdvancedRenumbering.SetParameterValue = sheetNumberPartForSheet3;
                            break;
                        case PartToParameterVariant.ThirdPartNumber:
                            sheetFromAdvancedRenumbering.SetParameterValue =
                                GetFormattedSheetNumber(numberPartThree, SheetNumberPartThree.NumberLength);
                            break;
                    }

                    string additionalPrefix = string.Empty;
                    string additionalSuffix = string.Empty;

                    // Reads the prefix parameter on the sheet itself: AsString for text, otherwise
                    // AsValueString as formatted. If the sheet has no such parameter, no prefix is
                    // added.
                    if (AddParameterAsPrefix)
                    {
                        Parameter prefixParameter = _uiApplication.ActiveUIDocument.Document
                            .GetElement(sheetFromAdvancedRenumbering.Id)
                            .LookupParameter(PrefixParameterName);
                        if (prefixParameter != null)
                            additionalPrefix = AddSpaceAfterPrefixParameter
                                ? (prefixParameter.AsString() ?? prefixParameter.AsValueString()) + " "
                                : prefixParameter.AsString() ?? prefixParameter.AsValueString();
                    }

                    if (AddParameterAsSuffix)
                    {
                        Parameter suffixParameter = _uiApplication.ActiveUIDocument.Document
                            .GetElement(sheetFromAdvancedRenumbering.Id)
                            .LookupParameter(SuffixParameterName);
                        if (suffixParameter != null)
                            additionalSuffix = AddSpaceBeforeSuffixParameter
                                ? " " + (suffixParameter.AsString() ?? suffixParameter.AsValueString())
                                : suffixParameter.AsString() ?? suffixParameter.AsValueString();
                    }

                    // The complete previewed number is parameter prefix + built number + parameter
                    // suffix.
                    wholeSheetNumber = additionalPrefix + wholeSheetNumber + additionalSuffix;
                    sheetFromAdvancedRenumbering.SheetNumber = wholeSheetNumber;

                    // A clash with other groups' numbers or an earlier number in this group marks
                    // the sheet and blocks applying; the loop continues so every clash is marked.
                    if (numbersOfOtherSheets.Contains(wholeSheetNumber) || numbers.Contains(wholeSheetNumber))
                    {
                        sheetFromAdvancedRenumbering.IsVisibleWrongNumberMessage = true;
                        wrongNumbers = true;
                    }
                    numbers.Add(wholeSheetNumber);

                    // Counters step after each sheet. A decrementing part wraps from 0 back to its
                    // DecrementTopLimit, e.g. 1 becomes 0 and then the limit.
                    if (SheetNumberPartOne.IncrementNumber)
                        numberPartOne += 1;
                    if (SheetNumberPartOne.DecrementNumber)
                    {
                        numberPartOne -= 1;
                        if (numberPartOne == 0)
                            numberPartOne = SheetNumberPartOne.DecrementTopLimit;
                    }

                    if (SheetNumberPartTwo.IncrementNumber)
                        numberPartTwo += 1;
                    if (SheetNumberPartTwo.DecrementNumber)
                    {
                        numberPartTwo -= 1;
                        if (numberPartTwo == 0)
                            numberPartTwo = SheetNumberPartTwo.DecrementTopLimit;
                    }

                    if (SheetNumberPartThree.IncrementNumber)
                        numberPartThree += 1;
                    if (SheetNumberPartThree.DecrementNumber)
                    {
                        numberPartThree -= 1;
                        if (numberPartThree == 0)
                            numberPartThree = SheetNumberPartThree.DecrementTopLimit;
                    }

                    // Each sheet carries the target parameter names so ApplyRenumbering knows
                    // where to write.
                    sheetFromAdvancedRenumbering.SetParameterName = SetParameterName;
                    sheetFromAdvancedRenumbering.SetSheetsCountParameterName = SetGroupSheetsCountParameterName;

                    // The name prefix and suffix counters step on their own and are independent of
                    // the three number parts.
                    var sheetNameAdditionalPrefix = string.Empty;
                    var sheetNameAdditionalSuffix = string.Empty;

                    if (NumberInSheetNamePrefix.Used)
                    {
                        sheetNameAdditionalPrefix = NumberInSheetNamePrefix.Prefix +
                            GetFormattedSheetNumber(numberPartPrefix, NumberInSheetNamePrefix.NumberLength) +
                            NumberInSheetNamePrefix.Suffix;
                    }
                    if (NumberInSheetNameSuffix.Used)
                    {
                        sheetNameAdditionalSuffix = NumberInSheetNameSuffix.Prefix +
                            GetFormattedSheetNumber(numberPartSuffix, NumberInSheetNameSuffix.NumberLength) +
                            NumberInSheetNameSuffix.Suffix;
                    }

                    // Names are rebuilt from InitSheetName each time, so repeated previews never
                    // add the prefix twice.
                    sheetFromAdvancedRenumbering.SheetName =
                        sheetNameAdditionalPrefix + sheetFromAdvancedRenumbering.InitSheetName +
                        sheetNameAdditionalSuffix;
                    if (NumberInSheetNamePrefix.IncrementNumber)
                        numberPartPrefix += 1;
                    if (NumberInSheetNamePrefix.DecrementNumber)
                    {
                        numberPartPrefix -= 1;
                        if (numberPartPrefix == 0)
                            numberPartPrefix = NumberInSheetNamePrefix.DecrementTopLimit;
                    }
                    if (NumberInSheetNameSuffix.IncrementNumber)
                        numberPartSuffix += 1;
                    if (NumberInSheetNameSuffix.DecrementNumber)
                    {
                        numberPartSuffix -= 1;
                        if (numberPartSuffix == 0)
                            numberPartSuffix = NumberInSheetNameSuffix.DecrementTopLimit;
                    }
                }
            }
            else if (UseExistsNumberChanging)
            {
                // Only the first run of digits in the original number is changed, because Replace
                // is limited to one match.
                Regex regex = new Regex(@"\d+");

                for (int i = startIndex; i < CurrentSelectedGroup.SubItems.Count; i++)
                {
                    if (!(CurrentSelectedGroup.SubItems[i] is BrowserSheet sheet))
                        continue;
                    // Example: "A-09.3" increased by 2 gives "A-11.3". The "D" format keeps at
                    // least the original digit count, so "A-05" plus 1 gives "A-06"; decreasing
                    // "A-01" by 2 gives "A--01".
                    sheet.SheetNumber = regex.Replace(
                        sheet.InitSheetNumber,
                        match =>
                        {
                            // A digit run too long for int fails TryParse and is kept as it is.
                            if (int.TryParse(match.Value, out var value))
                            {
                                return ExistsNumberDecreaseOrIncrease == DecreaseOrIncrease.Increase
                                    ? (value + ExistsNumberChangingValue).ToString(string.Format("D{0}", match.Length))
                                    : (value - ExistsNumberChangingValue).ToString(string.Format("D{0}", match.Length));
                            }

                            return match.Value;
                        },
                        1);
                    if (numbersOfOtherSheets.Contains(sheet.SheetNumber) || numbers.Contains(sheet.SheetNumber))
                    {
                        sheet.IsVisibleWrongNumberMessage = true;
                        wrongNumbers = true;
                    }
                    numbers.Add(sheet.SheetNumber);
                }
            }
            else if (UseSimpleRenumbering)
            {
                // Not changing the number and having no prefix or suffix would leave every number
                // unchanged, so that case is treated as wrong and nothing is previewed.
                int numberSimple = StartNumberValue;
                if (!ChangeNumberInSimpleNumeration && string.IsNullOrEmpty(Prefix) && string.IsNullOrEmpty(Suffix))
                {
                    wrongNumbers = true;
                }
                else
                {
                    for (int i = startIndex; i < CurrentSelectedGroup.SubItems.Count; i++)
                    {
                        if (!(CurrentSelectedGroup.SubItems[i] is BrowserSheet sheetFromSimpleRenumbering))
                            continue;
                        // Changing the number uses the counter and then increments it: start 1,
                        // length 2, prefix "K-" gives "K-01", "K-02". Otherwise the restored
                        // original number is wrapped in Prefix and Suffix.
                        sheetFromSimpleRenumbering.SheetNumber = ChangeNumberInSimpleNumeration
                            ? Prefix + GetFormattedSheetNumber(numberSimple++, SheetNumberLength) + Suffix
                            : Prefix + sheetFromSimpleRenumbering.SheetNumber + Suffix;
                        if (numbersOfOtherSheets.Contains(sheetFromSimpleRenumbering.SheetNumber) ||
                            numbers.Contains(sheetFromSimpleRenumbering.SheetNumber))
                        {
                            sheetFromSimpleRenumbering.IsVisibleWrongNumberMessage = true;
                            wrongNumbers = true;
                        }
                        numbers.Add(sheetFromSimpleRenumbering.SheetNumber);
                    }
                }
            }

            // Applying is allowed only when no sheet number clashed.
            CanApplyRenumbering = !wrongNumbers;
        }

        /// <summary>
        /// Recursively puts every sheet back to InitSheetNumber and hides its clash marker.
        /// </summary>
        private static void RestoreTemporaryNumbers(BrowserSheetGroup browserSheetGroup)
        {
            foreach (var browserItem in browserSheetGroup.SubItems)
            {
                if (browserItem is BrowserSheetGroup browserGroup)
                    RestoreTemporaryNumbers(browserGroup);
                if (browserItem is BrowserSheet browserSheet)
                {
                    browserSheet.SheetNumber = browserSheet.InitSheetNumber;
                    browserSheet.IsVisibleWrongNumberMessage = false;
                }
            }
        }

        /// <summary>
        /// Numbers from other top-level groups that share the selected group's top sheet collection
        /// and assembly. Groups in a different collection or assembly are skipped, since their
        /// numbers do not clash with this group's.
        /// </summary>
        private List<string> GetNumbersOfOtherSheets()
        {
            var list = new List<string>();
            foreach (var group in SheetGroups)
            {
                if (group == CurrentSelectedGroup)
                    continue;

                if (CurrentSelectedGroup.GetTopSheetCollectionId() != group.SheetCollectionId)
                {
                    continue;
                }

                if (CurrentSelectedGroup.AssemblyId != group.AssemblyId)
                {
                    continue;
                }

                list.AddRange(GetSheetNumbersFromGroup(group));
            }

            return list;
        }

        /// <summary>
        /// Walks a group's subtree lazily and skips the selected group wherever it is nested, so
        /// its own preview numbers are not compared against themselves.
        /// </summary>
        private IEnumerable<string> GetSheetNumbersFromGroup(BrowserSheetGroup browserSheetGroup)
        {
            foreach (var item in browserSheetGroup.SubItems)
            {
                if (item is BrowserSheetGroup group && group != CurrentSelectedGroup)
                {
                    foreach (var s in GetSheetNumbersFromGroup(group))
                        yield return s;
                }

                if (item is BrowserSheet sheet)
                    yield return sheet.SheetNumber;
            }
        }

        /// <summary>
        /// Pads with zeros to at least numberLength digits: (7, 3) gives "007", (123, 2) gives
        /// "123", and a negative number keeps its minus sign, as in "-007".
        /// </summary>
        private static string GetFormattedSheetNumber(int number, int numberLength)
        {
            return number.ToString(string.Format("D{0}", numberLength));
        }

        /// <summary>
        /// Only when the last document closes is the state cleared; closing one of several
        /// documents keeps the current tree.
        /// </summary>
        private void ApplicationOnDocumentClosed(object sender, DocumentClosedEventArgs e)
        {
            if (_uiApplication.Application.Documents.IsEmpty)
            {
                ParametersForRead.Clear();
                OnPropertyChanged(nameof(ParametersForRead));
                AllowableStringParameters.Clear();
                OnPropertyChanged(nameof(AllowableStringParameters));
                AllowableIntegerParameters.Clear();
                OnPropertyChanged(nameof(AllowableIntegerParameters));
                SheetGroups.Clear();
                CanApplyRenumbering = false;
                CurrentSelectedGroup = null;
                CurrentSelectedSheet = null;
            }
        }

        /// <summary>
        /// A view switch inside the same document is ignored; a switch to another document reloads
        /// the parameter lists, clears the selection and rebuilds the tree.
        /// </summary>
        private void UiApplicationOnViewActivated(object sender, ViewActivatedEventArgs e)
        {
            var docHash = e.Document.GetHashCode();
            if (docHash == _currentDocHash)
                return;
            _currentDocHash = docHash;
            LoadParametersForRead();
            LoadAllowableSheetParameters();
            SheetGroups.Clear();
            CanApplyRenumbering = false;
            CurrentSelectedGroup = null;
            CurrentSelectedSheet = null;
            // If the newly active view is a sheet, it is selected after the reload; otherwise
            // nothing is preselected.
            if (new UIDocument(e.Document).ActiveGraphicalView is ViewSheet activeSheet)
                _selectedSheetId = activeSheet.Id;
            else
                _selectedSheetId = ElementId.InvalidElementId;
            ReloadSheets();
        }
    }
}
