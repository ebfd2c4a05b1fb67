using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

using AppKit;
using Foundation;
using ObjCRuntime;

using OpenTK.Platform.MacOS;

using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Plugins;

namespace SolbeTec
{
	[Register ("AppDelegate")]
	public class AppDelegate : NSApplicationDelegate
	{
		static string StartupDirectory = string.Empty;

		public AppDelegate ()
			: base()
		{
			// Setting these defaults stops the system from inserting Dictation and Character
			// Palette items into the rebuilt menus.
			NSUserDefaults.StandardUserDefaults.SetBool(true, @"NSDisabledDictationMenuItem");
			NSUserDefaults.StandardUserDefaults.SetBool(true, @"NSDisabledCharacterPaletteMenuItem");

			// The working directory is switched to the assembly folder before anything else so
			// relative paths resolve. The original is saved for restoring at termination.
			SetWorkingDirectory ();
			HookupHandlers ();
		}

		void ConsoleArgsOut (List <string> _args)
		{
			int nArgs = 0;

			foreach (string value in _args) {
				Console.WriteLine ("args {0} = {1}", nArgs, value);
				nArgs += 1;
			}
		}

		string FileOpenRequested = string.Empty;

		// Processes the command line
		static List<string> FilterCommandLineArguments (List <string> _args)
		{
			string applicationLocation = Assembly.GetEntryAssembly ().Location;

			// Remove the application location from the commandline argument
			// and make sure is clean, nothing that is of type exe please
			//
			List<string> argsUpdated = (
				from r in _args
				where r != applicationLocation &&
				!EvdaRenPath.GetFileName (r).EndsWith ("exe", StringComparison.InvariantCulture)
				select r
			).ToList ();

			// Remove any -psn_ reference
			return (
				from arg in argsUpdated
				where !arg.StartsWith ("-psn_", StringComparison.InvariantCulture)
				select arg
			).ToList ();
		}

		// Handle file being opened directly
		public override bool OpenFile(NSApplication sender, string filename)
		{
			// Check if the even triggered now, is linked to files that should be processed
			List<string> supportedExtensions = new List<string> ();
			NSBundle bundle = NSBundle.MainBundle;
			NSObject documentTypes = bundle.InfoDictionary.ObjectForKey (new NSString ("CFBundleDocumentTypes"));
			if (documentTypes != null && documentTypes is NSArray) {
				NSArray types = (NSArray)documentTypes;
				for (uint i = 0; i < types.Count; i++) {
					NSDictionary itemType = types.GetItem<NSDictionary> (i);
					if (itemType != null) {
						NSObject extensions = itemType.ObjectForKey (new NSString ("CFBundleTypeExtensions"));
						if (extensions != null && extensions is NSArray) {
							NSArray extArray = (NSArray)extensions;
							for (uint j = 0; j < extArray.Count; j++) {
								NSString extension = extArray.GetItem<NSString> (j);
								if (!string.IsNullOrWhiteSpace (extension)) {
									supportedExtensions.Add (extension);
								}
							}
						}
					}
				}
			}

			// Verify if we have said extension. so that IDE can open it on start up.
			foreach (string ext in supportedExtensions) {
				// The match is a case-insensitive suffix on the whole path with no dot check, so
				// "mygmz" also matches an extension "gmz". Only the last matching file is kept.
				if (filename.EndsWith (ext, StringComparison.InvariantCultureIgnoreCase)) {
					FileOpenRequested = filename;
					return true;
				}
			}

			// Returning true for the application's own path keeps the system from reporting a
			// failed open for it.
			if (filename == Assembly.GetEntryAssembly ().Location) {
				return true;
			}
			return false;
		}

