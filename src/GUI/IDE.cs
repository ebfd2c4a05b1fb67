/*
 * Starts the IDE and owns its main loop. Execute registers the menu commands, opens the main
 * window with a title taken from the project argument, and builds the File, Views and Help menus
 * under WindowManager.Root. It then fires OnMenuUpdated and OnInitialised and runs "ide_loaded"
 * before looping on WindowManager.Frame until Exiting is set. MarkLanguage keeps the language
 * entries in step with Language.Current, and FatalErrorWarning dumps this run's log to crash.log.
 */
using System;
using System.IO;
using System.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Plugins;

namespace SolbeTec.GUI
{
	public static class IDE
	{
		public static string OSVersionNumber = string.Empty;
		public static bool Exiting;
		public static Event<Action> OnInitialised = new Event<Action> ();

		// Runs the IDE until it exits.
		public static void Execute (string[] _args, int _width, int _height)
		{
			Log.WriteLine (eLog.ALWAYS, "IDE.Execute ({0}) {1}x{2}", string.Join (", ", _args), _width, _height);
			Language.Load ("english");

			Command.add (new CommandCall_NoReturn (() => WindowManager.ShutdownTriggered (true)), "exit", "", "Quit the IDE");
			Command.add (new CommandCall_NoReturn (() => OpenWindow ("preferences", "File_Menu_Preferences")), "preferences", "", "Open the preferences");
			Command.add (new CommandCall_NoReturn (() => {
				Log.WriteLine (eLog.ALWAYS, "macOS " + OSVersionNumber);
				OpenWindow ("about", "IDEMenu_Help_About");
			}), "about", "", "Show the versions");
			Command.add (new CommandCall_NoReturn (() => FatalErrorWarning ()), "fatal_error", "", "Write crash.log");
			// Sorted by file name. Each foreach iteration has its own language variable, so each
			// lambda loads its own file.
			string[] languages = Directory.GetFiles ("Languages", "*.csv").Select (Path.GetFileNameWithoutExtension).OrderBy (n => n).ToArray ();
			foreach (string language in languages) {
				Command.add (new CommandCall_NoReturn (() => Language.Load (language)), "language_" + language, "", "Switch the language");
			}

			// The first argument is the project.
			string title = Language.GetString ("_GameMakerStudio2");
			// With "Games/Pong.yyp" present, the title becomes "Pong - " plus the localised name.
			// A missing file is only logged, and the plain title is used.
			if (_args.Length > 0 && File.Exists (_args [0])) {
				title = Path.GetFileNameWithoutExtension (_args [0]) + " - " + title;
			} else if (_args.Length > 0) {
				Log.WriteLine (eLog.ERROR, "ERROR: project {0} does not exist", _args [0]);
			}
			WindowManager.Open ("main", _width, _height, title);

			// Kept in WindowManager.MenuBar so that ShutdownTriggered (false) can destroy these
			// gadgets.
			MenuBar menuBar = WindowManager.MenuBar = WindowManager.Root.Add (new MenuBar ());
			ContextMenu file = menuBar.Add (new MenuBarEntry { LocalisedLabel = "IDEMenu_File" }).Menu;
			file.Add (new MenuEntry { LocalisedLabel = "File_Menu_Preferences", KeyboardShortcut = "Command+,", Command = "preferences" });
			ContextMenu languageMenu = file.Add (new SubMenuEntry { LocalisedLabel = "File_Menu_Language" }).SubMenu;
			foreach (string language in languages) {
				// These entries set Label, not LocalisedLabel, because Label is what MarkLanguage
				// compares with Language.Current.
				languageMenu.Add (new MenuEntry { Label = language, Command = "language_" + language });
			}
			file.Add (new HorizontalSeparator ());
			file.Add (new MenuEntry { LocalisedLabel = "File_Menu_Exit", KeyboardShortcut = "⌘Q", Command = "exit" });
			menuBar.Add (new MenuBarEntry { LocalisedLabel = "IDEMenu_Views" });
			menuBar.Add (new MenuBarEntry { LocalisedLabel = "IDEMenu_Help" }).Menu.Add (new MenuEntry { LocalisedLabel = "IDEMenu_Help_About", KeyboardShortcut = "F1", Command = "about" });
			// Marked now and again each time the File menu opens, so a language switched in the
			// meantime is shown.
			MarkLanguage (languageMenu);
			file.OnActiveStateChange += (bool _open) => {
				if (_open) {
					MarkLanguage (languageMenu);
				}
			};
			WindowManager.OnMenuUpdated.Throw (null, menuBar);

			OnInitialised.Throw ();
			Command.execute ("ide_loaded");
			while (!Exiting) {
				WindowManager.Frame ();
			}
		}

		// The current language's entry is inactive, the others active.
		static void MarkLanguage (ContextMenu _languages)
		{
			foreach (MenuEntry entry in _languages.Entries) {
				// With "english" loaded, its entry turns inactive, so clicking it runs nothing.
				// The cast needs every entry to be a MenuEntry.
				entry.Active = entry.Label != Language.Current;
			}
		}

		static void OpenWindow (string _id, string _labelId)
		{
			WindowManager.Open (_id, 640, 480, Language.GetString (_labelId));
		}

		// Logs the error, writes crash.log (the OS version, then this run's log) and says where it is.
		public static void FatalErrorWarning (string _message = null, string _stack = null, bool _recoverable = false)
		{
			if (_message != null) {
				Log.WriteLine (eLog.ERROR, "{0}\n{1}", _message, _stack);
			}
			string path = Path.GetFullPath ("crash.log");
			// The lines include the error just logged; the "written to" line that follows is not
			// in the file.
			File.WriteAllLines (path, new[] { "macOS " + OSVersionNumber }.Concat (Log.Lines));
			Log.WriteLine (eLog.ALWAYS, "A crash log was written to {0}", path);
		}
	}
}
