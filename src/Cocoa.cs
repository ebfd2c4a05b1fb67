/*
 * Implements OpenTK's ICocoaInterface by sending Objective-C messages straight through libobjc.
 * Each interface method forwards to one of the objc_msgSend declarations whose managed signature
 * matches the argument and return types of that call. OpenTK's NSPoint, NSRect and NSSize are
 * converted to CoreGraphics structs on the way in, and results are converted back on the way out.
 * String and array helpers copy their data into unmanaged buffers and free them in finally blocks
 * once the Objective-C call returns. Scroll and gesture values are read through NSEvent wrappers,
 * and the clipboard helpers move images between the general pasteboard and an EvdaRenImage byte
 * buffer.
 */
using System;
using System.Runtime.InteropServices;
using AppKit;
using ObjCRuntime;
using OpenTK.Platform.MacOS;
using CoreGraphics;
using Foundation;
using SolbeTec.Core.Utils;

namespace SolbeTec
{
	public partial class Cocoa: OpenTK.Platform.MacOS.ICocoaInterface
	{
		/// <summary>
		/// Every DllImport below binds to this library path, so all the entry points resolve from
		/// the system Objective-C runtime.
		/// </summary>
		internal const string LibObjC = "/usr/lib/libobjc.dylib";

		/// <summary>
		/// The selectors are registered by sel_registerName when each instance is constructed, then
		/// reused by the string, URL and array helpers.
		/// </summary>
		readonly IntPtr selUTF8String = get_selector ("UTF8String");
		readonly IntPtr selFileSystemRepresentation = get_selector ("fileSystemRepresentation");
		readonly IntPtr selFileURLWithPath = get_selector ("fileURLWithPath:");
		readonly IntPtr selArrayWithObjects = get_selector ("arrayWithObjects:count:");
		readonly IntPtr selAlloc = get_selector ("alloc");
		readonly IntPtr selInitWithUTF8String = get_selector ("initWithUTF8String:");

		#region objc library mappings

		/// <summary>
		/// sel_registerName returns the existing selector for a name it already knows and registers
		/// new names, so repeated lookups of one name give the same handle.
		/// </summary>
		[DllImport (LibObjC, EntryPoint = "sel_registerName")]
		static extern IntPtr get_selector (string name);

		[DllImport (LibObjC, EntryPoint = "objc_getClass")]
		static extern IntPtr get_class (string name);

		/// <summary>
		/// objc_msgSend carries no signature of its own, so each overload declares one exact
		/// combination of argument and return types. A new message shape needs its own overload
		/// here, because arguments marshalled under the wrong types reach the method misaligned.
		/// </summary>
		[DllImport(LibObjC, EntryPoint = "objc_msgSend")]
		static extern IntPtr send_int_ptr (IntPtr receiver, IntPtr selector);

		[DllImport(LibObjC, EntryPoint = "objc_msgSend")]
		static extern IntPtr send_int_ptr (IntPtr receiver, IntPtr selector, ulong ulong1);

		[DllImport(LibObjC, EntryPoint = "objc_msgSend")]
		static extern IntPtr send_int_ptr (IntPtr receiver, IntPtr selector, CGSize size);

		[DllImport(LibObjC, EntryPoint = "objc_msgSend")]
		public static extern IntPtr send_int_ptr (IntPtr receiver, IntPtr selector, IntPtr intPtr1);

		[DllImport(LibObjC, EntryPoint = "objc_msgSend")]
		static extern IntPtr send_int_ptr (IntPtr receiver, IntPtr selector, IntPtr intPtr1, int int1);

		[DllImport(LibObjC, EntryPoint = "objc_msgSend")]
		static extern IntPtr send_int_ptr (IntPtr receiver, IntPtr selector, IntPtr intPtr1, IntPtr intPtr2);

		[DllImport(LibObjC, EntryPoint = "objc_msgSend")]
		public static extern IntPtr send_int_ptr (IntPtr receiver, IntPtr selector, IntPtr intPtr1, IntPtr intPtr2, IntPtr intPtr3);

		[DllImport(LibObjC, EntryPoint = "objc_msgSend")]
		static extern IntPtr send_int_ptr (IntPtr receiver, IntPtr selector, IntPtr intPtr1, IntPtr intPtr2, IntPtr intPtr3,
		                                   IntPtr intPtr4, IntPtr intPtr5);

