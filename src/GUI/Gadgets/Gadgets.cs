/*
 * Menu gadgets built on the GUIBase tree. MenuBar and ContextMenu expose their own child lists
 * (the same lists, not copies), MenuBarEntry and SubMenuEntry each add a ContextMenu child when
 * constructed, and clicking a MenuEntry runs its Command through the command table only while the
 * entry is Active.
 */
using System.Collections.Generic;
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
	public class MenuBar : GUIBase
	{
		public List<GUIBase> StackedGadgets => Children;
	}

	public class ContextMenu : GUIBase
	{
		public Event<FocusCallback> OnActiveStateChange = new Event<FocusCallback> ();

		public List<GUIBase> Entries => Children;
	}

	public class MenuBarEntry : GUIBase
	{
		public string LocalisedLabel;
		public ContextMenu Menu;

		public MenuBarEntry ()
		{
			Menu = Add (new ContextMenu ());
		}
	}

	public class MenuEntry : GUIBase
	{
		public string Label, LocalisedLabel, KeyboardShortcut, Command;

		public void ClickButton (bool _fromKeyboard)
		{
			if (Active) {
				Plugins.Command.execute (Command);
			}
		}
	}

	public class SubMenuEntry : MenuEntry
	{
		public ContextMenu SubMenu;

		public SubMenuEntry ()
		{
			SubMenu = Add (new ContextMenu ());
		}
	}

	public class HorizontalSeparator : GUIBase
	{
	}
}
