/*
 * Tests the macOS host in-process: the AppDelegate tests build IDE menus and throw WindowManager's
 * menu-updated and pre-process events, then read back the native NSApplication main menu. The
 * Cocoa tests install SolbeTec.Cocoa as OpenTK's shared Cocoa implementation and call it directly.
 * They cover selectors, strings, URLs, arrays, scroll and gesture events, clipboard images and
 * DPI. Both classes use static constructors for one-time setup that every test in the class
 * shares.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;
using OpenTK.Platform.MacOS;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using Xunit;

namespace SolbeTec.Tests
{
	/// <summary>
	/// AppDelegate as the host makes it, with the IDE core.
	/// </summary>
	public class AppDelegateTests
	{
		static AppDelegateTests ()
		{
			// Runs once, before any test in this class; the instance is not kept, so the tests
			// depend only on what constructing it leaves behind.
			new AppDelegate ();
		}

		[Fact]
		public void ShortcutsTakeTheSymbolWordAndFunctionKeyFormsAndNotASecondKey ()
		{
			MenuBar menuBar = new MenuBar ();
			ContextMenu menu = menuBar.Add (new MenuBarEntry { LocalisedLabel = "IDEMenu_File" }).Menu;
			foreach (string shortcut in new[] { "⌥⌘H", "Command+,", "F1", "Ctrl+K+D" }) {
				menu.Add (new MenuEntry { Label = shortcut, KeyboardShortcut = shortcut });
			}
			// Every test throws both events in this order before reading the native menu.
			WindowManager.OnMenuUpdated.Throw (null, menuBar);
			WindowManager.OnPreProcess.Throw (TimeSpan.Zero);

			// The File entry added above is read at index 1 of the native main menu, not index 0.
			NSMenu file = NSApplication.SharedApplication.MainMenu.ItemAt (1).Submenu;
			Assert.Equal (("h", NSEventModifierMask.AlternateKeyMask | NSEventModifierMask.CommandKeyMask), (file.ItemAt (0).KeyEquivalent, file.ItemAt (0).KeyEquivalentModifierMask));
			Assert.Equal ((",", NSEventModifierMask.CommandKeyMask), (file.ItemAt (1).KeyEquivalent, file.ItemAt (1).KeyEquivalentModifierMask));
			// F1 becomes its function-key character with no modifier.
			Assert.Equal (("\uF704", (NSEventModifierMask)0), (file.ItemAt (2).KeyEquivalent, file.ItemAt (2).KeyEquivalentModifierMask));
			// A two-key chord like Ctrl+K+D is expected to get an empty key equivalent and no
			// modifiers.
			Assert.Equal (("", (NSEventModifierMask)0), (file.ItemAt (3).KeyEquivalent, file.ItemAt (3).KeyEquivalentModifierMask));
		}

		[Fact]
		public void RebuildingTheMenuHooksEachGadgetOnceAndItsNewItemFollowsIt ()
		{
			MenuBar menuBar = new MenuBar ();
			MenuEntry entry = menuBar.Add (new MenuBarEntry { LocalisedLabel = "IDEMenu_File" }).Menu.Add (new MenuEntry { Label = "entry" });
			for (int i = 0; i < 3; i++) {
				WindowManager.OnMenuUpdated.Throw (null, menuBar);
				WindowManager.OnPreProcess.Throw (TimeSpan.Zero);
			}
			// After three rebuilds, the entry's OnDeactivatedChange event must still hold exactly
			// one handler, read by reflection from its private list.
			Assert.Single ((IList)typeof (Event<FocusCallback>).GetField ("m_handlers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue (entry.OnDeactivatedChange));
			entry.Active = false;
			Assert.False (NSApplication.SharedApplication.MainMenu.ItemAt (1).Submenu.ItemAt (0).Enabled);
		}

		/// <summary>
		/// Kept out of line so the task local leaves scope here and the faulted Task is unreachable
		/// when the caller collects.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		static void LoseAFaultedTask ()
		{
			Task task = Task.Run (() => throw new InvalidOperationException ("lost task"));
			// Waits until the task has faulted, so its exception is stored before the task is
			// dropped.
			SpinWait.SpinUntil (() => task.IsCompleted);
		}

		[Fact]
		public void AnUnobservedTaskExceptionIsLoggedAndWritesCrashLog ()
		{
			// Clears any earlier log, so the assertion only sees text written by this run.
			File.Delete ("crash.log");
			LoseAFaultedTask ();
			// Collecting and running finalizers is what lets the runtime raise
			// TaskScheduler.UnobservedTaskException for the lost task.
			GC.Collect ();
			GC.WaitForPendingFinalizers ();
			Assert.Contains ("Exception message: lost task", File.ReadAllText ("crash.log"));
		}
	}

	/// <summary>
	/// Cocoa as the windowing library reaches it: through Cocoa.impl, after NSApplication.Init.
	/// </summary>
	public class CocoaTests
	{
		static readonly ICocoaInterface Impl;

		static CocoaTests ()
		{
			NSApplication.Init ();
			// Replaces OpenTK's static Cocoa implementation for the whole process;
			// NSApplication.Init runs first.
			OpenTK.Platform.MacOS.Cocoa.impl = new SolbeTec.Cocoa ();
			Impl = OpenTK.Platform.MacOS.Cocoa.impl;
		}

		[Fact]
		public void TheRuntimeGivesSelectorsAndClassesAndSendsMessages ()
		{
			Assert.Equal (Impl.GetSelector ("alloc"), Impl.GetSelector ("alloc"));
			Assert.Throws<ArgumentException> (() => Impl.GetClass ("NSWindow"));
			IntPtr array = Impl.SendIntPtr (Impl.GetClass ("NSArray"), Impl.GetSelector ("alloc"));
			// A freshly allocated NSArray reports a count of zero through SendInt.
			Assert.Equal (0, Impl.SendInt (array, Impl.GetSelector ("count")));
		}

		[Fact]
		public void StringsUrlsAndArraysComeBack ()
		{
			string text = "Spiel über die Straße ✓";
			Assert.Equal (text, Impl.FromNSString (Impl.ToNSString (text)));
			string path = "/Users/me/My Games/Jeu d'été.yyp";
			Assert.Equal (path, Impl.FilePathFromNSURL (Impl.FilePathToNSURL (path)));
			IntPtr[] items = { Impl.ToNSString ("a"), Impl.ToNSString ("b"), Impl.ToNSString ("c") };
			IntPtr array = Impl.ToNSArray (items);
			Assert.Equal (3, Impl.SendInt (array, Impl.GetSelector ("count")));
			for (ulong i = 0; i < 3; i++) {
				Assert.Equal (items [i], Impl.SendIntPtr (array, Impl.GetSelector ("objectAtIndex:"), i));
			}
		}

		[Fact]
		public void ScrollScalesOnlyPreciseDeltasAndGesturesGivePinchOrRotation ()
		{
			NSEvent precise = new NSEvent { HasPreciseScrollingDeltas = true, ScrollingDeltaX = 3, ScrollingDeltaY = -1.5f, DeltaX = 9 };
			// Precise deltas are multiplied by the factor: 3×2=6 and -1.5×2=-3, while DeltaX 9 is
			// ignored.
			NSPoint delta = Impl.SendMouseScrollDelta (precise.Handle, 2);
			Assert.Equal ((6.0, -3.0), ((double)delta.X, (double)delta.Y));
			NSEvent wheel = new NSEvent { ScrollingDeltaX = 9, DeltaX = 1, DeltaY = 2 };
			// Without precise deltas, DeltaX and DeltaY come back unscaled as (1, 2), and
			// ScrollingDeltaX is ignored.
			delta = Impl.SendMouseScrollDelta (wheel.Handle, 2);
			Assert.Equal ((1.0, 2.0), ((double)delta.X, (double)delta.Y));

			NSEvent gesture = new NSEvent { Magnification = 0.25f, Rotation = 30 };
			Assert.Equal (0.25, Impl.GetGestureEventPinch (eGestureType.PINCH, gesture.Handle));
			Assert.Equal (30, Impl.GetGestureEventPinch (eGestureType.ROTATE, gesture.Handle));
			// Any gesture type other than PINCH or ROTATE throws.
			Assert.Throws<ArgumentException> (() => Impl.GetGestureEventPinch ((eGestureType)2, gesture.Handle));
		}

		// Copies an image of these pixels and pastes it.
		static EvdaRenImage CopyAndPaste (byte[] _pixels, int _width, int _height, int _bitsPerComponent)
		{
			// Bytes per row is length divided by height: 16/2=8 gives 4 bytes per pixel at 8 bits,
			// 6/1=6 gives 3, and 8/1=8 gives one pixel of four 16-bit components.
			CGBitmapContext context = new CGBitmapContext (_pixels, _width, _height, _bitsPerComponent, _pixels.Length / _height, CGColorSpace.CreateDeviceRGB (), CGBitmapFlags.PremultipliedLast | CGBitmapFlags.ByteOrder32Big);
			Impl.SetClipboardImage (new NSImage (context.ToImage (), new CGSize (_width, _height)).Handle);
			return ((SolbeTec.Cocoa)Impl).GetImageFromClipboard ();
		}

		[Fact]
		public void AClipboardImageOfAnyDepthComesBackAsBGRAAndNoImageAsNull ()
		{
			EvdaRenImage image = CopyAndPaste (new byte[] { 1, 2, 3, 255, 4, 5, 6, 255, 7, 8, 9, 128, 10, 11, 12, 0 }, 2, 2, 8);
			Assert.Equal ((2, 2), (image.Width, image.Height));
			// Red and blue swap in each pixel (1,2,3 → 3,2,1), and alpha passes through unchanged,
			// even 128 and 0.
			Assert.Equal (new byte[] { 3, 2, 1, 255, 6, 5, 4, 255, 9, 8, 7, 128, 12, 11, 10, 0 }, image.Data);
			// Three-byte pixels come back with alpha 255 added.
			Assert.Equal (new byte[] { 3, 2, 1, 255, 6, 5, 4, 255 }, CopyAndPaste (new byte[] { 1, 2, 3, 4, 5, 6 }, 2, 1, 8).Data);
			// At 16 bits, the first byte of each component is what returns: 1,2,3,128 becomes
			// 3,2,1,128.
			Assert.Equal (new byte[] { 3, 2, 1, 128 }, CopyAndPaste (new byte[] { 1, 0, 2, 0, 3, 0, 128, 0 }, 1, 1, 16).Data);

			NSPasteboard.GeneralPasteboard.ClearContents ();
			Assert.Null (((SolbeTec.Cocoa)Impl).GetImageFromClipboard ());
			// An image built without a CGImage also yields null, as does an empty pasteboard.
			Impl.SetClipboardImage (new NSImage (null, new CGSize (2, 2)).Handle);
			Assert.Null (((SolbeTec.Cocoa)Impl).GetImageFromClipboard ());
		}

		[Fact]
		public void TheDPIIs96TimesTheBackingScale ()
		{
			// 96 × a backing scale of 2 = 192.
			Assert.Equal (192, ((SolbeTec.Cocoa)Impl).GetDPI ());
		}
	}
}
