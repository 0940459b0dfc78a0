// Stand-in for the maker's mesh-model library (Zenlelio.WELVIREL.PiWeb.Meshmodels): writes images as drawings for the part views.
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Zenlelio.WELVIREL.PiWeb.Meshmodels {
	public static class MibaTools {
		/// <summary>Writes the bitmap as a PNG in 32-bit BGRA.</summary>
		public static void CreatePngMibaDrawing(BitmapSource bitmap, Stream target) {
			var encoder = new PngBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(new FormatConvertedBitmap(bitmap, PixelFormats.Bgra32, null, 0)));
			encoder.Save(target);
		}

		/// <summary>Writes the bitmap as a JPEG of the given quality (1-100).</summary>
		public static void CreateJpgMibaDrawing(int quality, BitmapSource bitmap, Stream target) {
			var encoder = new JpegBitmapEncoder { QualityLevel = quality };
			encoder.Frames.Add(BitmapFrame.Create(bitmap));
			encoder.Save(target);
		}
	}
}
