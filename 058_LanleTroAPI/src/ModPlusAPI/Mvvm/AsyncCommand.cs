namespace ModPlusAPI.Mvvm
{
    using System;
    using System.Threading.Tasks;
    using System.Windows.Input;

    /// <summary>
    /// Команда, выполняющая асинхронное действие. Пока действие выполняется, команда недоступна
    /// </summary>
    public class AsyncCommand : ICommand
    {
        private readonly Func<Task> _execute;
        private readonly Func<bool> _canExecute;
        private bool _isExecuting;

        /// <summary>
        /// Создает команду
        /// </summary>
        /// <param name="execute">Выполняемое асинхронное действие</param>
        /// <param name="canExecute">Проверка возможности выполнения</param>
        public AsyncCommand(Func<Task> execute, Func<bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        /// <inheritdoc />
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        /// <inheritdoc />
        public bool CanExecute(object parameter) => !_isExecuting && (_canExecute == null || _canExecute());

        /// <summary>
        /// Выполнить действие
        /// </summary>
        public async Task ExecuteAsync()
        {
            _isExecuting = true;
            try
            {
                await _execute();
            }
            finally
            {
                _isExecuting = false;
            }
        }

        /// <inheritdoc />
        public async void Execute(object parameter) => await ExecuteAsync();
    }

    /// <summary>
    /// Команда с параметром, выполняющая асинхронное действие
    /// </summary>
    /// <typeparam name="T">Тип параметра команды</typeparam>
    public class AsyncCommand<T> : ICommand
    {
        private readonly Func<T, Task> _execute;
        private readonly Func<T, bool> _canExecute;
        private bool _isExecuting;

        /// <summary>
        /// Создает команду
        /// </summary>
        /// <param name="execute">Выполняемое асинхронное действие</param>
        /// <param name="canExecute">Проверка возможности выполнения</param>
        public AsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        /// <inheritdoc />
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        /// <inheritdoc />
        public bool CanExecute(object parameter) =>
            !_isExecuting && (_canExecute == null || _canExecute(parameter == null ? default : (T)parameter));

        /// <summary>
        /// Выполнить действие
        /// </summary>
        /// <param name="parameter">Параметр команды</param>
        public async Task ExecuteAsync(T parameter)
        {
            _isExecuting = true;
            try
            {
                await _execute(parameter);
            }
            finally
            {
                _isExecuting = false;
            }
        }

        /// <inheritdoc />
        public async void Execute(object parameter) => await ExecuteAsync(parameter == null ? default : (T)parameter);
    }
}
