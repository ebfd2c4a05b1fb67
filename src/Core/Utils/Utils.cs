using System;
using System.Collections.Generic;

namespace SolbeTec.Core.Utils
{
	/// <summary>
	/// An event of handlers of type T. Throw runs a copy of them in order; a handler may remove
	/// itself with RemoveThis.
	/// </summary>
	public class Event<T> where T : Delegate
	{
		readonly List<T> m_handlers = new List<T> ();
		T m_current;

		public static Event<T> operator + (Event<T> _event, T _handler)
		{
			_event.m_handlers.Add (_handler);
			return _event;
		}

		public static Event<T> operator - (Event<T> _event, T _handler)
		{
			_event.m_handlers.Remove (_handler);
			return _event;
		}

		public void Throw (params object[] _args)
		{
			T previous = m_current;
			try {
				foreach (T handler in m_handlers.ToArray ()) {
					m_current = handler;
					handler.DynamicInvoke (_args);
				}
			} finally {
				m_current = previous;
			}
		}

		public void RemoveThis ()
		{
			m_handlers.Remove (m_current);
		}
	}

	public enum eLog
	{
		ALWAYS,
		ERROR
	}

	public static class Log
	{
		// This run's lines, for crash.log.
		internal static List<string> Lines = new List<string> ();

		public static void WriteLine (eLog _level, string _format, params object[] _args)
		{
			string line = _args.Length == 0 ? _format : string.Format (_format, _args);
			Lines.Add (line);
			Console.WriteLine (line);
		}
	}

	public static class EvdaRenPath
	{
		public static string GetFileName (string _path)
		{
			return _path.Substring (_path.LastIndexOfAny (new[] { '/', '\\' }) + 1);
		}
	}

	/// <summary>
	/// An image of BGRA bytes.
	/// </summary>
	public class EvdaRenImage
	{
		public readonly int Width, Height;
		public readonly byte[] Data;

		public EvdaRenImage (int _width, int _height, byte[] _data)
		{
			Width = _width;
			Height = _height;
			Data = _data;
		}
	}
}
