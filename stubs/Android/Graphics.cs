// Stands in for Android's Android.Graphics (Mono.Android) and for ZXing.Net.Mobile's Android BitmapRenderer
// (ZXing.Mobile), which draws ZXing.Net's BitMatrix into the stand-in Bitmap.
using System;
using System.IO;
using Android.Graphics;
using ZXing;
using ZXing.Common;

namespace Android.Graphics
{
	public struct Color
	{
		readonly int argb;
		public Color(int argb) { this.argb = argb; }
		public static Color Black => new Color(unchecked((int)0xFF000000));
		public static Color White => new Color(-1);
		public static Color Red => new Color(unchecked((int)0xFFFF0000));
		public static implicit operator int(Color c) => c.argb;
		public override string ToString() => "#" + argb.ToString("X8");
	}

	public class Point : Java.Lang.Object
	{
		public Point() { }
		public int X { get; set; }
		public int Y { get; set; }
	}

	public class Rect : Java.Lang.Object { }

	public sealed class Bitmap : Java.Lang.Object
	{
		internal int[] Pixels;
		internal Bitmap(int width, int height) { Width = width; Height = height; }
		public int Width { get; }
		public int Height { get; }
		/// <summary>
		/// A decoded bitmap has no pixels here, so every read gives 0, and coordinates are not
		/// checked against Width and Height as Android does.
		/// </summary>
		public int GetPixel(int x, int y) => Pixels == null ? 0 : Pixels[y * Width + x];
	}

	public class BitmapFactory : Java.Lang.Object
	{
		public class Options : Java.Lang.Object
		{
			public int InSampleSize { get; set; }
		}

		// Reads the image size from a PNG or JPEG header; no pixels are decoded.
		public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts)
		{
			// Only the first 256 KiB are read, so a JPEG whose frame header lies beyond that gives
			// null, where Android reads the whole stream.
			var b = new byte[1 << 18];
			int n = 0, r;
			while (n < b.Length && (r = stream.Read(b, n, b.Length - n)) > 0) n += r;
			int w = 0, h = 0;
			int Be(int i) => b[i] << 8 | b[i + 1];
			if (n >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G') { w = Be(16) << 16 | Be(18); h = Be(20) << 16 | Be(22); }
			else if (n > 4 && b[0] == 0xFF && b[1] == 0xD8)
				for (int i = 2; i + 9 < n && b[i] == 0xFF; i += 2 + Be(i + 2))
					if (b[i + 1] >= 0xC0 && b[i + 1] <= 0xCF && b[i + 1] != 0xC4 && b[i + 1] != 0xC8 && b[i + 1] != 0xCC) { h = Be(i + 5); w = Be(i + 7); break; }
			if (w <= 0 || h <= 0) return null;
			int s = 1;
			while (s * 2 <= (opts?.InSampleSize ?? 1)) s *= 2;
			w = Math.Max(1, w / s); h = Math.Max(1, h / s);
			return new Bitmap(w, h);
		}
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object { }
	public class BitmapDrawable : Drawable
	{
		public BitmapDrawable(Bitmap bitmap) { Bitmap = bitmap; }
		public Bitmap Bitmap { get; }
	}
}

namespace Android.Graphics.Shapes { internal class ImportedOnly { } }

namespace ZXing.Mobile
{
	public class BitmapRenderer : ZXing.Rendering.IBarcodeRenderer<Bitmap>
	{
		public Bitmap Render(BitMatrix matrix, BarcodeFormat format, string content) => Render(matrix, format, content, null);

		public Bitmap Render(BitMatrix matrix, BarcodeFormat format, string content, EncodingOptions options)
		{
			var bmp = new Bitmap(matrix.Width, matrix.Height) { Pixels = new int[matrix.Width * matrix.Height] };
			for (int y = 0; y < matrix.Height; y++)
				for (int x = 0; x < matrix.Width; x++)
					bmp.Pixels[y * matrix.Width + x] = matrix[x, y] ? Color.Black : Color.White;
			return bmp;
		}
	}
}
