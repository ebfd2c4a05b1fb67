/*
 * Holds the gadget tree, the user-language string table and the native windows. GUIBase nodes keep
 * a parent and a child list; changing Active fires OnDeactivatedChange, and Destroy works from the
 * leaves up before firing OnDestroyed. Language replaces its whole table on Load and announces the
 * new name. WindowManager keeps one native window per id, and Frame, which IDE.Execute repeats
 * until shutdown begins, needs the window with id "main" to be open already.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using OpenTK;
using SolbeTec.Core.Utils;
using SolbeTec.GUI.Gadgets;

namespace SolbeTec.GUI
{
	public delegate void FocusCallback (bool _focus);

	public class GUIBase
	{
		public GUIBase Parent;
		protected List<GUIBase> Children = new List<GUIBase> ();
		public Event<FocusCallback> OnDeactivatedChange = new Event<FocusCallback> ();
		public Event<Action<GUIBase>> OnDestroyed = new Event<Action<GUIBase>> ();
		public bool Destroyed { get; private set; }
		bool m_active = true;

		public bool Active {
			get { return m_active; }
			set {
				if (value != m_active) {
					m_active = value;
					// Handlers get the negated flag, so they receive true when the gadget becomes
					// inactive. Setting the same value fires nothing.
					OnDeactivatedChange.Throw (!m_active);
				}
			}
		}

		public T Add<T> (T _gadget) where T : GUIBase
		{
			_gadget.Parent = this;
			Children.Add (_gadget);
			return _gadget;
		}

		public void RemoveFromParent ()
		{
			Parent?.Children.Remove (this);
			Parent = null;
		}

		public void Destroy ()
		{
			// Loops over a copy, so handlers that change Children during destruction don't break
			// the loop.
			foreach (GUIBase child in Children.ToArray ()) {
				child.Destroy ();
			}
			Destroyed = true;
			OnDestroyed.Throw (this);
		}
	}

	public static class Language
	{
		public static Event<Action<string>> OnChange = new Event<Action<string>> ();
		public static string Current { get; private set; }
		static Dictionary<string, string> m_strings = new Dictionary<string, string> ();

		// Languages/NAME.csv holds a line "id,text" a string.
		public static void Load (string _name)
		{
			// Splits at the first comma only, so "a,b,c" gives id "a" and text "b,c". Lines with
			// no comma are dropped, and a repeated id makes ToDictionary throw before the table or
			// Current change.
			m_strings = File.ReadLines (Path.Combine ("Languages", _name + ".csv"))
				.Select (l => l.Split (',', 2)).Where (s => s.Length == 2).ToDictionary (s => s [0], s => s [1]);
			Current = _name;
			OnChange.Throw (_name);
		}

		public static string GetString (string _id)
		{
			string text;
			// An id missing from the table comes back as itself.
			return m_strings.TryGetValue (_id, out text) ? text : _id;
		}
	}

	public static class WindowManager
	{
		public static Event<Action<TimeSpan>> OnPreProcess = new Event<Action<TimeSpan>> ();
		public static Event<Action<object, MenuBar>> OnMenuUpdated = new Event<Action<object, MenuBar>> ();
		// The main window's gadgets, and the menu bar, which leaves them once the native menu shows it.
		internal static GUIBase Root = new GUIBase ();
		internal static MenuBar MenuBar;
		static Dictionary<string, NativeWindow> m_windows = new Dictionary<string, NativeWindow> ();
		static Stopwatch m_frameTime = Stopwatch.StartNew ();

		// Opens the window of that id, or makes it key if it is open.
		internal static void Open (string _id, int _width, int _height, string _title)
		{
			NativeWindow window;
			// An id that is already open ignores the new size and title.
			if (m_windows.TryGetValue (_id, out window)) {
				window.Visible = true;
			} else {
				m_windows [_id] = new NativeWindow (_width, _height, _title);
			}
		}

		internal static void Frame ()
		{
			// The time since the previous Frame, or, on the first call, since the class was first
			// used.
			TimeSpan dt = m_frameTime.Elapsed;
			m_frameTime.Restart ();
			OnPreProcess.Throw (dt);
			m_windows ["main"].ProcessEvents ();
		}

		// True begins shutdown; false closes the windows and destroys the menu bar's gadgets.
		public static void ShutdownTriggered (bool _begin)
		{
			if (_begin) {
				IDE.Exiting = true;
				return;
			}
			foreach (NativeWindow window in m_windows.Values) {
				window.Close ();
			}
			m_windows.Clear ();
			MenuBar?.Destroy ();
		}
	}
}
