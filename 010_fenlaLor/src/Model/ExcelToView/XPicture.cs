/*
 * Wraps an embedded spreadsheet picture. It decodes the image, derives scale factors and a
 * position in feet from the anchor cell, and can write the image under a name built from the
 * source file and picture names. It owns both the picture and the decoded image and releases them
 * on Dispose.
 */
namespace fenlaLor.Model.ExcelToView
{
	using ClosedXML.Excel.Drawings;
	using System;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.IO;
	using Utils;

	public class XPicture : IDisposable
	{
		private readonly IXLPicture _picture;
		private readonly Image _image;

		public XPicture(
			IXLPicture picture,
			double scalingFactor,
			double printScale,
			string sourceFileNameWithoutExtension)
		{
			_image = Image.FromStream(picture.ImageStream);
			_picture = picture;

			FileName =
				$"{sourceFileNameWithoutExtension}_{picture.Name}.{picture.Format.ToString().ToLower()}";
			// Example: a shown width of 200 over an original of 100 at print scale 1 gives 200 *
			// 0.8 / 100 = 1.6.
			WidthScale = picture.Width * 0.8 / picture.OriginalWidth * printScale;
			HeightScale = picture.Height * 0.75 / picture.OriginalHeight * printScale;
			var cellTop = UnitConverters.ConvertPtToPx_Vertical(
				ExcelUtils.GetTop(picture.TopLeftCell), scalingFactor);
			// The anchor cell's offset plus the picture's own offset is multiplied by print scale,
			// then converted to feet.
			Top = UnitConverters.ConvertPxToFt_Vertical((cellTop + picture.Top) * printScale);
			var cellLeft = ExcelUtils.GetLeftInPixels(picture.TopLeftCell) * scalingFactor;
			Left = UnitConverters.ConvertPxToFt_Horizontal((cellLeft + picture.Left) * printScale);
		}

		public string FileName { get; }
		public double WidthScale { get; }
		public double HeightScale { get; }
		public double Top { get; }
		public double Left { get; }

		public string SaveToFolder(string folder)
		{
			var fullName = Path.Combine(folder, FileName);
			using (var stream = File.Create(fullName))
			{
				// Only Bmp, Jpeg, Tiff and Png are written and other formats throw; an existing
				// file with the same name is overwritten.
				var format = _picture.Format == XLPictureFormat.Bmp
					? ImageFormat.Bmp
					: _picture.Format == XLPictureFormat.Jpeg
						? ImageFormat.Jpeg
						: _picture.Format == XLPictureFormat.Tiff
							? ImageFormat.Tiff
							: _picture.Format == XLPictureFormat.Png
								? ImageFormat.Png
								: throw new ArgumentOutOfRangeException();
				_image.Save(stream, format);
			}

			return fullName;
		}

		public void Dispose()
		{
			_picture?.Dispose();
			_image?.Dispose();
		}
	}
}
