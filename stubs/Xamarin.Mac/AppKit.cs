// Stand-in for macOS's AppKit (Xamarin.Mac): the members that src/ and stubs/OpenTK call. The host is
// played on the console: its events are lines on standard input, its effects lines on standard output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using System.Xml.Linq;
using CoreGraphics;
using Foundation;

[assembly: InternalsVisibleTo ("OpenTK")]

namespace AppKit
{
	public enum NSApplicationTerminateReply
	{
		Cancel,
		Now
	}

	public enum NSApplicationActivationPolicy
	{
		Regular
	}

	[Flags]
	public enum NSEventModifierMask : ulong
	{
		ShiftKeyMask = 1 << 17,
		ControlKeyMask = 1 << 18,
		AlternateKeyMask = 1 << 19,
		CommandKeyMask = 1 << 20
	}

	public enum NSBitmapFormat
	{
	}

	public class NSApplicationDelegate : NSObject
	{
		public virtual void WillFinishLaunching (NSNotification _notification)
		{
		}

		public virtual void DidFinishLaunching (NSNotification _notification)
		{
		}

		public virtual bool OpenFile (NSApplication _sender, string _filename)
		{
			return false;
		}

		public virtual NSApplicationTerminateReply ApplicationShouldTerminate (NSApplication _sender)
		{
			return NSApplicationTerminateReply.Now;
		}

		public virtual void WillTerminate (NSNotification _notification)
		{
		}
	}

	public class NSApplication : NSObject
	{
		public static NSApplication SharedApplication = new NSApplication ();

		public NSApplicationDelegate Delegate;
		public NSMenu MainMenu, HelpMenu;
		public NSWindow KeyWindow;
		internal List<NSWindow> Windows = new List<NSWindow> ();
		internal bool Hidden;

		const string Modifiers = "⌃⌥⇧⌘";
		static readonly NSEventModifierMask[] Masks = { NSEventModifierMask.ControlKeyMask, NSEventModifierMask.AlternateKeyMask, NSEventModifierMask.ShiftKeyMask, NSEventModifierMask.CommandKeyMask };

		// /usr/lib/libobjc.dylib is the stand-in built from objc.c, beside the assemblies.
		public static void Init ()
		{
			AssemblyLoadContext.Default.ResolvingUnmanagedDll += (Assembly _assembly, string _name) =>
				_name == "/usr/lib/libobjc.dylib" ? NativeLibrary.Load (Path.Combine (Path.GetDirectoryName (typeof (NSApplication).Assembly.Location), "libobjc.so")) : IntPtr.Zero;
		}

		public static void Main (string[] _args)
		{
			NSApplication app = SharedApplication;
			XElement nib = XElement.Load (Path.Combine (AppContext.BaseDirectory, NSBundle.MainBundle.InfoDictionary.ObjectForKey (new NSString ("NSMainNibFile")) + ".xib"));
			foreach (XElement element in nib.Descendants ()) {
				string name = (string)element.Attribute ("customClass");
				if (element.Name == "menu" && (string)element.Attribute ("systemMenu") == "main") {
					app.MainMenu = new NSMenu ((string)element.Attribute ("title"));
				} else if (name != null) {
					Type type = Assembly.GetEntryAssembly ().GetTypes ().FirstOrDefault (t => t.GetCustomAttribute<RegisterAttribute> ()?.Name == name);
					if (type != null) {
						app.Delegate = (NSApplicationDelegate)Activator.CreateInstance (type);
					}
				}
			}
			// This stub passes null notifications to the delegate; AppKit passes an
			// NSNotification.
			app.Delegate.WillFinishLaunching (null);
			foreach (string arg in _args.Where (a => !a.StartsWith ("-"))) {
				if (!app.Delegate.OpenFile (app, arg)) {
					Console.WriteLine ("[host] cannot open \"{0}\"", arg);
				}
			}
			app.Delegate.DidFinishLaunching (null);
			while (true) {
				app.ProcessEvent ();
			}
		}

		public void Terminate (NSObject _sender)
		{
			if (Delegate.ApplicationShouldTerminate (this) == NSApplicationTerminateReply.Cancel) {
				Console.WriteLine ("[host] terminate cancelled");
				return;
			}
			Delegate.WillTerminate (null);
			Console.WriteLine ("[host] terminated");
			Environment.Exit (0);
		}

		public void Hide (NSObject _sender)
		{
			Hidden = true;
			KeyWindow = null;
			Console.WriteLine ("[host] hide");
		}

		/// <summary>
		/// Only prints here; AppKit hides the other running applications.
		/// </summary>
		public void HideOtherApplications (NSObject _sender)
		{
			Console.WriteLine ("[host] hide others");
		}

		public void UnhideAllApplications (NSObject _sender)
		{
			Hidden = false;
			Console.WriteLine ("[host] unhide all");
		}

		public void MiniaturizeAll (NSObject _sender)
		{
			foreach (NSWindow window in Windows) {
				window.IsMiniaturized = true;
			}
			KeyWindow = null;
			Console.WriteLine ("[host] miniaturize all");
		}