		[DllImport(LibObjC, EntryPoint = "objc_msgSend")]
		public static extern IntPtr send_int_ptr (IntPtr receiver, IntPtr selector, IntPtr p1, CGPoint p2);

		[DllImport(LibObjC, EntryPoint = "objc_msgSend")]
		static extern IntPtr send_int_ptr (IntPtr receiver, IntPtr selector, bool p1);

		[DllImport(LibObjC, EntryPoint = "objc_msgSend")]
		static extern IntPtr send_int_ptr (IntPtr receiver, IntPtr selector, CGPoint p1);

		[DllImport(LibObjC, EntryPoint = "objc_msgSend")]
		static extern IntPtr send_int_ptr (IntPtr receiver, IntPtr selector, CGRect rectangle1);

		[DllImport(LibObjC, EntryPoint = "objc_msgSend")]
		public static extern IntPtr send_int_ptr (IntPtr receiver, IntPtr selector, CGRect rectangle1, int int1,
		                                          int int2, bool bool1);

		[DllImport(LibObjC, EntryPoint = "objc_msgSend")]
		static extern IntPtr send_int_ptr (IntPtr receiver, IntPtr selector, uint uint1, IntPtr intPtr1,
		                                   IntPtr intPtr2, bool bool1);

		[DllImport(LibObjC, EntryPoint = "objc_msgSend")]
		static extern IntPtr send_int_ptr (IntPtr receiver, IntPtr selector, CGRect rectangle1, int int1,
		                                   IntPtr intPtr1, IntPtr intPtr2);

		[DllImport(LibObjC, EntryPoint = "objc_msgSend")]
		static extern IntPtr send_int_ptr (IntPtr receiver, IntPtr selector, IntPtr p1, int p2, int p3,
		                                   int p4, int p5, int p6, int p7,
		                                   IntPtr p8, AppKit.NSBitmapFormat p9,
		                                   int p10, int p11);

		[DllImport(LibObjC, EntryPoint = "objc_msgSend")]
		static extern bool send_bool (IntPtr receiver, IntPtr selector);

		[DllImport(LibObjC, EntryPoint = "objc_msgSend")]
		static extern bool send_bool (IntPtr receiver, IntPtr selector, IntPtr intPtr1);

		[DllImport(LibObjC, EntryPoint = "objc_msgSend")]
		public static extern bool send_bool (IntPtr receiver, IntPtr selector, int int1);

		[DllImport(LibObjC, EntryPoint = "objc_msgSend")]
		static extern void send_void (IntPtr receiver, IntPtr selector);

		[DllImport(LibObjC, EntryPoint = "objc_msgSend")]
		static extern void send_void (IntPtr receiver, IntPtr selector, uint uint1);

		[DllImport(LibObjC, EntryPoint = "objc_msgSend")]
		static extern void send_void (IntPtr receiver, IntPtr selector, IntPtr intPtr1);

		[DllImport(LibObjC, EntryPoint = "objc_msgSend")]
		static extern void send_void (IntPtr receiver, IntPtr selector, IntPtr intPtr1, int int1);

		[DllImport(LibObjC, EntryPoint = "objc_msgSend")]
		static extern void send_void (IntPtr receiver, IntPtr selector, IntPtr intPtr1, IntPtr intPtr2);

		[DllImport(LibObjC, EntryPoint = "objc_msgSend")]
		public static extern void send_void (IntPtr receiver, IntPtr selector, int int1);

		[DllImport(LibObjC, EntryPoint = "objc_msgSend")]
		static extern void send_void (IntPtr receiver, IntPtr selector, bool bool1);

		[DllImport(LibObjC, EntryPoint = "objc_msgSend")]
		public static extern void send_void (IntPtr receiver, IntPtr selector, CGPoint point1);

		[DllImport(LibObjC, EntryPoint = "objc_msgSend")]
		static extern void send_void (IntPtr receiver, IntPtr selector, CGRect rect1);

		[DllImport(LibObjC, EntryPoint = "objc_msgSend")]
		static extern void send_void (IntPtr receiver, IntPtr selector, CGRect rect1, bool bool1);