		public override void DidFinishLaunching(NSNotification notification)
		{
			// Get commandline arguments (need to ignore first 1 as its the app location).
			List <string> _args =  NSProcessInfo.ProcessInfo.Arguments.Skip (1).ToList();

			// Print what should be on commandLine
			ConsoleArgsOut (_args);

			// Process so that we have it in a format that Mac Providers. Remove paths and others.
			_args = FilterCommandLineArguments (_args);

			// Check if we have opened via the file being opened. If so, add it to what we called to IDE.Execute.
			if (!string.IsNullOrWhiteSpace (FileOpenRequested) && !_args.Contains (FileOpenRequested)) {
				// Finder delivers the file through OpenFile before launch finishes, so it is
				// appended here unless it is already among the arguments.
				_args.Add (FileOpenRequested);
			}

			NSOperatingSystemVersion version = NSProcessInfo.ProcessInfo.OperatingSystemVersion;
			IDE.OSVersionNumber = string.Format ("{0}.{1}.{2}", version.Major, version.Minor, version.PatchVersion) ;

			// Get main screen view area. We can get the view frame and subtract the menu as we needed it to
			// display size of IDE.
			var mainScreenArea = NSScreen.MainScreen.VisibleFrame;
			NSApplication.SharedApplication.HelpMenu = new NSMenu("Blank");
			// IDE.Execute runs the editor and returns only when the user quits, so Terminate below
			// follows directly. The height leaves out the menu bar from the visible frame: a
			// visible frame of 1440x877 with a 22-point bar gives 1440x855.
			IDE.Execute (_args.ToArray (), (int)mainScreenArea.Width, (int)(mainScreenArea.Height - NSApplication.SharedApplication.MainMenu.MenuBarHeight));

			// Done, User elected to quit IDE.
			NSApplication.SharedApplication.Terminate (this);
		}
		// Application choosing to terminate
		public override NSApplicationTerminateReply ApplicationShouldTerminate(NSApplication sender)
		{
			// The first quit request is cancelled and handed to the window manager, which can ask
			// the user to confirm. Once IDE.Exiting is set, the next request terminates
			// immediately.
			if (IDE.Exiting == false) {
				WindowManager.ShutdownTriggered (true);

				return NSApplicationTerminateReply.Cancel;
			}
			return NSApplicationTerminateReply.Now;
		}

		public override void WillTerminate (NSNotification notification)
		{
			// Close down app delegate
			WindowManager.ShutdownTriggered (false);

			// Restore for unloading plugins (shutting self down) this isn't required under windows as it handles this.
			ReinstateStartupDirectory ();
		}

		public override void WillFinishLaunching (NSNotification notification)
		{
			// macOS 10.12+
			if (NSProcessInfo.ProcessInfo.IsOperatingSystemAtLeastVersion (new NSOperatingSystemVersion (10, 12, 0))) {
				// Automatic window tabbing is off so the system does not add tab items to windows.
				// The property exists only from 10.12.
				NSWindow.AllowsAutomaticWindowTabbing = false;
			}
			NSUserDefaults.StandardUserDefaults.SetBool(false, @"NSFullScreenMenuItemEverywhere");
		}

		// Requirement for macOS - GMS2 must start in the application base path
		static void SetWorkingDirectory ()
		{
			// Store users defaults
			StartupDirectory = System.Environment.CurrentDirectory;

			Assembly entryAssembly = Assembly.GetEntryAssembly();
			if (entryAssembly != null)
			{
				// Found the assembly path, use its folder
				string path = System.IO.Path.GetDirectoryName(entryAssembly.Location);

				Environment.CurrentDirectory = path;
			}
		}

		static void ReinstateStartupDirectory ()
		{
			try {
				// Restoring can fail if the folder was deleted meanwhile. That case is ignored so
				// shutdown carries on.
				Environment.CurrentDirectory = StartupDirectory;
			} catch (DirectoryNotFoundException){
				// Directory has been removed on OS level but Mac OS continues to work and runs ok
			}
		}