		// One host event: a line of standard input. End of input quits.
		internal void ProcessEvent ()
		{
			string line = Console.ReadLine () ?? "quit";
			string verb = line.Split (' ') [0], rest = line.Substring (verb.Length).Trim ();
			switch (verb) {
				case "menu":
					Console.WriteLine ("[host] main menu");
					foreach (NSMenuItem item in MainMenu.Items) {
						Open (item.Submenu);
						Print (item, 0);
						Close (item.Submenu);
					}
					break;
				case "click":
					Click (rest);
					break;
				case "key":
					string modifiers = new string (rest.TakeWhile (c => Modifiers.IndexOf (c) >= 0).ToArray ());
					string keys = new string (Modifiers.Where (m => modifiers.IndexOf (m) >= 0).ToArray ()) + rest.Substring (modifiers.Length).ToUpperInvariant ();
					NSMenuItem match = Items (MainMenu).FirstOrDefault (i => i.Enabled && KeyText (i) == keys);
					if (match == null) {
						Console.WriteLine ("[host] no item for {0}", rest);
					} else {
						match.Activate ();
					}
					break;
				case "focus":
					NSWindow window = Windows.Find (w => w.Title == rest);
					if (window != null) {
						Hidden = false;
						window.MakeKeyAndOrderFront (this);
					}
					break;
				case "fullscreen":
					KeyWindow?.ToggleFullScreen (this);
					break;
				case "quit":
					Terminate (this);
					break;
			}
		}

		void Click (string _path)
		{
			NSMenu menu = MainMenu;
			NSMenuItem item = null;
			List<NSMenu> opened = new List<NSMenu> ();
			foreach (string title in _path.Split ('/')) {
				if (item != null) {
					menu = item.Submenu;
					if (menu == null) {
						item = null;
						break;
					}
					Open (menu);
					opened.Insert (0, menu);
				}
				item = menu.Items.Find (i => i.Title == title);
				if (item == null) {
					break;
				}
			}
			bool enabled = item != null && item.Enabled;
			opened.ForEach (Close);
			if (item == null) {
				Console.WriteLine ("[host] no menu item \"{0}\"", _path);
			} else if (!enabled) {
				Console.WriteLine ("[host] \"{0}\" is disabled", item.Title);
			} else {
				item.Activate ();
			}
		}

		static void Open (NSMenu _menu)
		{
			_menu?.Delegate?.MenuWillOpen (_menu);
		}

		static void Close (NSMenu _menu)
		{
			_menu?.Delegate?.MenuDidClose (_menu);
		}

		static IEnumerable<NSMenuItem> Items (NSMenu _menu)
		{
			return _menu.Items.SelectMany (i => i.Submenu == null ? new[] { i } : new[] { i }.Concat (Items (i.Submenu)));
		}

		static void Print (NSMenuItem _item, int _level)
		{
			string indent = new string (' ', 2 * _level), key = KeyText (_item);
			if (_item.IsSeparatorItem) {
				Console.WriteLine (indent + "-----");
				return;
			}
			Console.WriteLine (indent + _item.Title + (key == "" ? "" : "  " + key) + (_item.Enabled ? "" : " (disabled)"));
			foreach (NSMenuItem item in _item.Submenu?.Items ?? new List<NSMenuItem> ()) {
				Print (item, _level + 1);
			}
		}

		// Modifiers in the order ⌃⌥⇧⌘, then the key upper-cased, \uF704…\uF70F as F1…F12.
		static string KeyText (NSMenuItem _item)
		{
			string key = _item.KeyEquivalent, text = "";
			if (key == "") {
				return "";
			}
			for (int i = 0; i < Masks.Length; i++) {
				if ((_item.KeyEquivalentModifierMask & Masks [i]) != 0) {
					text += Modifiers [i];
				}
			}
			return text + (key [0] >= '\uF704' && key [0] <= '\uF70F' ? "F" + (key [0] - 0xF703) : key.ToUpperInvariant ());
		}
	}

	public class NSMenu : NSObject
	{
		public string Title;
		/// <summary>
		/// This stub never reads AutoEnablesItems, so Enabled always decides. In AppKit, while it
		/// is true, item validation sets the enabled state and Enabled has no effect.
		/// </summary>
		public bool AutoEnablesItems = true;
		public NSMenuDelegate Delegate;
		/// <summary>
		/// A fixed value here; AppKit reports the menu bar's actual height.
		/// </summary>
		public nfloat MenuBarHeight = 22;
		internal List<NSMenuItem> Items = new List<NSMenuItem> ();

		public NSMenu (string _title = "")
		{
			Title = _title;
		}

		public nint Count => Items.Count;

		public void AddItem (NSMenuItem _item)
		{
			Items.Add (_item);
		}

		public NSMenuItem ItemAt (nint _index)
		{
			return Items [(int)_index];
		}

		public void RemoveItemAt (nint _index)
		{
			Items.RemoveAt ((int)_index);
		}

		public void SetSubmenu (NSMenu _menu, NSMenuItem _item)
		{
			_item.Submenu = _menu;
		}
	}