		[DllImport(LibObjC, EntryPoint = "objc_msgSend")]
		static extern void send_void (IntPtr receiver, IntPtr selector, CGRect rect1, IntPtr intPtr1);

		[DllImport(LibObjC, EntryPoint = "objc_msgSend")]
		public static extern int send_int (IntPtr receiver, IntPtr selector);

		[DllImport(LibObjC, EntryPoint = "objc_msgSend")]
		public static extern int send_int (IntPtr receiver, IntPtr selector, IntPtr intPtr1);
		
		[DllImport(LibObjC, EntryPoint = "objc_msgSend")]
		static extern uint send_uint (IntPtr receiver, IntPtr selector);

		[DllImport(LibObjC, EntryPoint = "objc_msgSend")]
		static extern ushort send_ushort (IntPtr receiver, IntPtr selector);

		/// <summary>
		/// On 32-bit x86 a float result comes back in the x87 register and must go through
		/// objc_msgSend_fpret. SendFloat picks this entry only when IntPtr.Size is 4.
		/// </summary>
		[DllImport(LibObjC, EntryPoint = "objc_msgSend_fpret")]
		static extern float send_float_i386 (IntPtr receiver, IntPtr selector);

		[DllImport(LibObjC, EntryPoint = "objc_msgSend")]
		static extern float send_float (IntPtr receiver, IntPtr selector);

		[DllImport(LibObjC, EntryPoint = "objc_msgSend")]
		static extern CGPoint send_point (IntPtr receiver, IntPtr selector);

		/// <summary>
		/// objc_msgSend_stret returns the struct through a hidden pointer passed ahead of the
		/// receiver, which is why the out parameter comes first.
		/// </summary>
		[DllImport(LibObjC, EntryPoint = "objc_msgSend_stret")]
		static extern void send_rect (out CGRect retval, IntPtr receiver, IntPtr selector);

		[DllImport(LibObjC, EntryPoint = "objc_msgSend_stret")]
		static extern void send_rect (out CGRect retval, IntPtr receiver, IntPtr selector, CGRect rect1);
	#endregion

		#region ICocoaInterface Members

		IntPtr ICocoaInterface.GetSelector (string name)
		{
			return get_selector (name);
		}

		/// <summary>
		/// objc_getClass gives a zero handle for an unknown name, and that is turned into an
		/// ArgumentException here instead of a zero pointer being handed back.
		/// </summary>
		IntPtr ICocoaInterface.GetClass (string name)
		{
			IntPtr result = get_class (name);
			if (result == IntPtr.Zero)
				throw new ArgumentException ("Unknown class: " + name);
			return result;
		}

		/// <summary>
		/// Each coordinate passes through float before it is stored, so values are rounded to
		/// single precision. The other converters below do the same.
		/// </summary>
		private NSPoint ToNSPoint (CGPoint cgPoint)
		{
			return new NSPoint () { X = (NSFloat)(float)cgPoint.X, Y = (NSFloat)(float)cgPoint.Y };
		}

		private NSRect ToNSRect (CGRect r)
		{
			NSRect nsR = new NSRect ();
			nsR.Location.X = (NSFloat)(float)r.X;
			nsR.Location.Y = (NSFloat)(float)r.Y;
			nsR.Size.Width = (NSFloat)(float)r.Width;
			nsR.Size.Height = (NSFloat)(float)r.Height;
			return nsR;
		}

		private CGRect ToCGRect (NSRect r)
		{
			return new CGRect () { X = (nfloat)(float)r.X, Y = (nfloat)(float)r.Y, Width = (nfloat)(float)r.Width, Height = (nfloat)(float)r.Height };
		}

		private CGPoint ToCGPoint (NSPoint p)
		{
			return new CGPoint () { X = (nfloat)(float)p.X, Y = (nfloat)(float)p.Y };
		}

		private CGSize ToCGSize (NSSize size)
		{
			return new CGSize () { Width = (nfloat)(float)size.Width, Height = (nfloat)(float)size.Height };
		}

		IntPtr ICocoaInterface.SendIntPtr (IntPtr receiver, IntPtr selector)
		{
			return send_int_ptr (receiver, selector);
		}

		IntPtr ICocoaInterface.SendIntPtr (IntPtr receiver, IntPtr selector, ulong ulong1)
		{
			return send_int_ptr (receiver, selector, ulong1);
		}

