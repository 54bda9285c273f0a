namespace mprNumbering.Models
{
    /// <summary>
    /// Конфигурация Нумерации по спецификации
    /// </summary>
    public class InScheduleConfiguration : BaseConfiguration
    {
    }
}