		static void HookupHandlers ()
		{
			TaskScheduler.UnobservedTaskException += (sender, eventArgs) => {
				// Marking the exception observed first stops the runtime escalating it. Every
				// inner exception is then logged and reported as handled.
				eventArgs.SetObserved ();
				eventArgs.Exception.Handle ((ex) => {
					PrintException (ex);
					IDE.FatalErrorWarning ();
					return true;
				});
			};

			AppDomain.CurrentDomain.UnhandledException += (sender, _args) => {
				Exception ex = (Exception)_args.ExceptionObject;
				PrintException (ex);

				// If not terminating craft a fatal error thrown crash.log, else call command to attempt to show user.
				if (_args.IsTerminating == false) {
					IDE.FatalErrorWarning ();
				} else {
					Plugins.Command.execute ("fatal_error");
				}
			};

			IDE.OnInitialised += () => {
				// This handler removes itself so the ide_loaded command is registered only once.
				IDE.OnInitialised.RemoveThis ();
				Plugins.Command.add(new CommandCall_NoReturn(() => {
					IDELoaded = true;
				}), "ide_loaded", "", "Signal IDE loaded");
			};
			WindowManager.OnMenuUpdated += OnMainMenuUpdate;
			Language.OnChange += OnLanguageChange;
			// On macOS, you must disable sudden termination. Otherwise, processes exit suddenly without receiving
			// a terminate call or going through any of the persistence/applicationWillTerminate code path.
			//
			// Not sure why this is required for macOS but is required
			NSProcessInfo.ProcessInfo.DisableSuddenTermination ();

			// OnAutomaticTermination must be disabled or termination's will be called when docks is clicked and when
			// dock icon has disappears (we disable that).. It corrupts the app suddenly exiting unknown reasons for user.
			// Must still use termination requests (applicationShouldTerminate).
			if (NSProcessInfo.ProcessInfo.AutomaticTerminationSupportEnabled) {
				NSProcessInfo.ProcessInfo.DisableAutomaticTermination ("GameMaker Studio 2 is Running...");
			}

			// OpenTK has a NSApplicationDelegate which GMS2 doesn't need but is hooked into.
			// OpenTK provides delegates which can be used to help with registering window events that pass to the OpenTK.
			// 
			// OpenTK just fails on registering the manner required. Due to this we listen and replicate the code required to 
			// achieve the manner we need. OpenTK NSApplicationDelegate.
			// 
			HookupWindowEvents ();
		}

		static List <IntPtr> FullScreenWindows = new List<IntPtr> ();
		static List <NSWindow> OrderedWindows = new List <NSWindow> ();

		static void HookupWindowEvents ()
		{
			// Register for events
			NSWindowEvents.DidEnterFullscreen += (_window, _notification) => {
				// Handles are deduplicated so that a repeated enter event cannot leave a stale
				// entry after exit.
				if (!FullScreenWindows.Contains(_window)) {
					FullScreenWindows.Add (_window);
				}
				OnMainMenuUpdate (null, IDEMenuBar);
			};
			NSWindowEvents.DidExitFullscreen += (_window, _notification) => {
				if (FullScreenWindows.Contains(_window)) {
					FullScreenWindows.Remove (_window);
				}
				OnMainMenuUpdate (null, IDEMenuBar);
			};
			// Hook into the fact we know which window is active
			NSWindowEvents.DidBecomeKey += (_window, _notification) => {
				Console.WriteLine ("Did become key: 0x" + _window.ToString ("x") + ", key window: 0x" + (NSApplication.SharedApplication.KeyWindow == null ? IntPtr.Zero : NSApplication.SharedApplication.KeyWindow.Handle).ToString ("x"));

				NSWindow win = NSApplication.SharedApplication.KeyWindow;
				if (win != null) {
					// A window that becomes key is moved to the end of OrderedWindows, so the list
					// runs from least to most recently focused. Bring All To Front relies on this
					// order.
					if (OrderedWindows.Contains (win)) {
						OrderedWindows.Remove (win);
					}
					OrderedWindows.Add (win);
				}

				OnMainMenuUpdate (null, IDEMenuBar);
			};
		}

