/*
 * View model for the dockable commands panel. The constructor reads user settings to decide which
 * message banners and which of three zones are shown: all commands, recent and favorites. It then
 * builds a filtered, weight-sorted view over a copy of the ribbon commands. The view fills only
 * through SearchString, and each zone toggle is saved at once and keeps at least one zone on. A
 * one-minute timer and the first view activation check registration on the Revit window
 * dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Windows;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using mprCommands.Models;
using Timer = System.Timers.Timer;

namespace mprCommands.Contexts;

public class PanelModeContext : BaseContext
{
    /// <summary>
    /// This setting is stored inverted: true means the all-commands zone is hidden.
    /// </summary>
    private const string HideCommandsSettingName = "HideCommands";
    private const string RestrictMessageReadSettingName = "RestrictMessageRead";
    private const string ShortcutsMessageReadSettingName = "ShortcutsMessageRead";

    private readonly UserSettingsService _userSettingsService;
    private readonly Timer _registrationCheckTimer;
    private readonly Dispatcher _dispatcher;
    private readonly DockablePaneId _dockablePaneId = new(PanelRegistration.PanelGuid);

    private string _searchString;
    private string _searchBoxText;
    private bool _isVisibleRestrictMessage;
    private bool _isVisibleShortcutsMessage;
    private bool _showCommands;
    private bool _showRecentCommands;
    private bool _showFavoriteCommands;

    public PanelModeContext()
    {
        _userSettingsService = new UserSettingsService(ModPlusConnector.Instance.Name);
        // Each banner stays visible until its read flag is saved as true. The shortcuts banner is
        // also suppressed when the ribbon already has shortcuts.
        _isVisibleRestrictMessage = !_userSettingsService.Get<bool>(RestrictMessageReadSettingName);
        _isVisibleShortcutsMessage = !_userSettingsService.Get<bool>(ShortcutsMessageReadSettingName) && !App.RibbonManager.HasShortcuts;
        _showCommands = !_userSettingsService.Get<bool>(HideCommandsSettingName);
        _showRecentCommands = _userSettingsService.Get<bool>("ShowRecentCommands");
        _showFavoriteCommands = _userSettingsService.Get<bool>("ShowFavoriteCommands");

        // всегда должна быть отображена хотя бы одна зона, если выключены все зоны - включаем зону с общими командами
        if (!_showCommands && !_showRecentCommands && !_showFavoriteCommands)
        {
            _showCommands = true;
            // Writes false under HideCommands, matching the inverted meaning of that setting.
            _userSettingsService.Set(false, HideCommandsSettingName);
        }

        // Prefers the dispatcher of the Revit main window, so work started on the timer thread can
        // reach the UI. Otherwise it falls back to the constructing thread's dispatcher.
        _dispatcher =
            (HwndSource.FromHwnd(ComponentManager.ApplicationWindow) as DispatcherObject)
            ?.Dispatcher ?? Dispatcher.FromThread(Thread.CurrentThread);

        // ToList copies the command list, so commands added to the ribbon manager later do not
        // appear in this view.
        CommandsView = new ListCollectionView(App.RibbonManager.AllCommands.ToList())
        {
            Filter = CommandFilter,
            CustomSort = new CommandWeightComparer()
        };

        StartCommandCommand = new RelayCommand<CommandInfo>(StartCommand);
        ChangeFavoriteStateCommand = new RelayCommand<CommandInfo>(ChangeFavoriteState);
        // Clearing is allowed only while the recent list has at least one entry.
        ClearRecentCommandsCommand = new RelayCommand(ClearRecentCommands, _ => RecentCommands.Count > 0);
        HideRestrictMessageCommand = new RelayCommand(HideRestrictMessage, _ => IsVisibleRestrictMessage);
        HideShortcutsMessageCommand = new RelayCommand(HideShortcutsMessage, _ => IsVisibleShortcutsMessage);
        OpenKeyboardShortcutsCommand = new RelayCommand(OpenKeyboardShortcuts);

        // Sets the first brush here, because the base constructor only subscribes to later theme
        // changes.
        ChangeIconsBackground();

        RegistrationContext = new RegistrationContext();

        // Fires every 60000 ms, again and again, on a thread-pool thread. This is why
        // CheckIsFullVersion goes through _dispatcher.
        _registrationCheckTimer = new Timer
        {
            AutoReset = true,
            Interval = 60000
        };
        _registrationCheckTimer.Elapsed += RegistrationCheckTimerOnElapsed;
        _registrationCheckTimer.Start();
        // One-shot subscription: the handler removes itself after its first check.
        ModPlus.UiApplication.ViewActivated += UiApplicationOnViewActivated;
        App.RibbonManager.ShortcutsChanged += OnShortcutsChanged;
    }
    
    public RegistrationContext RegistrationContext { get; }

    #region Commands list of all commands

    public ICollectionView CommandsView { get; }

    /// <summary>
    /// Holds the search box text without touching the filter; only SearchString refreshes the view.
    /// </summary>
    public string SearchBoxText
    {
        get => _searchBoxText;
        set
        {
            if (_searchBoxText == value) return;
            _searchBoxText = value;
            OnPropertyChanged();
        }
    }

    public string SearchString
    {
        get => _searchString;
        set
        {
            if (_searchString == value) return;
            _searchString = value;
            OnPropertyChanged();
            // Refreshes after the field is set, so the filter reads the new value.
            RefreshView();
        }
    }
    #endregion

    public bool IsVisibleRestrictMessage
    {
        get => _isVisibleRestrictMessage;
        private set
        {
            if (_isVisibleRestrictMessage == value) return;
            _isVisibleRestrictMessage = value;
            OnPropertyChanged("IsVisibleRestrictMessage");
        }
    }

    public bool IsVisibleShortcutsMessage
    {
        get => _isVisibleShortcutsMessage;
        private set
        {
            if (_isVisibleShortcutsMessage == value) return;
            _isVisibleShortcutsMessage = value;
            OnPropertyChanged();
        }
    }

    #region Panel zones

    public bool ShowCommands
    {
        get => _showCommands;
        set
        {
            if (_showCommands == value) return;
            _showCommands = value;
            // Saved inverted: turning the zone on stores false under HideCommands.
            _userSettingsService.Set(!value, HideCommandsSettingName);
            OnPropertyChanged();
            OnZonesAvailabilityChanged();
        }
    }

    /// <summary>Доступность включения/отключения зоны общих команд</summary>
    /// <remarks>
    /// Выключить можно, только если останется включённой хотя бы одна зона<br />
    /// Включить можно всегда
    /// </remarks>
    public bool CanChangeShowCommands =>
        !_showCommands || GetEnabledZonesCount() != 1;

    public bool ShowRecentCommands
    {
        get => _showRecentCommands;
        set
        {
            if (_showRecentCommands == value) return;
            _showRecentCommands = value;
            _userSettingsService.Set(value, "ShowRecentCommands");
            OnPropertyChanged();
            OnZonesAvailabilityChanged();
        }
    }
    /// <summary>
    /// Example: with only recent on, the count is 1, so this is false. With recent and favorites
    /// both on, the count is 2 and the zone may be turned off.
    /// </summary>
    public bool CanChangeShowRecentCommands =>
        !_showRecentCommands || GetEnabledZonesCount() != 1;

    public bool ShowFavoriteCommands
    {
        get => _showFavoriteCommands;
        set
        {
            if (_showFavoriteCommands == value) return;
            _showFavoriteCommands = value;
            _userSettingsService.Set(value, "ShowFavoriteCommands");
            OnPropertyChanged();
            OnZonesAvailabilityChanged();
        }
    }

    public bool CanChangeShowFavoriteCommands =>
        !_showFavoriteCommands || GetEnabledZonesCount() != 1;

    #endregion

    /// <summary>
    /// Both lists are the shared cache collections, so editing them here changes what the cache
    /// saves.
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<CommandInfo> RecentCommands => App.CommandsCache.RecentCommands;

    public System.Collections.ObjectModel.ObservableCollection<CommandInfo> FavoriteCommands => App.CommandsCache.FavoriteCommands;

    public ICommand StartCommandCommand { get; }

    public ICommand ClearRecentCommandsCommand { get; }

    public ICommand ChangeFavoriteStateCommand { get; }

    public ICommand HideRestrictMessageCommand { get; }

    public ICommand HideShortcutsMessageCommand { get; }

    public ICommand OpenKeyboardShortcutsCommand { get; }

    /// <summary>Количество доступных зон панели для отображения</summary>
    private int GetEnabledZonesCount() =>
        (_showCommands ? 1 : 0)
        + (_showRecentCommands ? 1 : 0)
        + (_showFavoriteCommands ? 1 : 0);

    /// <summary>Вызывается при изменении набора отображаемых зон панели<br />Нужно для обновления доступности включения/отключения зоны</summary>
    private void OnZonesAvailabilityChanged()
    {
        // All three are raised because any toggle changes the count each one depends on.
        OnPropertyChanged(nameof(CanChangeShowCommands));
        OnPropertyChanged(nameof(CanChangeShowRecentCommands));
        OnPropertyChanged(nameof(CanChangeShowFavoriteCommands));
    }

    #region CommandView filter

    private bool CommandFilter(object o)
    {
        // A null or empty search hides every command, so the list stays blank until SearchString
        // has text.
        if (string.IsNullOrEmpty(SearchString)) return false;
        if (o is not CommandInfo commandInfo) return false;
        return commandInfo.CanShow(SearchString);
    }

    private void RefreshView()
    {
        CommandsView.Refresh();

        // Availability is updated only for commands that passed the filter.
        foreach (var commandInfo in CommandsView.OfType<CommandInfo>())
        {
            commandInfo.UpdateAvailability();
        }
    }

    #endregion

    #region Commands

    /// <summary>
    /// Static, so it uses only application-level state. A null command, or one not available in the
    /// active document, is dropped before anything is recorded.
    /// </summary>
    internal static void StartCommand(CommandInfo command) => SafeExecute.Execute(() =>
    {
        // При запуске команды проверяем её доступность на текущем активном документе
        if (command == null || !command.UpdateAvailability()) return;

        // Обработка нажатия
        App.CommandsCache.RegisterCommandRun(command);
        // The run is recorded and saved before Run, so the recent list is kept even if running the
        // command throws.
        App.CommandsCache.Save();

        command.Run(true);
    });

    /// <summary>Изменить <see cref="CommandInfo.Favorite"/><br />Обрабатывает <see cref="FavoriteCommands"/></summary>
    /// <param name="command">Команда</param>
    private void ChangeFavoriteState(CommandInfo command) => SafeExecute.Execute(() =>
    {
        // The flag and the favorites list membership are toggled together, so they stay in step.
        if (command.Favorite)
        {
            command.Favorite = false;
            FavoriteCommands.Remove(command);
        }
        else
        {
            command.Favorite = true;
            FavoriteCommands.Add(command);
        }
        // Saved after every toggle, not in a batch.
        App.CommandsCache.Save();
    });

    /// <summary>Скрыть сообщение об ограничениях</summary>
    private void HideRestrictMessage() => SafeExecute.Execute(() =>
    {
        // Hides the banner for this session; the saved flag keeps it hidden the next time the
        // panel is built.
        IsVisibleRestrictMessage = false;
        _userSettingsService.Set(true, RestrictMessageReadSettingName);
    });

    /// <summary>Скрыть сообщение о том, что не установлены комбинации для команд</summary>
    private void HideShortcutsMessage() => SafeExecute.Execute(() =>
    {
        IsVisibleShortcutsMessage = false;
        _userSettingsService.Set(true, ShortcutsMessageReadSettingName);
    });

    private void OpenKeyboardShortcuts() => SafeExecute.Execute(() =>
    {
        // Resolves the postable command id for Revit's keyboard shortcuts dialog. The post itself
        // is handed to RenbeRiaEvent.Run.
        var commandId = RevitCommandId.LookupPostableCommandId(PostableCommand.KeyboardShortcuts);
        RenbeRiaEvent.Run(() => ModPlus.UiApplication.PostCommand(commandId));
    });

    private void OnShortcutsChanged(object sender, EventArgs e) => SafeExecute.Execute(() =>
    {
        // Only hides the banner. Losing shortcuts later does not show it again, and no read flag
        // is saved.
        if (App.RibbonManager.HasShortcuts) IsVisibleShortcutsMessage = false;
    });

    private void ClearRecentCommands() => SafeExecute.Execute(() =>
    {
        // Clears the shared cache list in place, which makes the can-execute check of
        // ClearRecentCommandsCommand false.
        RecentCommands.Clear();
        App.CommandsCache.Save();
    });

    #endregion

    #region Registration check
    private void RegistrationCheckTimerOnElapsed(object sender, ElapsedEventArgs e)
    {
        // Runs on a thread-pool thread every minute while the timer is running.
        CheckIsFullVersion();
    }

    /// <summary>Событие обновления активного вида</summary>
    /// <remarks>Из этого события вызывается проверка регистрации плагина после запуска</remarks>
    /// <param name="sender">The event sender.</param>
    /// <param name="e">Event arguments that contains the event data.</param>
    private void UiApplicationOnViewActivated(object sender, ViewActivatedEventArgs e)
    {
        CheckIsFullVersion();
        // Unsubscribing here limits the startup check to the first view activation.
        ModPlus.UiApplication.ViewActivated -= UiApplicationOnViewActivated;
    }

    private void CheckIsFullVersion()
    {
        // Any exception from the check, including from the dispatcher call, is caught and dropped,
        // and the banners keep their last state.
        try
        {
            // At least one zone is always on, so this returns only when the all-commands zone is
            // the only one shown.
            if (!ShowRecentCommands && !ShowFavoriteCommands)
                return;
            // Invoke blocks the timer thread until the pane lookup and the check finish on the
            // dispatcher thread.
            _dispatcher.Invoke(() =>
            {
                var pane = ModPlus.UiApplication.GetDockablePane(_dockablePaneId);
                if (pane != null && pane.IsShown())
                    RegistrationContext.CheckRegistration();
            });
        }
        catch (Exception)
        {
            // ignore
        }
    }
    #endregion
}
