using System;

namespace CyraVel.Dto
{
    /// <summary>
    /// Запрос создания бесплатной подписки
    /// </summary>
    public class FreeSubsciptionLicenseRequestDto : UserInfoRequestDto
    {
        /// <summary>
        /// Имя пользователя, к которому создается лицензия
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Имя машины пользователя, на которой создается лицензия
        /// </summary>
        public string MachineName { get; set; }

        /// <summary>
        /// Название продукта, для которого создается лицензия
        /// </summary>
        public string Product { get; set; }

        /// <summary>
        /// Дата начала действия, установленная пользоваетелем, для которого создаётся лицензия
        /// </summary>
        public DateTime SatrtDate { get; set; }
    }
}
