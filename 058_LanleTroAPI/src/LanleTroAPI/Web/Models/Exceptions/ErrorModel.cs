namespace ModPlusAPI.Web.Models.Exceptions
{
    /// <summary>
    /// Error model
    /// </summary>
    public class ErrorModel
    {
        /// <summary>
        /// Exception
        /// </summary>
        public ApiException Error { get; set; }

        /// <summary>
        /// Код статуса
        /// </summary>
        public int StatusCode { get; set; }
    }  
}
