/*
 * Keeps one shared client that, once started for a product, asks a web license server every 30
 * seconds whether a license is issued and publishes the answer through IsLicenseIssued and its
 * change event. Start resets the counters and log state, creates a cancellation source and
 * launches a background loop; each pass calls NotifyLicenseServer, which retries with growing
 * delays until it gets an answer, finds the settings missing, or is cancelled. A previously issued
 * license survives five consecutive failed requests and is cleared on the sixth. Stop clears the
 * license and cancels the shared token, which ends the loop. The status checks and the status
 * window make one-off requests with the same server Guid and email, read from Variables by
 * ReloadLicenseServerData.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ModPlusAPI.Enums;
using ModPlusAPI.Web;
using CyraVel.Dto;
using ModPlusStyle.Controls;
using ModPlusAPI.Services.Internal;
using ModPlusAPI.Windows;

namespace ModPlusAPI.LicenseServer
{
	/// <summary>
	/// Данные и методы работы с веб сервером лицензий. 
	/// Синглтон с возможной установкой данных в классе (для перезапуска сервера)
	/// </summary>
	public class WebLicenseServerClient
	{
        /// <summary>
        /// Текущий пользователь
        /// </summary>
        private readonly string _userName;
		/// <summary>
		/// Replaced on every Start; both the background loop and the retry delays read the token of
		/// the current instance.
		/// </summary>
		private CancellationTokenSource _workCancellationTokenSource;
		private Guid _licenseServerGuid;
		private string _licenseServerUserEmail;

		/// <summary>
		/// Created on first access of Instance and reused afterwards.
		/// </summary>
		private static WebLicenseServerClient _instance;
		private SupportedProduct _product;

        /// <summary>
        /// Количество подряд идущих ошибок запроса к веб серверу лицензий
        /// </summary>
		private int _failedRequestCount;
		private bool _isLicenseIssued;
        /// <summary>
        /// Null means no answer has been logged yet, so the next answer is logged whether it is
        /// true or false.
        /// </summary>
        private bool? _loggedResponse;
        /// <summary>
        /// Non-null while the client is in an error state, so that the next successful answer logs
        /// that the connection has been restored.
        /// </summary>
        private string _loggedRequestError;
        /// <summary>
        /// Makes sure the missing-settings error is logged only once per Start, although the loop
        /// keeps retrying every 30 seconds.
        /// </summary>
        private bool _loggedMissingSettings;

		private WebLicenseServerClient()
		{
			_userName = Environment.UserName;
			// The server Guid and email are loaded here and again only when
			// ReloadLicenseServerData is called.
			ReloadLicenseServerData();
		}

		/// <summary>
		/// Instance of Client
		/// </summary>
		public static WebLicenseServerClient Instance => _instance ?? (_instance = new WebLicenseServerClient());

		/// <summary>
		/// Клиент работает = True, иначе = False
		/// </summary>
		public bool IsWorked { get; internal set; }

		/// <summary>
		/// Клиент был принудительно остановлен пользователем. Реализует только метод плагина. Устанавливается при необходимости	
		/// </summary>
		public bool StoppedFromSettings { get; set; }

		/// <summary>
		/// Сервер получен запрос от веб сервера лицензий о том, что услуга выдана пользователю хотя бы на одной из машин
		/// </summary>
		public bool IsLicenseIssued
		{
			get => _isLicenseIssued;
			private set
			{
				_isLicenseIssued = value;
				// The event fires on every assignment, not only on a change, so subscribers are
				// notified after each poll.
				OnIsLicenseIssuedChanged?.Invoke(this, value);
			}
		}

		/// <summary>
		/// Событие, вызываемое при изменении <see cref="IsLicenseIssued"/>
		/// </summary>
		public event EventHandler<bool> OnIsLicenseIssuedChanged;

		/// <summary>
		/// Перезагрузить данные веб сервера лицензий
		/// </summary>
		public void ReloadLicenseServerData()
		{
			// New settings start with a clean failure count, so failures against the old server do
			// not shorten the grace period.
			_failedRequestCount = 0;
			_licenseServerGuid = Variables.WebLicenseServerGuid;
			_licenseServerUserEmail = Variables.WebLicenseServerUserEmail;
		}

		/// <summary>
		/// Существует ли веб сервер лицензий из настроек и включен ли он
		/// </summary>
		public async Task<bool> CheckConnection()
		{
			var status = await GetStatusOrNull();
			// A null status, meaning the request failed, gives false instead of an exception.
			return status != null && status.ServerExists && status.ServerIsOnline;
		}

		/// <summary>
		/// Есть ли у пользователя из настроек (по email) доступ к веб серверу лицензий
		/// </summary>
		public async Task<bool> CheckIsValidForUser()
		{
			var status = await GetStatusOrNull();
			return status != null && status.ServerExists && status.IsValidForUser;
		}

		/// <summary>
		/// No answer counts as no server, so a check never throws.
		/// </summary>
		private async Task<LicenseServerStatus> GetStatusOrNull()
		{
			try
			{
				using (var client = await LsmApiClient.CreateClientAsync())
				{
					// No product is known here, so "Null" is sent as the product name.
					return await client.GetLicenseServerStatus(
						_licenseServerGuid.ToString(), _licenseServerUserEmail, "Null", "Detected by Request", _userName);
				}
			}
			catch (Exception exception)
			{
				LicensingLog.Exception(exception, "Ошибка при проверке веб сервера лицензий", ResultItemType.Error, nameof(GetStatusOrNull));
				return null;
			}
		}

		/// <summary>
		/// Проверка статуса веб сервера лицензий
		/// </summary>
		/// <param name="ownerWindow">Окно, из которого вызывается метод</param>
		/// <param name="product">Продукт, для которого проверяется сервер, если передан null, то данные о свободных местах не получаются</param>
		public async Task ShowLicenseServerStatus(ModPlusWindow ownerWindow, SupportedProduct? product)
		{
			try
			{
                LicensingLog.Info($"Проверка статуса веб сервера лицензий: сервер {_licenseServerGuid}, email: {_licenseServerUserEmail}, " +
                                  $"продукт: {(product.HasValue ? product.Value.ToString() : "не задан")}", "ShowLicenseServerStatus");
                using (var client = await LsmApiClient.CreateClientAsync())
				{
					var status = await client.GetLicenseServerStatus(_licenseServerGuid.ToString(), _licenseServerUserEmail,
						product.HasValue ? product.Value.ToString() : "Null", "Detected by Request", _userName);
                    if (status.ServerExists)
                    {
                        LicensingLog.Info($"Статус веб сервера лицензий {_licenseServerGuid}: сервер включен: {status.ServerIsOnline}, " +
                                          $"доступ пользователя {_licenseServerUserEmail}: {status.IsValidForUser}" +
                                          (product.HasValue ? $", свободные места для {product.Value}: {status.HasVacantWorkplaces}" : string.Empty), "ShowLicenseServerStatus");
                    }
                    else
                    {
                        LicensingLog.Warning($"Веб сервер лицензий с идентификатором {_licenseServerGuid} не существует", "ShowLicenseServerStatus");
                    }

					var win = new WebLicenseServerStatusWindow
					{
						Owner = ownerWindow
					};

					if (status.ServerExists)
					{
						win.AddStatus(
							Language.GetItem("LanleTroAPI", "wls2"), 
							status.ServerIsOnline ? Language.GetItem("LanleTroAPI", "wls3") : Language.GetItem("LanleTroAPI", "wls4"),
							status.ServerIsOnline);

						win.AddStatus(
							string.Format(Language.GetItem("LanleTroAPI", "wls5"), _licenseServerUserEmail),
							status.IsValidForUser ? Language.GetItem("LanleTroAPI", "wls6") : Language.GetItem("LanleTroAPI", "wls7"),
							status.IsValidForUser);

						if (product.HasValue)
						{
							win.AddStatus(
								string.Format(Language.GetItem("LanleTroAPI", "wls8"), product.Value),
								status.HasVacantWorkplaces ? Language.GetItem("LanleTroAPI", "wls9") : Language.GetItem("LanleTroAPI", "wls10"),
								status.HasVacantWorkplaces);
						}
					}
					else
					{
						win.SetNoServer(string.Format(Language.GetItem("LanleTroAPI", "wls1"), _licenseServerGuid));
					}

					// The overlay is shown before the modal dialog; the finally block hides it
					// again even if the request or the window throws.
					await ownerWindow.ShowOverlayAsync();
					win.ShowDialog();
				}
			}
			catch (Exception exception)
			{
                LicensingLog.Exception(exception, "Ошибка при проверке статуса веб сервера лицензий", ResultItemType.Error, "ShowLicenseServerStatus");
				ExceptionBox.ShowInExceptionBox(exception);
			}
			finally
			{
				await ownerWindow.HideOverlayAsync();
			}
		}

		/// <summary>
		/// Start client
		/// </summary>
		/// <param name="product">Продукт, к которому привязан данный сервер</param>
		public void Start(SupportedProduct product)
		{
            // Если был ранее запущен, то нужно сбросить
            _failedRequestCount = 0;

			// Stored for the background loop, which passes it to every request.
			_product = product;

            // Сброс для логгирования
            _loggedResponse = null;
            _loggedRequestError = null;
            _loggedMissingSettings = false;

            LicensingLog.Info($"Запуск работы с веб сервером лицензий: сервер {(_licenseServerGuid == Guid.Empty ? "не задан" : _licenseServerGuid.ToString())}, " +
                              $"email: {(string.IsNullOrEmpty(_licenseServerUserEmail) ? "не задан" : _licenseServerUserEmail)}, " +
                              $"продукт: {product}, пользователь Windows: {_userName}", "Start");

            // The token source must exist before the notifier starts, because the loop and
            // Task.Run both read its token at once.
            IsWorked = true;
			_workCancellationTokenSource = new CancellationTokenSource();
            WebLicenseServerNotifier();
		}

		/// <summary>
		/// Остановка клиента
		/// </summary>
		public void Stop()
		{
            if (IsWorked)
                LicensingLog.Info($"Работа с веб сервером лицензий {_licenseServerGuid} остановлена" + (IsLicenseIssued ? " - лицензия снята" : string.Empty), "Stop");

			_failedRequestCount = 0;
			IsLicenseIssued = false;
			IsWorked = false;
			// Cancelling also wakes any pending Task.Delay, which throws and ends the background
			// loop.
			_workCancellationTokenSource?.Cancel();
		}

		private void WebLicenseServerNotifier()
		{
            Task.Run(async () =>
                {
                    while (true)
                    {
                        // Checked before each poll, so a Stop issued during a request takes effect
                        // at the next pass.
                        if (_workCancellationTokenSource.Token.IsCancellationRequested)
                            break;

                        await NotifyLicenseServer(_product);

                        // Runs only after NotifyLicenseServer returns, that is, after an answer,
                        // missing settings or cancellation, so successful polls are about 30
                        // seconds apart.
                        await Task.Delay(TimeSpan.FromSeconds(30), _workCancellationTokenSource.Token);
                    }
                },
                _workCancellationTokenSource.Token);
		}

		private async Task NotifyLicenseServer(SupportedProduct supportedProduct)
		{
            // Local to one poll, unlike _failedRequestCount, so each pass of the outer loop starts
            // its backoff again at one.
            int errorCounter = 0;
            while (true)
			{
				if (_workCancellationTokenSource.Token.IsCancellationRequested)
					break;
				try
				{
					// With no Guid or email, no request is made and IsLicenseIssued keeps its
					// current value.
					if (_licenseServerGuid == Guid.Empty || string.IsNullOrEmpty(_licenseServerUserEmail))
					{
                        if (!_loggedMissingSettings)
                        {
                            _loggedMissingSettings = true;
                            LicensingLog.Error("Не заданы идентификатор веб сервера лицензий или email пользователя - запросы лицензии к веб серверу лицензий не выполняются", "NotifyLicenseServer");
                        }
                        
                        break;
					}

					using (var client = await LsmApiClient.CreateClientAsync())
					{
						var isLicenseIssued = await client.IsLicenseIssued(
							_licenseServerGuid.ToString(), 
							_licenseServerUserEmail,
							supportedProduct.ToString(), 
							"Detected by Request", 
							_userName);

                        LogResponse(isLicenseIssued, supportedProduct);
						IsLicenseIssued = isLicenseIssued;
						// A successful answer restores the full grace period for later failures.
						_failedRequestCount = 0;
						break;
					}
				}
				catch (Exception exception)
				{
					// Captured before IsLicenseIssuedOnFiledRequest can clear the flag, so
					// LogRequestError can tell that the license was just lost.
					var wasLicenseIssued = IsLicenseIssued;

					// Доп.фильтр, чтобы при отсутствии интернета или ошибках со стороны веб-сервера не слался весь лог.
					// Пишем только код 400 и иные конкретные ошибки
					if (exception is System.Net.WebException || exception is TaskCanceledException ||
					    exception is System.Net.Http.HttpRequestException ||
					    exception.Message.Contains("500 Internal Server Error") || exception.Message.Contains("502 Bad Gateway"))
					{
						// skip
					}
					else
						Statistic.SendException(exception);

                    IsLicenseIssued = IsLicenseIssuedOnFiledRequest();
                    LogRequestError(exception, wasLicenseIssued);
                    
                    // The multiplier runs 1 to 19 and then falls back to 5, so it never exceeds
                    // 19; for example a third failure in a row waits 3 × (27..33) = 81 to 99
                    // seconds.
                    errorCounter++;
                    if (errorCounter == 20)
                        errorCounter = 5;

					// Random.Next(27, 34) returns 27 to 33, so the longest wait is 33 × 19 = 627
					// seconds; a cancellation during this wait throws out of the method.
					await Task.Delay(
						TimeSpan.FromSeconds(new Random().Next(27, 34) * errorCounter),
						_workCancellationTokenSource.Token);
				}
			}
		}

        /// <summary>
        /// Логгирование результатов проверки лицензии
        /// </summary>
        /// <param name="isLicenseIssued"></param>
        /// <param name="supportedProduct"></param>
        private void LogResponse(bool isLicenseIssued, SupportedProduct supportedProduct)
        {
            // The first answer after an error run logs the recovery once and leaves the error
            // state.
            if (_loggedRequestError != null)
            {
                LicensingLog.Success($"Соединение с веб сервером лицензий {_licenseServerGuid} восстановлено", "LogResponse");
                _loggedRequestError = null;
            }

            // Repeated answers equal to the last logged one are not logged again.
            if (_loggedResponse == isLicenseIssued)
                return;
            
            _loggedResponse = isLicenseIssued;
            if (isLicenseIssued)
            {
                LicensingLog.Success($"Веб сервер лицензий {_licenseServerGuid} выдал лицензию (продукт: {supportedProduct}, " +
                                     $"email: {_licenseServerUserEmail}, пользователь Windows: {_userName})", "LogResponse");
            }
            else
            {
                LicensingLog.Warning($"Веб сервер лицензий {_licenseServerGuid} отказал в выдаче лицензии (продукт: {supportedProduct}, " +
                                     $"email: {_licenseServerUserEmail}, пользователь Windows: {_userName}). Возможные причины: сервер отключен или заблокирован, " +
                                     "у пользователя нет доступа к серверу, нет свободных мест. Подробности - в окне проверки статуса сервера в настройках",
                    "LogResponse");
            }
        }

        /// <summary>
        /// Логгирование ошибок при проверке лицензии
        /// </summary>
        /// <param name="exception"></param>
        /// <param name="wasLicenseIssued"></param>
        private void LogRequestError(Exception exception, bool wasLicenseIssued)
        {
            // Лог только при изменении ошибки
            var shortError = LicensingLog.Short(exception);
            // LicensingLog.Short condenses the exception, and the warning is written only when
            // that text differs from the last one logged, so the same error repeated in a loop is
            // logged once.
            if (shortError != _loggedRequestError)
            {
                _loggedRequestError = shortError;
                LicensingLog.Warning($"Ошибка запроса к веб серверу лицензий {_licenseServerGuid}: {shortError}. " +
                                     (IsLicenseIssued ? "Ранее выданная лицензия сохраняется до 3 минут" : "Лицензия не выдана"), "LogRequestError");
            }

            // The license was issued before this failure and has now been cleared by the grace
            // counter, so the last answer is forgotten and the next answer is logged again.
            if (wasLicenseIssued && !IsLicenseIssued)
            {
                // Сброс для логгирования
                _loggedResponse = null;
                LicensingLog.Warning($"Нет ответа от веб сервера лицензий {_licenseServerGuid} в течение 3 минут - лицензия снята", "LogRequestError");
            }
        }

        /// <summary>
        /// Возможный пропуск некорректной неудачной попытки
        /// </summary>
        /// <returns></returns>
        private bool IsLicenseIssuedOnFiledRequest()
        {
            // The counter lives in a field, so it keeps counting across polls until an answer
            // resets it.
            _failedRequestCount++;
            // Example: with a license issued, failures 1 to 5 return true and the sixth resets the
            // counter and returns false; without a license every failure returns false and the
            // counter stays at zero.
            if (_failedRequestCount >= 6 || !IsLicenseIssued)
            {
                _failedRequestCount = 0;
                return false;
            }

            return IsLicenseIssued;
        }
    }
}
