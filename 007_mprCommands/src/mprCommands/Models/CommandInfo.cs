/*
 * Wraps one Revit ribbon button and its command id for a command list. It filters and completes by
 * button name, and tracks favorite state and usage weight with change notifications. It also
 * checks whether the ribbon would allow the command right now, and posts the command to Revit. Run
 * posts through RenbeRiaEvent; for Stretch it first opens a pick-point prompt and lets a shared
 * static timer send Escape to the Revit main window until the prompt ends. Equality and hashing
 * use only the numeric command id, and the set of postable ids is built once on first use and
 * shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Timers;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Windows;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Enums;
using ModPlusAPI.Mvvm;
using Statistic = ModPlusAPI.Statistic;

namespace mprCommands.Models
{
    public class CommandInfo : ObservableObject, IEquatable<CommandInfo>
    {
        [DllImport("user32.dll")]
        public static extern IntPtr PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// Shared by all instances. While running it fires every 50 ms on a thread-pool thread,
        /// because AutoReset defaults to true, so Escape keeps being posted until Run stops it.
        /// </summary>
        private static readonly Timer Timer;
        /// <summary>
        /// Lazy, so the scan over PostableCommand runs only when IsPostable is first read for a
        /// command that is not external.
        /// </summary>
        private static readonly Lazy<HashSet<long>> PostableCommandIds;
        private bool _isAvailable = true;
        private bool _favorite;
        private int _weight;
        /// <summary>
        /// Cached reflection result. If the property is not found it stays null, and every later
        /// call repeats the lookup.
        /// </summary>
        private static PropertyInfo _globalCommandHandlerProperty;
        private const int VK_ESCAPE = 27;
        private const uint WM_KEYDOWN = 0x0100;

        static CommandInfo()
        {
            PostableCommandIds = new Lazy<HashSet<long>>(BuildPostableCommandIds);
            Timer = new Timer(50);
            Timer.Elapsed += TimerOnElapsed;
        }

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
                OnPropertyChanged();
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
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True when the command name parses as a whole integer. Such commands count as postable
        /// without consulting the postable id set.
        /// </summary>
        public bool IsExternalCommand => int.TryParse(CommandId.Name, out int _);
        public bool IsPostable => IsExternalCommand || PostableCommandIds.Value.Contains(CommandId.Id);
        public bool CanBePosted => ModPlus.UiApplication.CanPostCommand(CommandId);

        public bool IsAvailable
        {
            get => _isAvailable;
            private set
            {
                if (_isAvailable == value) return;
                _isAvailable = value;
                OnPropertyChanged();
            }
        }

        public bool UpdateAvailability()
        {
            IsAvailable = GetAvailability();
            return IsAvailable;
        }

        /// <summary>
        /// A null or empty filter shows every command Revit can post now. Otherwise the button name
        /// must contain the filter, ignoring case, so "wal" matches "Wall".
        /// </summary>
        public bool CanShow(string filter)
        {
            if (string.IsNullOrEmpty(filter))
                return CanBePosted;

            return Button.Name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) > -1 && CanBePosted;
        }
        /// <summary>
        /// Completion needs a strict case-insensitive prefix: "Wa" completes "Wall", but "Wall"
        /// does not, because the name must be longer than the typed text.
        /// </summary>
        public bool CanComplete(string typedText)
        {
            if (string.IsNullOrEmpty(typedText))
                return false;

            string command = Button.Name;
            return !string.IsNullOrEmpty(command) &&
                   command.Length > typedText.Length &&
                   command.StartsWith(typedText, StringComparison.OrdinalIgnoreCase) &&
                   CanBePosted;
        }

        /// <summary>
        /// Запуск команды Revit
        /// </summary>
        /// <param name="simulateViewClick">Симулировать нажатие на область отображения модели (требуется для некоторых PostableCommand)</param>
        public void Run(bool simulateViewClick)
        {
            // Commands that are neither external nor in the postable set return here, before any
            // statistics are sent.
            if (!IsPostable)
                return;
            try
            {
                Statistic.SendCommandStarting(ModPlusConnector.Instance);

                // PickPoint blocks until cancelled. The timer started just before it posts Escape
                // within about 50 ms, the resulting exception is ignored, and finally stops the
                // timer even if the pick throws.
                if (simulateViewClick && NeedViewClickSimulation())
                {
                    Timer.Start();
                    try
                    {
                        try
                        {
                            // выполнить пик точки для управления выполнением растянутой команды
                            ModPlus.UiApplication.ActiveUIDocument.Selection.PickPoint(ObjectSnapTypes.None);
                        }
                        catch (Exception)
                        {
                            // ignore
                        }
                    }
                    finally
                    {
                        Timer.Stop();
                    }
                }

                // Запуск команды через внешнее событие
                RenbeRiaEvent.Run(() =>
                {
                    try
                    {
                        // Argument errors raised inside the delegate are logged here rather than
                        // left to the outer catch.
                        ModPlus.UiApplication.PostCommand(CommandId);
                    }
                    catch (Autodesk.Revit.Exceptions.ArgumentException exception)
                    {
                        App.Logger.Log(exception, ResultItemType.Error);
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
            // Identity is the numeric command id alone, so two wrappers with different buttons but
            // the same id are equal; CommandsCache relies on this in Contains and Union.
            return CommandId.Id == other.CommandId.Id;
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact runtime type, so a derived instance never equals a base instance
            // here.
            if (obj.GetType() != GetType()) return false;
            return Equals((CommandInfo)obj);
        }

        public override int GetHashCode()
        {
            // Truncates the long id to int. Equal ids still give equal hashes, which is all Equals
            // needs.
            return (int)CommandId.Id;
        }

        /// <summary>
        /// Checks run in this order. No ribbon item means available, and a disabled item means
        /// unavailable. An item without its own handler counts as available in a family document or
        /// when not shown on the ribbon; otherwise the global ribbon handler decides. With no
        /// handler at all the result is true, and any exception is logged and reported as
        /// unavailable.
        /// </summary>
        private bool GetAvailability()
        {
            RibbonCommandItem commandItem = Button.CommandItem;

            if (commandItem == null)
                return true;

            try
            {
                if (!commandItem.IsEnabled)
                    return false;

                var commandHandler = commandItem.CommandHandler;

                if (commandHandler == null)
                {
                    if (App.IsFamilyDocumentActive)
                        return true;

                    if (!Button.IsShownOnRibbon)
                        return true;

                    commandHandler = GetGlobalCommandHandler();
                }

                return commandHandler?.CanExecute(commandItem) ?? true;
            }
            catch (Exception exception)
            {
                App.Logger.Log(exception, ResultItemType.Error);

                return false;
            }
        }

        internal static System.Windows.Input.ICommand GetGlobalCommandHandler()
        {
            try
            {
                // https://revitapidocs.com/2020.1/52c505c9-64a4-e7d9-8260-37b829420a39.htm
                if (_globalCommandHandlerProperty == null)
                    _globalCommandHandlerProperty = typeof(ComponentManager)
                        .GetProperty("CommandHandler", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);

                // The property is static, so GetValue takes null as its target. A value that is
                // not an ICommand yields null, which GetAvailability treats as available.
                return _globalCommandHandlerProperty?.GetValue(null) as System.Windows.Input.ICommand;
            }
            catch (Exception exception)
            {
                App.Logger.Log(exception, ResultItemType.Error);
                return null;
            }
        }

        /// <summary>
        /// Множество ID команд запускаемых через PostCommand
        /// </summary>
        private static HashSet<long> BuildPostableCommandIds()
        {
            // Enum values that Revit cannot map to a command id are skipped, whether the lookup
            // returns null or throws.
            var result = new HashSet<long>();
            foreach (object o in Enum.GetValues(typeof(PostableCommand)))
            {
                try
                {
                    var revitCommandId = RevitCommandId.LookupPostableCommandId((PostableCommand)o);
                    if (revitCommandId != null)
                        result.Add(revitCommandId.Id);
                }
                catch (Exception)
                {
                    // ignore
                }
            }

            return result;
        }

        private static void TimerOnElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Queues an Escape key-down (virtual key 27) to the Revit main window without
                // waiting for it to be handled. Exceptions are ignored since this runs on a timer
                // thread.
                PostMessage(ComponentManager.ApplicationWindow, WM_KEYDOWN, VK_ESCAPE, IntPtr.Zero);
            }
            catch (Exception)
            {
                // ignore
            }
        }

        /// <summary>
        /// Only Stretch needs the pick-point step, and its id is looked up again on every call.
        /// </summary>
        private bool NeedViewClickSimulation()
        {
            // Для некоторых PostableCommand требуется симулировать нажатие на область отображения модели
            return CommandId.Id == RevitCommandId.LookupPostableCommandId(PostableCommand.Stretch).Id;
        }
    }
}
