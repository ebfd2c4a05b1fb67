/*
 * Launches the built program with dotnet in a temporary folder holding an empty Game.yyp, feeds
 * host commands on standard input, and checks the printed output. Each test goes Start → Finish,
 * usually through Run. Finish writes the whole script, closes input, reads all output and requires
 * exit code 0. InOrder then checks that expected fragments appear in sequence. The crash test runs
 * a copied build so it can delete a language file without affecting the other tests.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SolbeTec.Tests
{
	/// <summary>
	/// Runs the built program with host input on standard input, as the README does, and reads what it prints.
	/// </summary>
	public class ProgramTests
	{
		/// <summary>
		/// Shared by every test, and used as each run's working directory.
		/// </summary>
		static readonly string Folder = Directory.CreateTempSubdirectory ().FullName;
		static readonly string Project = Path.Combine (Folder, "Game.yyp");

		static ProgramTests ()
		{
			File.WriteAllText (Project, "{}");
		}

		static Process Start (string _programFolder, params string[] _args)
		{
			ProcessStartInfo info = new ProcessStartInfo ("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = Folder };
			// The program folder is a parameter so the crash test can launch a private copy of the
			// build.
			info.ArgumentList.Add (Path.Combine (_programFolder, "SolbeTec.Mac.dll"));
			foreach (string arg in _args) {
				info.ArgumentList.Add (arg);
			}
			return Process.Start (info);
		}

		static string Finish (Process _program, string _input)
		{
			_program.StandardInput.Write (_input);
			// Closing input marks the end of the script for the program.
			_program.StandardInput.Close ();
			// Output is read to the end before WaitForExit, so a full pipe cannot stall the child;
			// carriage returns are dropped so expectations use only \n.
			string output = _program.StandardOutput.ReadToEnd ().Replace ("\r", "");
			_program.WaitForExit ();
			Assert.Equal (0, _program.ExitCode);
			return output;
		}

		static string Run (string _input, params string[] _args)
		{
			return Finish (Start (AppContext.BaseDirectory, _args), _input);
		}

		// Each text stands in the output, in this order.
		static void InOrder (string _output, params string[] _texts)
		{
			int at = 0;
			foreach (string text in _texts) {
				// The search resumes after the previous match. Output "abc" passes for ("a","c")
				// but fails for ("c","a"), and one stretch of text cannot satisfy two fragments.
				int found = _output.IndexOf (text, at, StringComparison.Ordinal);
				Assert.True (found >= 0, "missing, or out of order: " + text + "\n" + _output);
				at = found + text.Length;
			}
		}

		[Fact]
		public void StartsWithTheProjectPrintsTheMainMenuAndQuitsWhenTheSystemAsks ()
		{
			// "menu" prints the main menu; "quit" is expected to log one cancelled terminate
			// before the actual termination.
			string output = Run ("menu\nquit\n", Project);
			InOrder (output, "Starting 64-bit application.\n", "args 0 = " + Project + "\n", "[host] window \"Game - Studio\" 1440x855\n",
				"[host] main menu\n" +
				"Studio\n" +
				"  About Studio  F1\n" +
				"  -----\n" +
				"  Preferences…  ⌘,\n" +
				"  -----\n" +
				"  Hide Studio  ⌘H\n" +
				"  Hide Others  ⌥⌘H\n" +
				"  Show All (disabled)\n" +
				"  -----\n" +
				"  Quit Studio  ⌘Q\n" +
				"File\n" +
				"  Language\n" +
				"    english (disabled)\n" +
				"    french\n" +
				"Views\n" +
				"  Minimize  ⌘M\n" +
				"  Bring All to Front\n" +
				"Help\n" +
				"[host] terminate cancelled\n" +
				"[host] terminated\n");
		}

		[Fact]
		public void DocumentsAtLaunchAreFilteredAndTheFirstIsTheProject ()
		{
			string notes = Path.Combine (Folder, "notes.txt");
			// Every argument reaches args, but only notes.txt and tool.exe are reported as
			// unopenable. The project is not reported, and -psn_0_123 is not expected among the
			// unopenable ones.
			string output = Run ("quit\n", Project, notes, "-psn_0_123", "tool.exe");
			Assert.DoesNotContain ("cannot open \"" + Project, output);
			InOrder (output, "[host] cannot open \"" + notes + "\"\n", "[host] cannot open \"tool.exe\"\n",
				"args 0 = " + Project + "\nargs 1 = " + notes + "\nargs 2 = -psn_0_123\nargs 3 = tool.exe\n",
				"IDE.Execute (" + Project + ", " + notes + ") 1440x855\n", "[host] window \"Game - Studio\" 1440x855\n");
		}

		[Fact]
		public void AMissingProjectIsLoggedAndNoneIsOpen ()
		{
			string lost = Path.Combine (Folder, "Lost.yyp");
			// The window title then lacks the project name.
			InOrder (Run ("quit\n", lost), "ERROR: project " + lost + " does not exist\n", "[host] window \"Studio\" 1440x855\n");
		}

		[Fact]
		public void MenuClicksAndKeysRunTheIDECommandsAndQuitWithoutACancel ()
		{
			// Unlike the "quit" command, ⌘Q is expected to terminate with no cancel.
			string output = Run ("key ⌘,\nclick Studio/About Studio\nkey ⌘Q\n", Project);
			InOrder (output, "[host] window \"Preferences…\" 640x480\nDid become key", "macOS 10.15.7\n[host] window \"About Studio\" 640x480\nDid become key", "[host] terminated\n");
			Assert.DoesNotContain ("terminate cancelled", output);
		}

		[Fact]
		public void TheLanguageSubmenuSwitchesTheTextsAndTheActiveEntry ()
		{
			InOrder (Run ("click File/Language/french\nmenu\nquit\n", Project), "[host] main menu\nStudio\n  À propos de Studio  F1\n",
				"Fichier\n  Langue\n    english\n    french (disabled)\nPrésentation\n  Placer dans le Dock  ⌘M\n");
		}

		[Fact]
		public void HideOthersAndShowAllTurnTheHideItems ()
		{
			InOrder (Run ("key ⌘H\nkey ⌥⌘H\nmenu\nclick Studio/Show All\nmenu\nquit\n", Project), "[host] hide\n[host] hide others\n",
				"  Hide Studio  ⌘H (disabled)\n  Hide Others  ⌥⌘H (disabled)\n  Show All\n", "[host] unhide all\n",
				"  Hide Studio  ⌘H\n  Hide Others  ⌥⌘H\n  Show All (disabled)\n");
		}

		[Fact]
		public void BringAllToFrontFollowsTheKeyOrderAndMinimizeDisablesItself ()
		{
			InOrder (Run ("key ⌘,\nfocus Game - Studio\nclick Views/Bring All to Front\nkey ⌘M\nmenu\nquit\n", Project),
				"[host] window \"Preferences…\" 640x480\n", "Did become key", "Key window? True",
				"[host] order front \"Preferences…\"\n[host] order front \"Game - Studio\"\n[host] miniaturize all\n", "  Minimize  ⌘M (disabled)\n");
		}

		[Fact]
		public void FullScreenDisablesHideAndMinimizeUntilItEnds ()
		{
			InOrder (Run ("fullscreen\nmenu\nfullscreen\nmenu\nquit\n", Project), "  Hide Studio  ⌘H (disabled)\n", "  Minimize  ⌘M (disabled)\n",
				"  Hide Studio  ⌘H\n", "  Minimize  ⌘M\n");
		}

		[Fact]
		public void AFailingMenuCommandWritesCrashLogAndTheIDEGoesOn ()
		{
			string programFolder = Directory.CreateTempSubdirectory ().FullName;
			// Copies the entire build output, keeping relative paths, so deleting a file below
			// leaves the shared build intact.
			foreach (string file in Directory.GetFiles (AppContext.BaseDirectory, "*", SearchOption.AllDirectories)) {
				string copy = Path.Combine (programFolder, Path.GetRelativePath (AppContext.BaseDirectory, file));
				Directory.CreateDirectory (Path.GetDirectoryName (copy));
				File.Copy (file, copy);
			}
			Process program = Start (programFolder, Project);
			// Lines are consumed until the first window appears, so the program has loaded before
			// its french.csv is removed; these lines are absent from Finish's output.
			while (!program.StandardOutput.ReadLine ().StartsWith ("[host] window")) {
			}
			File.Delete (Path.Combine (programFolder, "Languages", "french.csv"));
			string crashLog = Path.Combine (programFolder, "crash.log");
			// The failed click must be logged and the crash log reported. The following "menu" and
			// clean termination show the IDE kept running.
			InOrder (Finish (program, "click File/Language/french\nmenu\nquit\n"), "AppDelegate: NSMenuItem Clicked - Could not find file",
				"A crash log was written to " + crashLog + "\n", "[host] main menu\n", "[host] terminated\n");
			// The crash log is written in the program's own folder, not the working directory.
			InOrder (File.ReadAllText (crashLog), "macOS 10.15.7\n", "IDE.Execute", "AppDelegate: NSMenuItem Clicked");
		}
	}
}
