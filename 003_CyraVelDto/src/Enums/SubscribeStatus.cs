namespace CyraVel.Dto.Enums
{
    /// <summary>
    /// Состояние подписки на дату
    /// </summary>
    public enum SubscribeStatus
    {
        NotYetStarted,

        Active,

        Expires,

        HasExpired
    }
}
