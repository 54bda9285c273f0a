namespace ModPlusAPI
{
    using System;
    using System.Reflection;
    using System.Threading.Tasks;
    using Windows;

    /// <summary>
    /// Safety execution in construct try-catch-finally
    /// </summary>
    public static class SafeExecute
    {
        /// <summary>
        /// Безопасное выполнения действия
        /// </summary>
        /// <param name="action">Действие</param>
        /// <param name="exceptionAdditionalMessage">Дополнительное сообщение для показа при возникновения исключения</param>
        public static bool Execute(Action action, string exceptionAdditionalMessage = null)
        {
            try
            {
                // A null action throws here too, so it is caught, shown, and the method returns
                // false.
                action.Invoke();
                return true;
            }
            catch (Exception exception)
            {
                // Names the assembly of the method that called Execute, so the error window
                // identifies the calling component rather than this library.
                var callingAssembly = Assembly.GetCallingAssembly();
                ExceptionBox.ShowInExceptionBox(exception, callingAssembly, exceptionAdditionalMessage);
                return false;
            }
        }

        /// <summary>
        /// Безопасное выполнения действия
        /// </summary>
        /// <param name="action">Действие</param>
        /// <param name="catchAction">Выполняется в случае возникновения исключения</param>
        /// <param name="finallyAction">Выполняется всегда</param>
        /// <param name="exceptionAdditionalMessage">Дополнительное сообщение для показа при возникновения исключения</param>
        public static bool Execute(Action action, Action catchAction, Action finallyAction = null, string exceptionAdditionalMessage = null)
        {
            try
            {
                // A null action is caught like any other error: the box is shown and the catch and
                // finally actions still run.
                action.Invoke();
                return true;
            }
            catch (Exception exception)
            {
                var callingAssembly = Assembly.GetCallingAssembly();
                ExceptionBox.ShowInExceptionBox(exception, callingAssembly, exceptionAdditionalMessage);
                // Runs only after the error window has been shown. If it throws, that exception
                // escapes to the caller, but finallyAction still runs.
                catchAction?.Invoke();
            }
            finally
            {
                // Also runs on success, before true reaches the caller. If it throws, that
                // exception replaces the result.
                finallyAction?.Invoke();
            }

            // Reached only when an exception was caught.
            return false;
        }

        /// <summary>
        /// Безопасное выполнения действия
        /// </summary>
        /// <param name="func">Действие</param>
        public static async Task ExecuteAsync(Func<Task> func, string exceptionAdditionalMessage = null)
        {
            try
            {
                // A null func or a synchronous throw from it is caught here as well, so the
                // returned task does not fault because of the work.
                await func();
            }
            catch (Exception exception)
            {
                var callingAssembly = func?.Method.DeclaringType?.Assembly ?? Assembly.GetCallingAssembly();
                ExceptionBox.ShowInExceptionBox(exception, callingAssembly, exceptionAdditionalMessage);
            }
        }

        /// <summary>
        /// Безопасное выполнения действия
        /// </summary>
        /// <param name="action">Действие</param>
        /// <param name="catchAction">Выполняется в случае возникновения исключения</param>
        /// <param name="finallyAction">Выполняется всегда</param>
        public static async Task ExecuteAsync(Func<Task> action, Action catchAction, Action finallyAction, string exceptionAdditionalMessage = null)
        {
            try
            {
                await action();
            }
            catch (Exception exception)
            {
                var callingAssembly = action?.Method.DeclaringType?.Assembly ?? Assembly.GetCallingAssembly();
                ExceptionBox.ShowInExceptionBox(exception, callingAssembly, exceptionAdditionalMessage);
                catchAction?.Invoke();
            }
            finally
            {
                // If this throws, the returned task faults with that exception.
                finallyAction?.Invoke();
            }
        }
    }
}