	public class NSMenuItem : NSObject
	{
		public string Title;
		public bool Enabled = true;
		public NSMenu Submenu;
		public string KeyEquivalent = "";
		public NSEventModifierMask KeyEquivalentModifierMask;
		readonly EventHandler m_activated;

		public NSMenuItem (string _title, EventHandler _activated = null)
		{
			Title = _title;
			m_activated = _activated;
		}

		/// <summary>
		/// Here any item whose Title is null counts as a separator; in AppKit only the separator
		/// item itself does.
		/// </summary>
		public static NSMenuItem SeparatorItem => new NSMenuItem (null);

		public bool IsSeparatorItem => Title == null;

		internal void Activate ()
		{
			m_activated?.Invoke (this, EventArgs.Empty);
		}
	}

	public class NSMenuDelegate : NSObject
	{
		public virtual void MenuWillOpen (NSMenu _menu)
		{
		}

		public virtual void MenuDidClose (NSMenu _menu)
		{
		}

		public virtual void MenuWillHighlightItem (NSMenu _menu, NSMenuItem _item)
		{
		}
	}

	public class NSWindow : NSObject
	{
		public static bool AllowsAutomaticWindowTabbing = true;

		public string Title;
		public bool IsMiniaturized;
		bool m_fullScreen;

		public event EventHandler DidBecomeKey, DidEnterFullScreen, DidExitFullScreen;

		public NSWindow (string _title, int _width, int _height)
		{
			Title = _title;
			NSApplication.SharedApplication.Windows.Add (this);
			Console.WriteLine ("[host] window \"{0}\" {1}x{2}", _title, _width, _height);
		}

		public void MakeKeyAndOrderFront (NSObject _sender)
		{
			IsMiniaturized = false;
			NSApplication.SharedApplication.KeyWindow = this;
			// Fires DidBecomeKey on every call here, even for a window that is already key; AppKit
			// posts it only when a window becomes key.
			DidBecomeKey?.Invoke (this, EventArgs.Empty);
		}

		public void OrderFrontRegardless ()
		{
			Console.WriteLine ("[host] order front \"{0}\"", Title);
		}

		public void ToggleFullScreen (NSObject _sender)
		{
			// Both events fire at once here with no Will events before them; in AppKit they follow
			// the full-screen transition.
			m_fullScreen = !m_fullScreen;
			(m_fullScreen ? DidEnterFullScreen : DidExitFullScreen)?.Invoke (this, EventArgs.Empty);
		}

		public void Close ()
		{
			// Unlike AppKit, this stub sends no close notifications, and no other window becomes
			// key.
			NSApplication.SharedApplication.Windows.Remove (this);
			if (NSApplication.SharedApplication.KeyWindow == this) {
				NSApplication.SharedApplication.KeyWindow = null;
			}
		}
	}

	public class NSScreen : NSObject
	{
		public static NSScreen MainScreen = new NSScreen ();

		/// <summary>
		/// Fixed values here; AppKit reports the actual screen.
		/// </summary>
		public CGRect VisibleFrame => new CGRect (0, 0, 1440, 877);
		public nfloat BackingScaleFactor => 2;
	}

	public class NSRunningApplication : NSObject
	{
		public NSApplicationActivationPolicy ActivationPolicy => NSApplicationActivationPolicy.Regular;
		public bool Hidden => NSApplication.SharedApplication.Hidden;
	}

	public class NSWorkspace : NSObject
	{
		public static NSWorkspace SharedWorkspace = new NSWorkspace ();

		/// <summary>
		/// Always one application here; AppKit lists every running application.
		/// </summary>
		public NSRunningApplication[] RunningApplications => new[] { new NSRunningApplication () };
	}

	public class NSPasteboard : NSObject
	{
		public static NSPasteboard GeneralPasteboard = new NSPasteboard ();

		internal NSObject[] Items = new NSObject[0];

		public void ClearContents ()
		{
			Items = new NSObject[0];
		}

		public bool WriteObjects (NSObject[] _objects)
		{
			Items = _objects;
			return true;
		}
	}

	public class NSImage : NSObject
	{
		public CGImage CGImage { get; }
		public CGSize Size { get; }

		public NSImage (CGImage _image, CGSize _size)
		{
			CGImage = _image;
			Size = _size;
		}

		public static bool CanInitWithPasteboard (NSPasteboard _pasteboard)
		{
			return _pasteboard.Items.OfType<NSImage> ().Any ();
		}

		// The first image on the pasteboard.
		public NSImage (NSPasteboard _pasteboard)
		{
			NSImage image = _pasteboard.Items.OfType<NSImage> ().First ();
			CGImage = image.CGImage;
			Size = image.Size;
		}
	}

	// Scroll and gesture values, settable so that a test can make an event.
	public class NSEvent : NSObject
	{
		public bool HasPreciseScrollingDeltas;
		public nfloat ScrollingDeltaX, ScrollingDeltaY, DeltaX, DeltaY, Magnification;
		public float Rotation;
	}
}
