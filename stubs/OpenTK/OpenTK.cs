// Stand-in for the Mac surface of the windowing library's fork (OpenTK), which no registry serves:
// the Cocoa interface that src/Cocoa.cs implements, its window events, and the native window.
using System;
using AppKit;

namespace OpenTK.Platform.MacOS
{
	public struct NSFloat
	{
		double m_value;

		public static implicit operator NSFloat (double _value)
		{
			return new NSFloat { m_value = _value };
		}

		public static implicit operator double (NSFloat _value)
		{
			return _value.m_value;
		}
	}

	public struct NSPoint
	{
		public NSFloat X, Y;
	}

	public struct NSSize
	{
		public NSFloat Width, Height;
	}

	public struct NSRect
	{
		public NSPoint Location;
		public NSSize Size;

		public NSFloat X => Location.X;
		public NSFloat Y => Location.Y;
		public NSFloat Width => Size.Width;
		public NSFloat Height => Size.Height;
	}

	public enum NSBitmapFormat
	{
	}

	public enum eGestureType
	{
		PINCH,
		ROTATE
	}

	public interface ICocoaInterface
	{
		IntPtr GetSelector (string name);
		IntPtr GetClass (string name);
		IntPtr SendIntPtr (IntPtr receiver, IntPtr selector);
		IntPtr SendIntPtr (IntPtr receiver, IntPtr selector, ulong ulong1);
		IntPtr SendIntPtr (IntPtr receiver, IntPtr selector, NSSize size);
		IntPtr SendIntPtr (IntPtr receiver, IntPtr selector, IntPtr intPtr1);
		IntPtr SendIntPtr (IntPtr receiver, IntPtr selector, IntPtr intPtr1, int int1);
		IntPtr SendIntPtr (IntPtr receiver, IntPtr selector, IntPtr intPtr1, IntPtr intPtr2);
		IntPtr SendIntPtr (IntPtr receiver, IntPtr selector, IntPtr intPtr1, IntPtr intPtr2, IntPtr intPtr3);
		IntPtr SendIntPtr (IntPtr receiver, IntPtr selector, IntPtr intPtr1, IntPtr intPtr2, IntPtr intPtr3, IntPtr intPtr4, IntPtr intPtr5);
		IntPtr SendIntPtr (IntPtr receiver, IntPtr selector, IntPtr p1, NSPoint p2);
		IntPtr SendIntPtr (IntPtr receiver, IntPtr selector, bool p1);
		IntPtr SendIntPtr (IntPtr receiver, IntPtr selector, NSPoint p1);
		IntPtr SendIntPtr (IntPtr receiver, IntPtr selector, NSRect rectangle1);
		IntPtr SendIntPtr (IntPtr receiver, IntPtr selector, NSRect rectangle1, int int1, int int2, bool bool1);
		IntPtr SendIntPtr (IntPtr receiver, IntPtr selector, uint uint1, IntPtr intPtr1, IntPtr intPtr2, bool bool1);
		IntPtr SendIntPtr (IntPtr receiver, IntPtr selector, NSRect rectangle1, int int1, IntPtr intPtr1, IntPtr intPtr2);
		IntPtr SendIntPtr (IntPtr receiver, IntPtr selector, IntPtr p1, int p2, int p3, int p4, int p5, int p6, int p7, IntPtr p8, NSBitmapFormat p9, int p10, int p11);
		bool SendBool (IntPtr receiver, IntPtr selector);
		bool SendBool (IntPtr receiver, IntPtr selector, IntPtr intPtr1);
		bool SendBool (IntPtr receiver, IntPtr selector, int int1);
		void SendVoid (IntPtr receiver, IntPtr selector);
		void SendVoid (IntPtr receiver, IntPtr selector, uint uint1);
		void SendVoid (IntPtr receiver, IntPtr selector, IntPtr intPtr1);
		void SendVoid (IntPtr receiver, IntPtr selector, IntPtr intPtr1, int int1);
		void SendVoid (IntPtr receiver, IntPtr selector, IntPtr intPtr1, IntPtr intPtr2);
		void SendVoid (IntPtr receiver, IntPtr selector, int int1);
		void SendVoid (IntPtr receiver, IntPtr selector, bool bool1);
		void SendVoid (IntPtr receiver, IntPtr selector, NSPoint point1);
		void SendVoid (IntPtr receiver, IntPtr selector, NSRect rect1);
		void SendVoid (IntPtr receiver, IntPtr selector, NSRect rect1, bool bool1);
		void SendVoid (IntPtr receiver, IntPtr selector, NSRect rect1, IntPtr intPtr1);
		int SendInt (IntPtr receiver, IntPtr selector);
		int SendInt (IntPtr receiver, IntPtr selector, IntPtr intPtr1);
		uint SendUint (IntPtr receiver, IntPtr selector);
		ushort SendUshort (IntPtr receiver, IntPtr selector);
		float SendFloat (IntPtr receiver, IntPtr selector);
		NSPoint SendPoint (IntPtr receiver, IntPtr selector);
		NSRect SendRect (IntPtr receiver, IntPtr selector);
		NSRect SendRect (IntPtr receiver, IntPtr selector, NSRect rect1);
		void SendRect (out NSRect retval, IntPtr receiver, IntPtr selector, NSRect rect1);
		NSPoint SendMouseScrollDelta (IntPtr receiver, float scaleFactor);
		double GetGestureEventPinch (eGestureType type, IntPtr receiver);
		IntPtr ToNSString (string str);
		string FromNSString (IntPtr handle);
		string FilePathFromNSURL (IntPtr _handle);
		IntPtr FilePathToNSURL (string _filepath);
		IntPtr ToNSArray (IntPtr[] _array);
		void SetClipboardImage (IntPtr nsImage);
	}

	public static class Cocoa
	{
		public static ICocoaInterface impl;
	}

	public static class NSWindowEvents
	{
		public static event Action<IntPtr, IntPtr> DidEnterFullscreen, DidExitFullscreen, DidBecomeKey;

		internal static void Watch (NSWindow _window)
		{
			_window.DidBecomeKey += (sender, args) => DidBecomeKey?.Invoke (_window.Handle, IntPtr.Zero);
			_window.DidEnterFullScreen += (sender, args) => DidEnterFullscreen?.Invoke (_window.Handle, IntPtr.Zero);
			_window.DidExitFullScreen += (sender, args) => DidExitFullscreen?.Invoke (_window.Handle, IntPtr.Zero);
		}
	}
}

namespace OpenTK
{
	public class NativeWindow
	{
		readonly NSWindow m_window;

		public NativeWindow (int _width, int _height, string _title)
		{
			m_window = new NSWindow (_title, _width, _height);
			Platform.MacOS.NSWindowEvents.Watch (m_window);
			m_window.MakeKeyAndOrderFront (null);
		}

		// Showing the window makes it key.
		public bool Visible {
			// Setting false does nothing in this stub, and there is no getter, unlike OpenTK,
			// where false hides the window.
			set {
				if (value) {
					m_window.MakeKeyAndOrderFront (null);
				}
			}
		}

		public void ProcessEvents ()
		{
			// Handles exactly one host event per call and waits for it, whereas OpenTK's
			// ProcessEvents handles whatever is pending and returns.
			NSApplication.SharedApplication.ProcessEvent ();
		}

		public void Close ()
		{
			m_window.Close ();
		}
	}
}
