namespace ModPlusAPI.UserInfo
{
    using CyraVel.Dto.Enums;
    using Mvvm;

    /// <summary>
    /// Модель окна сведений о пользователе
    /// </summary>
    internal class UserInfoViewModel : ObservableObject
    {
        public UserInfoViewModel(ProductFor? supportedProduct)
        {
            SupportedProduct = supportedProduct;
        }

        /// <summary>
        /// Продукт, из которого открыто окно; для него настраивается сервер лицензий
        /// </summary>
        public ProductFor? SupportedProduct { get; }
    }
}
