/*
 * Relays a native menu's open and close notifications to the wrapped ContextMenu, raising its
 * active-state event with true on open and false on close.
 */
using AppKit;
using SolbeTec.GUI.Gadgets;

namespace SolbeTec
{
    class NSMenuDelegate_ContextMenu : NSMenuDelegate
    {
        public NSMenuDelegate_ContextMenu(ContextMenu _menu)
        {
            Menu = _menu;
        }

        private ContextMenu Menu { get; set; }

        public override void MenuWillOpen(NSMenu menu)
        {
            // Skipped when nothing is attached.
            if (Menu.OnActiveStateChange != null)
                Menu.OnActiveStateChange.Throw(true);
        }

        public override void MenuDidClose(NSMenu menu)
        {
            if (Menu.OnActiveStateChange != null)
                Menu.OnActiveStateChange.Throw(false);
        }

        /// <summary>
        /// Item highlighting raises no event.
        /// </summary>
        public override void MenuWillHighlightItem(NSMenu menu, NSMenuItem item)
        { }
    }
}
