/*
 * A global table from command name to action. add stores the call under its name, replacing any
 * earlier call with that name, and keeps neither the argument text nor the description; execute
 * runs the stored call, or logs an error for an unknown name.
 */
using System;
using System.Collections.Generic;
using SolbeTec.Core.Utils;

namespace SolbeTec.Plugins
{
	public class CommandCall_NoReturn
	{
		public readonly Action Call;

		public CommandCall_NoReturn (Action _call)
		{
			Call = _call;
		}
	}

	public static class Command
	{
		static Dictionary<string, CommandCall_NoReturn> m_commands = new Dictionary<string, CommandCall_NoReturn> ();

		public static void add (CommandCall_NoReturn _call, string _name, string _args, string _description)
		{
			m_commands [_name] = _call;
		}

		public static void execute (string _name)
		{
			CommandCall_NoReturn command;
			if (m_commands.TryGetValue (_name, out command)) {
				command.Call ();
			} else {
				Log.WriteLine (eLog.ERROR, "ERROR: unknown command {0}", _name);
			}
		}
	}
}