		static void OnLanguageChange (string _language)
		{
			OnMainMenuUpdate (null, IDEMenuBar);
		}

		// Let the window manager tell us when to add this new menu
		// Avoid putting the NS Menu stuff here in WinLogic issues
		static void OnMainMenuUpdate (object _sender, SolbeTec.GUI.Gadgets.MenuBar _menu)
		{
			// Wait one frame before we Process it. as innards are still mid cleanup as the event is called during render
			WindowManager.OnPreProcess += (TimeSpan dt) => {
				WindowManager.OnPreProcess.RemoveThis ();
				SetupMainMenu (_menu);
			};
		}

		static MenuBar IDEMenuBar = null;
		static bool IDELoaded = false;

		static Dictionary<GUIBase, NSMenuItem> m_mainMenuEntries = new Dictionary<GUIBase, NSMenuItem>();
		static HashSet<GUIBase> m_hookedEntries = new HashSet<GUIBase>();
		static void AddMainMenuEntry (GUIBase _menuEntry, NSMenuItem _nsMenuItem)
		{
			// Add throws on a duplicate gadget, so each gadget may appear only once per rebuild.
			m_mainMenuEntries.Add (_menuEntry, _nsMenuItem);
			// A gadget is hooked once, by its first rebuild: its handler finds the item of the
			// current menu.
			if (!m_hookedEntries.Add (_menuEntry)) {
				return;
			}

			// Hook up to the changes and let us update our main menu appropriately to the gadgets
			FocusCallback ondeactivatedChange = (bool _focus) => {
				// The lookup guards against a callback firing after a rebuild cleared the
				// dictionary.
				if (m_mainMenuEntries.ContainsKey (_menuEntry)) {
					m_mainMenuEntries [_menuEntry].Enabled = !_focus;
				}
			};
			_menuEntry.OnDeactivatedChange += ondeactivatedChange;
			// Unsubscribing on destroy keeps the destroyed gadget from holding the closure and its
			// menu item.
			_menuEntry.OnDestroyed += (GUIBase _g) => {
				_menuEntry.OnDestroyed.RemoveThis ();
				_menuEntry.OnDeactivatedChange -= ondeactivatedChange;
				m_hookedEntries.Remove (_menuEntry);
			};
		}