		/// <summary>
		/// The OpenTK size is converted to CGSize so that it is marshalled with the struct layout
		/// the CoreGraphics-typed extern expects.
		/// </summary>
		IntPtr ICocoaInterface.SendIntPtr (IntPtr receiver, IntPtr selector, NSSize size)
		{
			return send_int_ptr (receiver, selector, ToCGSize (size));
		}

		IntPtr ICocoaInterface.SendIntPtr (IntPtr receiver, IntPtr selector, IntPtr intPtr1)
		{
			return send_int_ptr (receiver, selector, intPtr1);
		}

		IntPtr ICocoaInterface.SendIntPtr (IntPtr receiver, IntPtr selector, IntPtr intPtr1, int int1)
		{
			return send_int_ptr (receiver, selector, intPtr1, int1);
		}

		IntPtr ICocoaInterface.SendIntPtr (IntPtr receiver, IntPtr selector, IntPtr intPtr1, IntPtr intPtr2)
		{
			return send_int_ptr (receiver, selector, intPtr1, intPtr2);
		}

		IntPtr ICocoaInterface.SendIntPtr (IntPtr receiver, IntPtr selector, IntPtr intPtr1, IntPtr intPtr2, IntPtr intPtr3)
		{
			return send_int_ptr (receiver, selector, intPtr1, intPtr2, intPtr3);
		}

		IntPtr ICocoaInterface.SendIntPtr (IntPtr receiver, IntPtr selector, IntPtr intPtr1, IntPtr intPtr2, IntPtr intPtr3,
		                                   IntPtr intPtr4, IntPtr intPtr5)
		{
			return send_int_ptr (receiver, selector, intPtr1, intPtr2, intPtr3, intPtr4, intPtr5);
		}

		IntPtr ICocoaInterface.SendIntPtr (IntPtr receiver, IntPtr selector, IntPtr p1, NSPoint p2)
		{
			return send_int_ptr (receiver, selector, p1, ToCGPoint (p2));
		}

		IntPtr ICocoaInterface.SendIntPtr (IntPtr receiver, IntPtr selector, bool p1)
		{
			return send_int_ptr (receiver, selector, p1);
		}

		IntPtr ICocoaInterface.SendIntPtr (IntPtr receiver, IntPtr selector, NSPoint p1)
		{
			return send_int_ptr (receiver, selector, ToCGPoint (p1));
		}

		IntPtr ICocoaInterface.SendIntPtr (IntPtr receiver, IntPtr selector, NSRect rectangle1)
		{
			return send_int_ptr (receiver, selector, ToCGRect (rectangle1));
		}

		IntPtr ICocoaInterface.SendIntPtr (IntPtr receiver, IntPtr selector, NSRect rectangle1, int int1, int int2, bool bool1)
		{
			return send_int_ptr (receiver, selector, ToCGRect (rectangle1), int1, int2, bool1);
		}

		IntPtr ICocoaInterface.SendIntPtr (IntPtr receiver, IntPtr selector, uint uint1, IntPtr intPtr1, IntPtr intPtr2, bool bool1)
		{
			return send_int_ptr (receiver, selector, uint1, intPtr1, intPtr2, bool1);
		}

		IntPtr ICocoaInterface.SendIntPtr (IntPtr receiver, IntPtr selector, NSRect rectangle1, int int1, IntPtr intPtr1, IntPtr intPtr2)
		{
			return send_int_ptr (receiver, selector, ToCGRect (rectangle1), int1, intPtr1, intPtr2);
		}

		IntPtr ICocoaInterface.SendIntPtr (IntPtr receiver, IntPtr selector, IntPtr p1,
		                                   int p2, int p3,
		                                   int p4, int p5,
		                                   int p6, int p7,
		                                   IntPtr p8, OpenTK.Platform.MacOS.NSBitmapFormat p9,
		                                   int p10, int p11)
		{
			// The OpenTK bitmap format is cast to AppKit's enum, which reuses its numeric value
			// unchanged.
			return send_int_ptr (receiver, selector, p1, p2, p3, p4, p5, p6, p7, p8, (AppKit.NSBitmapFormat)p9, p10, p11);
		}

		bool ICocoaInterface.SendBool (IntPtr receiver, IntPtr selector)
		{
			return send_bool (receiver, selector);
		}

