namespace mprColorizer.Views.Converters
{
    using System.Drawing;
    using System.IO;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// Изображения GDI+ для WPF
    /// </summary>
    public static class BitmapSourceConverter
    {
        /// <summary>
        /// Изображение WPF из рисунка GDI+ (через PNG в памяти)
        /// </summary>
        /// <param name="image">Рисунок</param>
        public static BitmapSource ConvertFromImage(Image image)
        {
            using var stream = new MemoryStream();
            image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
            stream.Position = 0;
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.StreamSource = stream;
            bitmap.EndInit();
            bitmap.Freeze();
            return bitmap;
        }
    }
}