		static void SetupMainMenu (MenuBar _menu)
		{
			// Entries are cleared before every rebuild so that focus callbacks from the previous
			// menu find no item and stop touching it.
			m_mainMenuEntries.Clear ();

			if (_menu != null) {
				// Show that we now have a main menu
				IDEMenuBar = _menu;
				string gmStudioApplicationMenuTitle = Language.GetString ("_GameMakerStudio2");
				NSMenu mainMenu = new NSMenu (gmStudioApplicationMenuTitle);
				mainMenu.AutoEnablesItems = false;
				NSMenu rootMenu = new NSMenu (gmStudioApplicationMenuTitle);
				rootMenu.AutoEnablesItems = false;
				NSMenuItem rootMenuItem = new NSMenuItem (gmStudioApplicationMenuTitle);
				// Root items stay disabled until the "ide_loaded" command has run. A later rebuild
				// picks up the new state.
				rootMenuItem.Enabled = IDELoaded;
				rootMenuItem.Submenu = rootMenu;
				mainMenu.AddItem (rootMenuItem);

				// Keep list of root application menu entries
				Dictionary <string, NSMenuItem> appMenuEntries = new Dictionary<string, NSMenuItem> ();
				CreateApplicationMenuEntries(appMenuEntries);

				// Iterate and add each gadget, build into submenus
				for (int i = 0; i < _menu.StackedGadgets.Count; i++) {
					GUIBase gi = _menu.StackedGadgets [i];
					MenuBarEntry item = gi as MenuBarEntry;
					if (item == null) {
						continue;
					}

					// Build root entry
					string menuLabel = GetLocalisedString (item.LocalisedLabel);
					NSMenuItem _nsRootMenuItem = new NSMenuItem (menuLabel);
					_nsRootMenuItem.Enabled = IDELoaded;
					AddMainMenuEntry (gi, _nsRootMenuItem);
					mainMenu.AddItem (_nsRootMenuItem);

					// Build submenu
					NSMenu subMenu = new NSMenu (menuLabel);
					subMenu.AutoEnablesItems = false;
					if (item.Menu == null || item.Menu.Entries == null) {
						continue;
					}

					// Hook up events
					subMenu.Delegate = new NSMenuDelegate_ContextMenu (item.Menu);

					// Only the menu with this exact label gets the minimize and bring-to-front
					// items, placed ahead of its own entries.
					if (item.LocalisedLabel == "IDEMenu_Views") {
						AddWindowMenuEntries (subMenu);
					}

					for (int j = 0; j < item.Menu.Entries.Count; j++) {
						GUIBase entry = item.Menu.Entries.ElementAt (j);
						SetupSubMenu (subMenu, entry, appMenuEntries);
					}
					// Remove any trailing item which is a separator
					if (subMenu.Count > 0) {
						nint itemIndex = subMenu.Count - 1;
						if (subMenu.ItemAt (itemIndex).IsSeparatorItem) {
							subMenu.RemoveItemAt (itemIndex);
						}
					}
					// Per root menu item, its assigned to its submenu of items
					_nsRootMenuItem.Submenu = subMenu;
				}

				// Collect application menu items and assign into root application (GameMaker Studio 2 Menu)
				SetupApplicationMenuEntries (rootMenu, appMenuEntries);

				NSApplication.SharedApplication.MainMenu = mainMenu;
				// Remove from IDE - we no longer require updating or enabling/disabling the menu states within the IDE.
				// Window manager handles closing the window etc.
				_menu.RemoveFromParent ();
			}
		}

		static bool AreApplicationsHidden ()
		{
			NSRunningApplication [] apps = NSWorkspace.SharedWorkspace.RunningApplications;
			foreach (NSRunningApplication app in apps) {
				if (app.ActivationPolicy == NSApplicationActivationPolicy.Regular && app.Hidden) {
					return true;
				}
			}
			return false;
		}

