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

		public void DrawImage (CGRect _rect, CGImage _image)
		{
			Buffer.BlockCopy (_image.Data, 0, m_data, 0, Math.Min (_image.Data.Length, m_data.Length));
		}

		public CGImage ToImage ()
		{
			return new CGImage (m_width, m_height, m_bitsPerComponent, m_bytesPerRow * 8 / m_width, (byte[])m_data.Clone ());
		}
	}
}
