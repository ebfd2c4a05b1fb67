// Stand-in for macOS's CoreGraphics (Xamarin.Mac): the members that src/ calls. Images are RGBA bytes.
using System;

namespace CoreGraphics
{
	public struct CGPoint
	{
		public nfloat X, Y;
	}

	public struct CGSize
	{
		public nfloat Width, Height;

		public CGSize (nfloat _width, nfloat _height)
		{
			Width = _width;
			Height = _height;
		}
	}

	public struct CGRect
	{
		public nfloat X, Y, Width, Height;

		public CGRect (nfloat _x, nfloat _y, nfloat _width, nfloat _height)
		{
			X = _x;
			Y = _y;
			Width = _width;
			Height = _height;
		}
	}

	[Flags]
	public enum CGBitmapFlags
	{
		PremultipliedLast = 1,
		ByteOrder32Big = 4 << 12
	}

	public class NativeObject : IDisposable
	{
		/// <summary>
		/// Does nothing here; Xamarin.Mac releases the native object.
		/// </summary>
		public void Dispose ()
		{
		}
	}

	public class CGColorSpace : NativeObject
	{
		public static CGColorSpace CreateDeviceRGB ()
		{
			return new CGColorSpace ();
		}
	}

	public class CGImage : NativeObject
	{
		internal readonly nint Width, Height;
		internal readonly byte[] Data;

		public nint BitsPerPixel { get; }
		public nint BitsPerComponent { get; }

		internal CGImage (nint _width, nint _height, nint _bitsPerComponent, nint _bitsPerPixel, byte[] _data)
		{
			Width = _width;
			Height = _height;
			BitsPerComponent = _bitsPerComponent;
			BitsPerPixel = _bitsPerPixel;
			Data = _data;
		}
	}

	public class CGBitmapContext : NativeObject
	{
		readonly byte[] m_data;
		readonly nint m_width, m_height, m_bitsPerComponent, m_bytesPerRow;

		public CGBitmapContext (byte[] _data, nint _width, nint _height, nint _bitsPerComponent, nint _bytesPerRow, CGColorSpace _colorSpace, CGBitmapFlags _flags)
		{
			m_data = _data;
			m_width = _width;
			m_height = _height;
			m_bitsPerComponent = _bitsPerComponent;
			m_bytesPerRow = _bytesPerRow;
		}

		// Draws the image's pixels in this context's format: each component takes the high byte of
		// the image's, repeated to this context's size; alpha is opaque where the image has none.
		public void DrawImage (CGRect _rect, CGImage _image)
		{
			// The rectangle is ignored here: pixels are copied in order from the first one with no
			// scaling, while CoreGraphics scales the image to fill the rectangle.
			int from = (int)_image.BitsPerComponent / 8, fromPixel = (int)_image.BitsPerPixel / 8;
			int to = (int)m_bitsPerComponent / 8, toPixel = (int)(m_bytesPerRow / m_width);
			for (int p = 0; p < Math.Min (_image.Width * _image.Height, m_width * m_height); p++) {
				for (int c = 0; c < toPixel / to; c++) {
					byte value = c < fromPixel / from ? _image.Data [p * fromPixel + c * from] : (byte)255;
					for (int b = 0; b < to; b++) {
						m_data [p * toPixel + c * to + b] = value;
					}
				}
			}
		}

		public CGImage ToImage ()
		{
			return new CGImage (m_width, m_height, m_bitsPerComponent, m_bytesPerRow * 8 / m_width, (byte[])m_data.Clone ());
		}
	}
}