		static void SetupApplicationMenuEntries (NSMenu _applicationMenu, Dictionary <string, NSMenuItem> _appMenuEntries)
		{
			// Add in GameMaker Studio 2 (Application menu) standard entries
			// Note paths have only keys exist, else it throws and exception.
			try {
				_applicationMenu.AddItem (_appMenuEntries ["IDEMenu_Help_About"]);

				_applicationMenu.AddItem (NSMenuItem.SeparatorItem);
				_applicationMenu.AddItem (_appMenuEntries ["File_Menu_Preferences"]);

				_applicationMenu.AddItem (NSMenuItem.SeparatorItem);
				_applicationMenu.AddItem (_appMenuEntries ["HideGameMaker_Menu_Title"]);
				_applicationMenu.AddItem (_appMenuEntries ["HideOthers_Menu_Title"]);
				_applicationMenu.AddItem (_appMenuEntries ["ShowAll_Menu_Title"]);

				_applicationMenu.AddItem (NSMenuItem.SeparatorItem);
				_applicationMenu.AddItem (_appMenuEntries ["File_Menu_Exit"]);
			} catch (Exception e) {
				Log.WriteLine (eLog.ERROR, "ERROR: Could not setup application menu properly, " + e.ToString ());
			}
		}
		// Special case for applications that are under GameMaker Studio 2 Application menu
		static void CreateApplicationMenuEntries (Dictionary <string, NSMenuItem> _appMenuEntries)
		{
			// Setup and configure interactions between these menu entries
			NSMenuItem hideApplicationMenu = null;
			NSMenuItem hideOthersMenu = null;
			NSMenuItem showAllMenu = null;

			hideApplicationMenu = new NSMenuItem (GetLocalisedString("HideGameMaker_Menu_Title"), new EventHandler ((object sender, EventArgs args) => {
				NSApplication.SharedApplication.Hide (NSApplication.SharedApplication);
			}));
			// Hide is enabled only with a key window that is not full screen. This state is fixed
			// when the menu is built and refreshed by the rebuilds triggered by window events.
			hideApplicationMenu.Enabled = (NSApplication.SharedApplication.KeyWindow != null && !FullScreenWindows.Contains(NSApplication.SharedApplication.KeyWindow.Handle));
			BuildMenuKeyEquivalence ("⌘H", hideApplicationMenu);

			hideOthersMenu = new NSMenuItem (GetLocalisedString("HideOthers_Menu_Title"), new EventHandler ((object sender, EventArgs args) => {
				NSApplication.SharedApplication.HideOtherApplications (NSApplication.SharedApplication);
				showAllMenu.Enabled = true;
				hideApplicationMenu.Enabled = false;
				hideOthersMenu.Enabled = false;
			}));
			BuildMenuKeyEquivalence ("⌥⌘H", hideOthersMenu);

			showAllMenu = new NSMenuItem (GetLocalisedString("ShowAll_Menu_Title"), new EventHandler ((object sender, EventArgs args) => {
				NSApplication.SharedApplication.UnhideAllApplications (NSApplication.SharedApplication);
				showAllMenu.Enabled = false;
				hideApplicationMenu.Enabled = true;
				hideOthersMenu.Enabled = true;
			}));
			// Show All starts enabled only if some regular application is currently hidden.
			showAllMenu.Enabled = AreApplicationsHidden ();

			_appMenuEntries ["HideGameMaker_Menu_Title"] = hideApplicationMenu;
			_appMenuEntries ["HideOthers_Menu_Title"] = hideOthersMenu;
			_appMenuEntries ["ShowAll_Menu_Title"] = showAllMenu;
		}

		// Special case for windows, we put stuff into Views and some configuration. This must be done at windows level menu entries
		// Many need care with the application window that is registered. As GameMaker Studio 2 IDE spawns many browsers, fullscreen handlers etc.
		// Requires updating with OK and checks.
		static void AddWindowMenuEntries (NSMenu _windowMenu)
		{
			NSMenuItem minimizeMenu = null;
			minimizeMenu = new NSMenuItem (GetLocalisedString ("Window_Minimize"), new EventHandler ((object sender, EventArgs args) => {
				NSApplication.SharedApplication.MiniaturizeAll (NSApplication.SharedApplication);
				minimizeMenu.Enabled = false;
			}));
			NSWindow win = NSApplication.SharedApplication.KeyWindow;
			minimizeMenu.Enabled = ((win != null) && !win.IsMiniaturized && !FullScreenWindows.Contains (win.Handle));
			Console.WriteLine ("Key window? " + (win != null) + ", minimized = " + (win == null ? false : win.IsMiniaturized));
			BuildMenuKeyEquivalence ("⌘M", minimizeMenu);

			NSMenuItem bringAllToFrontMenu = null;
			bringAllToFrontMenu = new NSMenuItem (GetLocalisedString ("BringAllToFront_Menu_Title"), new EventHandler ((object sender, EventArgs args) => {
				
				// A copy is iterated because ordering windows front can raise key events that
				// modify OrderedWindows.
				List <NSWindow> orderedWindows = new List <NSWindow> (OrderedWindows);
				foreach (NSWindow orderedWin in orderedWindows) {
					orderedWin.OrderFrontRegardless ();
				}
				minimizeMenu.Enabled = true;
			}));

			_windowMenu.AddItem (minimizeMenu);
			_windowMenu.AddItem (bringAllToFrontMenu);
			_windowMenu.AddItem (NSMenuItem.SeparatorItem);
		}

