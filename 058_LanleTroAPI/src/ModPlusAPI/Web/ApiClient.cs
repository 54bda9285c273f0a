namespace ModPlusAPI.Web
{
    using System.Threading.Tasks;
    using CyraVel.Dto;
    using Relay;

    /// <summary>
    /// Клиент API LanleTro: сведения о пользователе, статистика, обратная связь
    /// </summary>
    public class ApiClient : WebApiClient
    {
        private ApiClient()
            : base(RelayOperations.Target.Api)
        {
        }

        /// <summary>
        /// Создать клиента
        /// </summary>
        public static Task<ApiClient> CreateClientAsync() => Task.FromResult(new ApiClient());

        /// <summary>
        /// Сведения о пользователе и его лицензиях
        /// </summary>
        /// <param name="request">Пользователь и его рабочее место</param>
        public Task<UserInfoResponseDto> GetUserInfo(UserInfoRequestDto request) =>
            PostAsync<UserInfoResponseDto>("userinfo/GetInfo", request);

        /// <summary>
        /// Настройки почты для отправки сообщений обратной связи
        /// </summary>
        public Task<EmailSettingsDto> GetFeedbackEmailSettings() =>
            GetAsync<EmailSettingsDto>("home/feedbackEmailSettings");

        /// <summary>
        /// Отправить запись статистики
        /// </summary>
        /// <param name="item">Запись статистики</param>
        internal Task AddStatistic(StatisticItem item) => PostAsync<object>("statistic/addStatistic", item);
    }
}
