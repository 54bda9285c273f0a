/*
 * Wraps one ribbon button and its Revit command ID as a bindable item that can be filtered by
 * name, checked for availability and posted to Revit. Favorite, Weight and IsAvailable raise
 * change notifications only when their values actually change. Availability follows the ribbon:
 * first the item's own enabled state, then its own command handler or the global one. Running the
 * Properties command can first start a point pick, which a shared 50 ms timer cancels by posting
 * Escape to the Revit main window. PostCommand itself is handed to RenbeRiaEvent.Run. Equality and
 * hashing use only the numeric command ID.
 */
namespace mprCommands.Models
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Input;
    using Autodesk.Revit.UI;
    using RenbeRia;
    using ModPlusAPI.Mvvm;

    public class CommandInfo : ObservableObject, IEquatable<CommandInfo>
    {
        /// <summary>
        /// Shared by every instance. While it runs, it fires every 50 ms on a pool thread, so
        /// Escape keeps being posted until Run stops it.
        /// </summary>
        private static readonly System.Timers.Timer Timer;
        /// <summary>
        /// Built on the first IsPostable call for a non-external command, from every
        /// PostableCommand value that Revit can resolve.
        /// </summary>
        private static readonly Lazy<HashSet<long>> PostableCommandIds;

        private bool _favorite;
        private int _weight;
        /// <summary>
        /// Cached reflection handle for ComponentManager.CommandHandler. If the property is not
        /// found, it stays null and the lookup is repeated on each call.
        /// </summary>
        private static PropertyInfo _globalCommandHandlerProperty;
        private const int VK_ESCAPE = 0x1B;
        private const uint WM_KEYDOWN = 0x0100;
        [DllImport("user32.dll")]
        public static extern IntPtr PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        static CommandInfo()
        {
            PostableCommandIds = new Lazy<HashSet<long>>(BuildPostableCommandIds);
            Timer = new System.Timers.Timer(50);
            Timer.Elapsed += TimerOnElapsed;
        }

        private bool _isAvailable = true;

        public CommandInfo(RibbonButtonInfo btn, RevitCommandId commandId)
        {
            Button = btn;
            CommandId = commandId;
        }

        public RibbonButtonInfo Button { get; }

        public RevitCommandId CommandId { get; }

        public bool Favorite
        {
            get => _favorite;
            set
            {
                if (_favorite == value)
                    return;
                _favorite = value;
                OnPropertyChanged(nameof(Favorite));
            }
        }

        public int Weight
        {
            get => _weight;
            set
            {
                if (_weight == value)
                    return;
                _weight = value;
                OnPropertyChanged(nameof(Weight));
            }
        }

        /// <summary>
        /// True when the command name is a plain integer, such as "12345". Such commands count as
        /// postable without the PostableCommand lookup.
        /// </summary>
        public bool IsExternalCommand => int.TryParse(CommandId.Name, out _);

        public bool IsPostable => IsExternalCommand || PostableCommandIds.Value.Contains(CommandId.Id);

        public bool CanBePosted => ModPlus.UiApplication.CanPostCommand(CommandId);

        /// <summary>
        /// Доступность команды относительно текущего состояния документа
        /// (например, команда недоступна для групп в режиме редактирования группы)
        /// </summary>
        public bool IsAvailable
        {
            get => _isAvailable;
            private set
            {
                if (_isAvailable == value)
                    return;

                _isAvailable = value;
                OnPropertyChanged(nameof(IsAvailable));
            }
        }

        /// <summary>
        /// Пересчитывает доступность команды. Возвращает текущую доступность
        /// </summary>
        public bool UpdateAvailability()
        {
            // The setter raises the IsAvailable change only if the freshly computed value differs
            // from the stored one.
            IsAvailable = GetAvailability();
            return _isAvailable;
        }

        public bool CanShow(string filter)
        {
            // A null or empty filter shows every command that Revit can post right now.
            if (string.IsNullOrEmpty(filter))
                return CanBePosted;

            // Case-insensitive substring match: the filter "all" matches "Wall".
            return Button.Name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) > -1 && CanBePosted;
        }

        public bool CanComplete(string typedText)
        {
            if (string.IsNullOrEmpty(typedText))
                return false;

            var btnName = Button.Name;
            // Only a longer name is proposed. Typing "Wa" completes to "Wall", while typing "Wall"
            // returns false because the lengths are equal.
            return !string.IsNullOrEmpty(btnName)
                   && btnName.Length > typedText.Length
                   && btnName.StartsWith(typedText, StringComparison.OrdinalIgnoreCase)
                   && CanBePosted;
        }

        public void Run(bool simulateViewClick)
        {
            // Commands that are neither external nor in the PostableCommand set are ignored
            // without any message.
            if (!IsPostable)
                return;

            try
            {
                ModPlusAPI.Statistic.SendCommandStarting(ModPlusConnector.Instance);
                // Only the Properties command gets the simulated view click, and only when the
                // caller asks for it.
                if (simulateViewClick && NeedViewClickSimulation())
                {
                    // Имитация щелчка по виду: запускается выбор точки,
                    // который отменяется нажатием Esc по таймеру
                    Timer.Start();
                    try
                    {
                        // Blocks until the Escape posted by the timer ends the pick. Any exception
                        // from the cancelled pick is swallowed, so posting still happens
                        // afterwards.
                        ModPlus.UiApplication.ActiveUIDocument.Selection.PickPoint(Autodesk.Revit.UI.Selection.ObjectSnapTypes.None);
                    }
                    catch (Exception)
                    {
                        // ignore
                    }
                    finally
                    {
                        // Stopped in finally so that Escape is no longer posted once the pick has
                        // ended, whatever the outcome.
                        Timer.Stop();
                    }
                }

                RenbeRiaEvent.Run(
                    () =>
                    {
                        try
                        {
                            // An ArgumentException raised here is logged as a failed Run instead
                            // of propagating.
                            ModPlus.UiApplication.PostCommand(CommandId);
                        }
                        catch (Autodesk.Revit.Exceptions.ArgumentException exception)
                        {
                            App.Logger.Log(exception, ModPlusAPI.Enums.ResultItemType.Failed, nameof(Run));
                        }
                    });
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException)
            {
                // ignore
            }
        }

        public override string ToString()
        {
            return $"{CommandId.Id}: {Button.Id}";
        }

        public bool Equals(CommandInfo other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Two instances with the same numeric command ID are equal even if their buttons
            // differ, and GetHashCode agrees with this.
            return CommandId.Id == other.CommandId.Id;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Exact type check, so an instance of a subclass is never equal to an instance of the
            // base class.
            if (obj.GetType() != GetType())
                return false;

            return Equals((CommandInfo)obj);
        }

        public override int GetHashCode()
        {
            return CommandId.Id;
        }

        /// <summary>
        /// Определяет доступность так же, как это делает лента:
        /// активность элемента (в том числе наследуемую от родительских элементов)
        /// и состояние обработчика команды (для элементов без собственного обработчика
        /// через глобальный обработчик, если активен не документ семейства и кнопка есть на ленте)
        /// </summary>
        private bool GetAvailability()
        {
            var commandItem = Button.CommandItem;
            // Buttons with no ribbon command item are treated as available.
            if (commandItem == null)
                return true;

            try
            {
                if (!commandItem.IsEnabled)
                    return false;

                var handler = commandItem.CommandHandler;
                if (handler == null)
                {
                    // An item without its own handler counts as available in a family document, or
                    // when its button is not on the ribbon. Otherwise the global handler decides.
                    if (App.IsFamilyDocumentActive || !Button.IsShownOnRibbon)
                        return true;

                    handler = GetGlobalCommandHandler();
                }

                // True when no handler exists or when CanExecute returns true. Only an explicit
                // false makes the command unavailable.
                return handler?.CanExecute(commandItem) != false;
            }
            catch (Exception exception)
            {
                App.Logger.Log(exception, ModPlusAPI.Enums.ResultItemType.Failed, nameof(GetAvailability));
                // Any failure while probing the ribbon marks the command unavailable.
                return false;
            }
        }

        internal static ICommand GetGlobalCommandHandler()
        {
            try
            {
                // ComponentManager.CommandHandler — internal static member
                _globalCommandHandlerProperty ??= typeof(Autodesk.Windows.ComponentManager).GetProperty(
                    "CommandHandler",
                    BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                // Null when the property is missing or when its value is not an ICommand.
                return _globalCommandHandlerProperty?.GetValue(null) as ICommand;
            }
            catch (Exception exception)
            {
                App.Logger.Log(exception, ModPlusAPI.Enums.ResultItemType.Failed, nameof(GetGlobalCommandHandler));
                return null;
            }
        }

        private static HashSet<long> BuildPostableCommandIds()
        {
            var result = new HashSet<long>();
            foreach (var item in Enum.GetValues(typeof(PostableCommand)))
            {
                try
                {
                    // Values that fail to resolve or that throw are skipped, so the set holds only
                    // IDs that Revit actually returned.
                    var commandId = RevitCommandId.LookupPostableCommandId((PostableCommand)item);
                    if (commandId != null)
                        result.Add(commandId.Id);
                }
                catch (Exception)
                {
                    // ignore
                }
            }

            return result;
        }

        private static void TimerOnElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // Queues an Escape key-down to the Revit main window. Exceptions are ignored so
                // that the timer keeps firing.
                PostMessage(Autodesk.Windows.ComponentManager.ApplicationWindow, WM_KEYDOWN, (IntPtr)VK_ESCAPE, IntPtr.Zero);
            }
            catch (Exception)
            {
                // ignore
            }
        }

        private bool NeedViewClickSimulation()
        {
            // Compares against the ID that Revit resolves for PostableCommand.Properties, looked
            // up again on every call.
            return CommandId.Id == RevitCommandId.LookupPostableCommandId(PostableCommand.Properties).Id;
        }
    }
}
