// Stand-in for macOS's Foundation and ObjCRuntime (Xamarin.Mac): the members that src/ calls.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace Foundation
{
	[AttributeUsage (AttributeTargets.Class)]
	public class RegisterAttribute : Attribute
	{
		public string Name;

		public RegisterAttribute (string _name)
		{
			Name = _name;
		}
	}

	public class NSObject : IDisposable
	{
		static long m_lastHandle;
		internal static ConcurrentDictionary<IntPtr, NSObject> m_objects = new ConcurrentDictionary<IntPtr, NSObject> ();

		public IntPtr Handle { get; }

		public NSObject ()
		{
			Handle = (IntPtr)Interlocked.Increment (ref m_lastHandle);
			m_objects [Handle] = this;
		}

		public void Dispose ()
		{
		}
	}

	public class NSString : NSObject
	{
		readonly string m_text;

		public NSString (string _text)
		{
			m_text = _text;
		}

		public static implicit operator string (NSString _string)
		{
			return _string?.m_text;
		}

		public override string ToString ()
		{
			return m_text;
		}
	}

	public class NSArray : NSObject
	{
		readonly NSObject[] m_items;

		internal NSArray (NSObject[] _items)
		{
			m_items = _items;
		}

		public nuint Count => (nuint)m_items.Length;

		public T GetItem<T> (nuint _index) where T : NSObject
		{
			return m_items [_index] as T;
		}
	}

	public class NSDictionary : NSObject
	{
		internal Dictionary<string, NSObject> m_items = new Dictionary<string, NSObject> ();

		public NSObject ObjectForKey (NSString _key)
		{
			NSObject value;
			m_items.TryGetValue (_key, out value);
			return value;
		}
	}

	public class NSNotification : NSObject
	{
	}

	public class NSBundle : NSObject
	{
		public static NSBundle MainBundle = new NSBundle ();

		NSDictionary m_info;

		// Info.plist in the program's folder: dictionaries, arrays and strings.
		public NSDictionary InfoDictionary => m_info ??= (NSDictionary)Read (XElement.Load (Path.Combine (AppContext.BaseDirectory, "Info.plist")).Element ("dict"));

		static NSObject Read (XElement _element)
		{
			List<XElement> items = _element.Elements ().ToList ();
			switch (_element.Name.LocalName) {
				case "dict":
					NSDictionary dictionary = new NSDictionary ();
					for (int i = 0; i + 1 < items.Count; i += 2) {
						dictionary.m_items [items [i].Value] = Read (items [i + 1]);
					}
					return dictionary;
				case "array":
					return new NSArray (items.Select (Read).ToArray ());
				default:
					// Every other element, including integer, real and true/false, becomes an
					// NSString here, whereas Foundation reads numbers and booleans as NSNumber.
					return new NSString (_element.Value);
			}
		}
	}

	public class NSUserDefaults : NSObject
	{
		public static NSUserDefaults StandardUserDefaults = new NSUserDefaults ();

		readonly Dictionary<string, bool> m_values = new Dictionary<string, bool> ();

		/// <summary>
		/// Kept in memory only; NSUserDefaults stores values that persist between runs.
		/// </summary>
		public void SetBool (bool _value, string _key)
		{
			m_values [_key] = _value;
		}
	}

	public struct NSOperatingSystemVersion
	{
		public nint Major, Minor, PatchVersion;

		public NSOperatingSystemVersion (nint _major, nint _minor, nint _patchVersion)
		{
			Major = _major;
			Minor = _minor;
			PatchVersion = _patchVersion;
		}
	}

	public class NSProcessInfo : NSObject
	{
		public static NSProcessInfo ProcessInfo = new NSProcessInfo ();

		public string[] Arguments => Environment.GetCommandLineArgs ();

		/// <summary>
		/// Fixed here; Foundation reports the running system's version.
		/// </summary>
		public NSOperatingSystemVersion OperatingSystemVersion => new NSOperatingSystemVersion (10, 15, 7);

		public bool AutomaticTerminationSupportEnabled => false;

		public bool IsOperatingSystemAtLeastVersion (NSOperatingSystemVersion _version)
		{
			NSOperatingSystemVersion v = OperatingSystemVersion;
			return (v.Major, v.Minor, v.PatchVersion).CompareTo ((_version.Major, _version.Minor, _version.PatchVersion)) >= 0;
		}

		public void DisableSuddenTermination ()
		{
		}

		public void DisableAutomaticTermination (string _reason)
		{
		}
	}
}

namespace ObjCRuntime
{
	public static class Runtime
	{
		public static Foundation.NSObject GetNSObject (IntPtr _handle)
		{
			Foundation.NSObject value;
			Foundation.NSObject.m_objects.TryGetValue (_handle, out value);
			return value;
		}
	}
}