		bool ICocoaInterface.SendBool (IntPtr receiver, IntPtr selector, IntPtr intPtr1)
		{
			return send_bool (receiver, selector, intPtr1);
		}

		bool ICocoaInterface.SendBool (IntPtr receiver, IntPtr selector, int int1)
		{
			return send_bool (receiver, selector, int1);
		}

		void ICocoaInterface.SendVoid (IntPtr receiver, IntPtr selector)
		{
			send_void (receiver, selector);
		}

		void ICocoaInterface.SendVoid (IntPtr receiver, IntPtr selector, uint uint1)
		{
			send_void (receiver, selector, uint1);
		}

		void ICocoaInterface.SendVoid (IntPtr receiver, IntPtr selector, IntPtr intPtr1)
		{
			send_void (receiver, selector, intPtr1);
		}

		void ICocoaInterface.SendVoid (IntPtr receiver, IntPtr selector, IntPtr intPtr1, int int1)
		{
			send_void (receiver, selector, intPtr1, int1);
		}

		void ICocoaInterface.SendVoid (IntPtr receiver, IntPtr selector, IntPtr intPtr1, IntPtr intPtr2)
		{
			send_void (receiver, selector, intPtr1, intPtr2);
		}

		void ICocoaInterface.SendVoid (IntPtr receiver, IntPtr selector, int int1)
		{
			send_void (receiver, selector, int1);
		}

		void ICocoaInterface.SendVoid (IntPtr receiver, IntPtr selector, bool bool1)
		{
			send_void (receiver, selector, bool1);
		}

		void ICocoaInterface.SendVoid (IntPtr receiver, IntPtr selector, NSPoint point1)
		{
			send_void (receiver, selector, ToCGPoint (point1));
		}

		void ICocoaInterface.SendVoid (IntPtr receiver, IntPtr selector, NSRect rect1)
		{
			send_void (receiver, selector, ToCGRect (rect1));
		}

		void ICocoaInterface.SendVoid (IntPtr receiver, IntPtr selector, NSRect rect1, bool bool1)
		{
			send_void (receiver, selector, ToCGRect (rect1), bool1);
		}

		void ICocoaInterface.SendVoid (IntPtr receiver, IntPtr selector, NSRect rect1, IntPtr intPtr1)
		{
			send_void (receiver, selector, ToCGRect (rect1), intPtr1);
		}

		int ICocoaInterface.SendInt (IntPtr receiver, IntPtr selector)
		{
			return send_int (receiver, selector);
		}

		int ICocoaInterface.SendInt (IntPtr receiver, IntPtr selector, IntPtr intPtr1)
		{
			return send_int (receiver, selector, intPtr1);
		}

		uint ICocoaInterface.SendUint (IntPtr receiver, IntPtr selector)
		{
			return send_uint (receiver, selector);
		}

		ushort ICocoaInterface.SendUshort (IntPtr receiver, IntPtr selector)
		{
			return send_ushort (receiver, selector);
		}

		float ICocoaInterface.SendFloat (IntPtr receiver, IntPtr selector)
		{
			// A pointer size of 4 means a 32-bit process, which needs the fpret entry point for
			// float returns. Every other process uses plain objc_msgSend.
			if (IntPtr.Size == 4)
				return send_float_i386 (receiver, selector);
			return send_float (receiver, selector);
		}

		NSPoint ICocoaInterface.SendPoint (IntPtr receiver, IntPtr selector)
		{
			return ToNSPoint (send_point (receiver, selector));
		}

		NSRect ICocoaInterface.SendRect (IntPtr receiver, IntPtr selector)
		{
			CGRect ret;
			// The struct result is filled through the out parameter and then converted back to
			// OpenTK's NSRect.
			send_rect (out ret, receiver, selector);
			return ToNSRect (ret);
		}

		NSRect ICocoaInterface.SendRect (IntPtr receiver, IntPtr selector, NSRect rect1)
		{
			CGRect ret;
			send_rect (out ret, receiver, selector, ToCGRect (rect1));
			return ToNSRect (ret);
		}

		void ICocoaInterface.SendRect (out NSRect retval, IntPtr receiver, IntPtr selector, NSRect rect1)
		{
			CGRect ret;
			send_rect (out ret, receiver, selector, ToCGRect (rect1));
			retval = ToNSRect (ret);
		}