		static void SetupSubMenu (NSMenu rootMenu, GUIBase entry, Dictionary <string, NSMenuItem> _appMenuItems)
		{
			MenuEntry item = entry as MenuEntry;
			if (item != null && !item.Destroyed) {
				string menuLabel = item.LocalisedLabel != null ? GetLocalisedString (item.LocalisedLabel) : item.Label;
				if (item is SubMenuEntry) {
					NSMenuItem _nsSubMenuItem = new NSMenuItem (menuLabel);
					NSMenu _nsSubMenu = new NSMenu ();
					rootMenu.SetSubmenu (_nsSubMenu, _nsSubMenuItem);
					rootMenu.AddItem (_nsSubMenuItem);
					// Hook up to the changes and let us update our main menu appropriately
					AddMainMenuEntry (item, _nsSubMenuItem);
					_nsSubMenuItem.Enabled = item.Active;
					// Go through any on this item
					foreach (GUIBase _mi in (item as SubMenuEntry).SubMenu.Entries) {
						SetupSubMenu (_nsSubMenu, _mi, _appMenuItems);
					}
				} else {
					NSMenuItem _nsMenuItem = null;
					_nsMenuItem = new NSMenuItem (menuLabel, new EventHandler ((sender, args) => { 
						try {
							item.ClickButton (false);
						} catch (Exception ex) {
							IDE.FatalErrorWarning("AppDelegate: NSMenuItem Clicked - " + ex.Message, ex.StackTrace, true);
						}
					}));

					// Build the keyboard shortcut
					if (!string.IsNullOrWhiteSpace (item.KeyboardShortcut)) {
						BuildMenuKeyEquivalence (item.KeyboardShortcut, _nsMenuItem);
					}

					// Hook up to the changes and let us update our main menu appropriately
					AddMainMenuEntry (item, _nsMenuItem);

					// Collect and store application menu entries to process further later
					string entryLabel = string.IsNullOrEmpty (item.LocalisedLabel) ? item.Label : item.LocalisedLabel;
					_nsMenuItem.Enabled = item.Active;
					// These three entries are held back from their own menu and later placed in
					// the application menu. Matching uses the untranslated label id, so renaming
					// the id moves the item back.
					switch (entryLabel) {
						case "File_Menu_Preferences":
						case "File_Menu_Exit":
						case "IDEMenu_Help_About":
							_appMenuItems [entryLabel] = _nsMenuItem;
							break;
						default:
							rootMenu.AddItem (_nsMenuItem);
							break;
					}
				}
			} else if (entry is HorizontalSeparator) {
				rootMenu.AddItem (NSMenuItem.SeparatorItem);
			}
		}

		static string TranslateKeyEquivalent (string _key)
		{
			// Certain things don't translate from bindings (F keys)
			string key = _key.ToLowerInvariant ();
			switch (key) {
				case "f1":
					key = "\uF704";
					break;
				case "f2":
					key = "\uF705";
					break;
				case "f3":
					key = "\uF706";
					break;
				case "f4":
					key = "\uF707";
					break;
				case "f5":
					key = "\uF708";
					break;
				case "f6":
					key = "\uF709";
					break;
				case "f7":
					key = "\uF70A";
					break;
				case "f8":
					key = "\uF70B";
					break;
				case "f9":
					key = "\uF70C";
					break;
				case "f10":
					key = "\uF70D";
					break;
				case "f11":
					key = "\uF70E";
					break;
				case "f12":
					key = "\uF70F";
					break;
				default:
					break;
			}
			return key;
		}

