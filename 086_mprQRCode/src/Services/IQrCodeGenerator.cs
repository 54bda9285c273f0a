namespace mprQRCode.Services
{
    /// <summary>
    /// Генератор изображений QR-кодов
    /// </summary>
    public interface IQrCodeGenerator
    {
        /// <summary>
        /// Создать PNG-изображение QR-кода из контента
        /// </summary>
        /// <param name="content">Содержимое</param>
        /// <param name="pixelsPerModule">Размер модуля в пикселях</param>
        byte[] CreatePngImage(string content, int pixelsPerModule);
    }
}