		/// <summary>
		/// Events that have precise deltas report them in their own units, so only those are
		/// multiplied by scaleFactor. Line-based deltas pass through unscaled. For example,
		/// ScrollingDeltaX 3.5 with scaleFactor 0.1 gives 0.35, while a coarse DeltaX of 1 stays 1.
		/// </summary>
		NSPoint ICocoaInterface.SendMouseScrollDelta (IntPtr receiver, float scaleFactor)
		{
			NSEvent nse = (NSEvent)Runtime.GetNSObject (receiver);
			NSPoint delta = new NSPoint ();
			if (nse.HasPreciseScrollingDeltas) {
				delta.X = (NSFloat)((float)nse.ScrollingDeltaX * scaleFactor);
				delta.Y = (NSFloat)((float)nse.ScrollingDeltaY * scaleFactor);
			} else {
				delta.X = (NSFloat)(float)nse.DeltaX;
				delta.Y = (NSFloat)(float)nse.DeltaY;
			}
			return delta;
		}

		/// <summary>
		/// Returns the magnification for PINCH and the rotation for ROTATE, both read from the
		/// wrapped NSEvent. Any other gesture type throws ArgumentException.
		/// </summary>
		double ICocoaInterface.GetGestureEventPinch (eGestureType type, IntPtr receiver)
		{
			NSEvent nse = (NSEvent)Runtime.GetNSObject (receiver);

			if (type == eGestureType.PINCH)
				return nse.Magnification;
			else if (type == eGestureType.ROTATE)
				return nse.Rotation;
			else
				throw new ArgumentException ("type");
		}

		/// <summary>
		/// The NSString copies the UTF-8 text, so the buffer is freed after the call.
		/// </summary>
		IntPtr to_ns_string (string str)
		{
			IntPtr utf8 = Marshal.StringToCoTaskMemUTF8 (str);
			try {
				// The string is built with alloc followed by initWithUTF8String:, so under Cocoa's
				// naming rules the caller owns the returned reference. The UTF-8 buffer is only
				// read during the init call.
				return send_int_ptr (send_int_ptr (get_class ("NSString"), selAlloc), selInitWithUTF8String, utf8);
			} finally {
				Marshal.FreeCoTaskMem (utf8);
			}
		}

		IntPtr ICocoaInterface.ToNSString (string str)
		{
			return to_ns_string (str);
		}

		string ICocoaInterface.FromNSString (IntPtr handle)
		{
			// UTF8String returns a C string pointer, and PtrToStringAuto copies it into a new
			// managed string.
			return Marshal.PtrToStringAuto (send_int_ptr (handle, selUTF8String));
		}

		string ICocoaInterface.FilePathFromNSURL (IntPtr _handle)
		{
			// fileSystemRepresentation gives the URL's path as a C string, which is copied into a
			// managed string the same way as in FromNSString.
			return Marshal.PtrToStringAuto (send_int_ptr (_handle, selFileSystemRepresentation));
		}

		/// <summary>
		/// fileURLWithPath: makes a file URL of the path, percent-encoding what a URL can't hold.
		/// </summary>
		IntPtr ICocoaInterface.FilePathToNSURL (string _filepath)
		{
			// The path is first turned into an NSString by to_ns_string, then passed to the NSURL
			// class method, whose result is returned as is.
			return send_int_ptr (get_class ("NSURL"), 
			                     selFileURLWithPath, to_ns_string(_filepath));
		}

		IntPtr ICocoaInterface.ToNSArray (IntPtr[] _array)
		{
			// Convert the IntPtr array to unmanaged memory block
			int arrayLength = _array.Length;
			// The buffer holds one pointer-sized slot per element. For example, 3 handles in a
			// 64-bit process need 24 bytes.
			IntPtr unmanagedArray = Marshal.AllocHGlobal (arrayLength * IntPtr.Size);
			IntPtr nsArray = IntPtr.Zero;

			try {
				for (int j = 0; j < arrayLength; j++) {
					// Each handle is written at offset j times the pointer size, giving the
					// contiguous C array that arrayWithObjects:count: reads.
					Marshal.WriteIntPtr (unmanagedArray, j * IntPtr.Size, _array [j]);
				}
				// arrayWithObjects:count: copies the pointers into the new NSArray, so the buffer
				// can be freed right after the call. If the call throws, nsArray stays zero.
				nsArray = send_int_ptr (get_class ("NSArray"), selArrayWithObjects, unmanagedArray, arrayLength);
			} finally {
				Marshal.FreeHGlobal (unmanagedArray);
			}
			return nsArray;
		}
	    