		static void BuildMenuKeyEquivalence (string _shortcut, NSMenuItem _menuItem)
		{
			// Shortcuts come in two forms: symbol-prefixed like "⌥⌘H", which yields no '+' split,
			// or word-joined like "Ctrl+Shift+S". Spaces are dropped first, so "Ctrl + S" splits
			// the same as "Ctrl+S".
			string[] keys = _shortcut.Replace (" ", string.Empty).Split (new char [] { '+' });
			if (keys.Length == 1) {
				// Check if the string has special (OSX) characters in it.
				_menuItem.KeyEquivalentModifierMask = 0x0;
				int c = 0;
				// Leading modifier symbols are consumed until the first other character;
				// everything from there on is the key. "⌥⌘H" gives Alternate|Command with key "h".
				for (; c < _shortcut.Length; c++) {
					char _c = _shortcut [c];
					if (_c == '⌘') {
						_menuItem.KeyEquivalentModifierMask |= NSEventModifierMask.CommandKeyMask;
					} else if (_c == '⌥') {
						_menuItem.KeyEquivalentModifierMask |= NSEventModifierMask.AlternateKeyMask;
					} else if (_c == '⌃') {
						_menuItem.KeyEquivalentModifierMask |= NSEventModifierMask.ControlKeyMask;
					} else if (_c == '⇧') {
						_menuItem.KeyEquivalentModifierMask |= NSEventModifierMask.ShiftKeyMask;
					} else {
						break;
					}
				}
				_menuItem.KeyEquivalent = TranslateKeyEquivalent(_shortcut.Substring (c, _shortcut.Length - c));
			} else if (keys.Length > 1) {
				_menuItem.KeyEquivalent = string.Empty;
				_menuItem.KeyEquivalentModifierMask = 0x0;
				foreach (string key in keys) {
					if (key.ToLowerInvariant () == "command") {
						_menuItem.KeyEquivalentModifierMask |= NSEventModifierMask.CommandKeyMask;
					} else if (key.ToLowerInvariant () == "ctrl") {
						_menuItem.KeyEquivalentModifierMask |= NSEventModifierMask.ControlKeyMask;
					} else if (key.ToLowerInvariant () == "alt") {
						_menuItem.KeyEquivalentModifierMask |= NSEventModifierMask.AlternateKeyMask;
					} else if (key.ToLowerInvariant () == "shift") {
						_menuItem.KeyEquivalentModifierMask |= NSEventModifierMask.ShiftKeyMask;
					} else {
						// Only one non-modifier key is allowed. A second one, as in "Ctrl+K+D",
						// clears both the key and the mask so the item ends up with no shortcut
						// rather than a wrong one.
						if (string.IsNullOrEmpty (_menuItem.KeyEquivalent)) {
							_menuItem.KeyEquivalent = TranslateKeyEquivalent(key);
						} else {
							// Not implemented/Does not exist, just break
							_menuItem.KeyEquivalent = string.Empty;
							_menuItem.KeyEquivalentModifierMask = 0x0;
							break;
						}
					}
				}
			}
		}

		static string GetLocalisedString (string _id)
		{
			return Language.GetString (_id);
		}

		static void PrintException (Exception ex)
		{
			Log.WriteLine (eLog.ALWAYS, "--------------------------------------------------------------------------------");
			Log.WriteLine (eLog.ALWAYS, "Unhandled Exception: {0}", ex.GetType ());
			Log.WriteLine (eLog.ALWAYS, "Exception message: {0}", ex.Message);
			Log.WriteLine (eLog.ALWAYS, "Exception stack: {0}", ex.StackTrace);
			Log.WriteLine (eLog.ALWAYS, "--------------------------------------------------------------------------------");
			if (ex.InnerException != null) {
				Log.WriteLine (eLog.ALWAYS, "----------------------------------------");
				Log.WriteLine (eLog.ALWAYS, "Inner Exception: {0}", ex.InnerException.GetType ());
				Log.WriteLine (eLog.ALWAYS, "Inner Exception message: {0}", ex.InnerException.Message);
				Log.WriteLine (eLog.ALWAYS, "Inner Exception stack: {0}", ex.InnerException.StackTrace);
			}
		}
    }
}
