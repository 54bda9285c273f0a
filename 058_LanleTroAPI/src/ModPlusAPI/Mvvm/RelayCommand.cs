namespace ModPlusAPI.Mvvm
{
    using System;
    using System.Windows.Input;

    /// <summary>
    /// Команда, выполняющая переданное действие
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Predicate<object> _canExecute;

        /// <summary>
        /// Создает команду
        /// </summary>
        /// <param name="execute">Выполняемое действие</param>
        /// <param name="canExecute">Проверка возможности выполнения. Если не задана - команда доступна всегда</param>
        public RelayCommand(Action execute, Predicate<object> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        /// <summary>
        /// Создает команду с отображаемым именем
        /// </summary>
        /// <param name="execute">Выполняемое действие</param>
        /// <param name="name">Отображаемое имя команды</param>
        /// <param name="canExecute">Проверка возможности выполнения</param>
        public RelayCommand(Action execute, string name, Predicate<object> canExecute)
            : this(execute, canExecute)
        {
            Name = name;
        }

        /// <summary>
        /// Отображаемое имя команды
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Возможность выполнения перепроверяется при каждом запросе <see cref="CommandManager"/>
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        /// <inheritdoc />
        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);

        /// <inheritdoc />
        public void Execute(object parameter) => _execute();
    }

    /// <summary>
    /// Команда с параметром, выполняющая переданное действие
    /// </summary>
    /// <typeparam name="T">Тип параметра команды</typeparam>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Predicate<T> _canExecute;

        /// <summary>
        /// Создает команду
        /// </summary>
        /// <param name="execute">Выполняемое действие</param>
        /// <param name="canExecute">Проверка возможности выполнения. Если не задана - команда доступна всегда</param>
        public RelayCommand(Action<T> execute, Predicate<T> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        /// <summary>
        /// Возможность выполнения перепроверяется при каждом запросе <see cref="CommandManager"/>
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        /// <inheritdoc />
        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(Cast(parameter));

        /// <inheritdoc />
        public void Execute(object parameter) => _execute(Cast(parameter));

        /// <summary>
        /// A null parameter gives the type's default value, so a value-type parameter bound to
        /// nothing does not throw on the cast.
        /// </summary>
        private static T Cast(object parameter) => parameter == null ? default : (T)parameter;
    }
}