		/// <summary>
		/// Null when the clipboard holds no image.
		/// </summary>
		public EvdaRenImage GetImageFromClipboard()
		{
			int width, height;
			byte[] bitmapData = null;

			// The check is done before an NSImage is built, so a pasteboard without image data
			// returns null without creating an image.
			if (!NSImage.CanInitWithPasteboard (NSPasteboard.GeneralPasteboard))
				return null;
			using (NSImage nsImage = new NSImage(NSPasteboard.GeneralPasteboard))
			{
				// The CGImage gives a drawable bitmap form of the pasteboard image. A null here
				// also means there is no usable image.
				using (CGImage cgImage = nsImage.CGImage)
				{
					if (cgImage == null)
						return null;
					// The dimensions come from the NSImage size, truncated to whole numbers. The
					// bitmap is then allocated and drawn at exactly this size.
					width = (int)nsImage.Size.Width;
					height = (int)nsImage.Size.Height;

					// The context is drawn as 32-bit RGBA, 8 bits a component, whatever the source
					// image's depth. For example, a 100×50 image gives 4 bytes per pixel, 400 bytes
					// per row and 20000 bytes in all.
					nint bytesPerPixel = 4;
					nint bytesPerRow = bytesPerPixel * width;

					bitmapData = new byte[bytesPerRow * height];

					using (var colorSpace = CGColorSpace.CreateDeviceRGB())
					{
						nint bitsPerComponent = 8;

						// PremultipliedLast with ByteOrder32Big puts each pixel in memory as R, G,
						// B, A, with the colour components already multiplied by alpha.
						var flags = CGBitmapFlags.PremultipliedLast | CGBitmapFlags.ByteOrder32Big;

						using (var context = new CGBitmapContext(
							bitmapData, width, height, bitsPerComponent, bytesPerRow, colorSpace, flags))
						{
							// Drawing into the full rectangle scales the image to fill the buffer,
							// so bitmapData holds the pixels once the context is disposed.
							context.DrawImage(new CGRect(0, 0, width, height), cgImage);
						}
					}
				}
			}
			//
			// ...flip R and B channels.
			//
			int pixelCount = width * height;

			// After the swap each pixel is stored as B, G, R, A. For example, bytes 10, 20, 30,
			// 255 become 30, 20, 10, 255. Green and alpha stay where they are.
			for (int i = 0; i < pixelCount; i++)
			{
				//
				// Each pixel is 4 bytes, R-G-B-A
				int pixelIndex = i * 4;
				//
				// Essentially, do a swap:

				int blueIndex = pixelIndex + 2; // Skip R and G to reach B.

				// temp = R
				// R = B
				// B = temp

				byte storedValue = bitmapData[pixelIndex];
				
				bitmapData[pixelIndex] = bitmapData[blueIndex];
				bitmapData[blueIndex] = storedValue;
			}

			// Then just pass the values to make a EvdaRenImage.
			return new EvdaRenImage(width, height, bitmapData);
		}
		
		/// <summary>
		/// The handle is wrapped as a managed NSImage and written to the general pasteboard as its
		/// only object.
		/// </summary>
		public void SetClipboardImage(IntPtr nsImage)
		{
			NSPasteboard nsPasteboard = NSPasteboard.GeneralPasteboard;
			// Clearing the pasteboard drops whatever it held and prepares it for writing, which
			// AppKit expects before WriteObjects.
			nsPasteboard.ClearContents();
			nsPasteboard.WriteObjects(new NSImage[] {(NSImage)Runtime.GetNSObject (nsImage)});
		}
		#endregion

		public int GetDPI()
		{
			// The backing scale factor is multiplied by a 96-DPI base and truncated. For example,
			// a factor of 2.0 gives 192 and a factor of 1.0 gives 96.
			return (int)(NSScreen.MainScreen.BackingScaleFactor * 96);
		}
	}
}
