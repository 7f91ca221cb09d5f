// Stand-in for RAGENativeUI: menus (UIMenu, UIMenuItem, MenuPool) kept in memory, driven by keys and printed instead of drawn.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Rage;
using RAGENativeUI.Elements;

namespace RAGENativeUI
{
    public delegate void ItemSelectEvent(UIMenu sender, UIMenuItem selectedItem, int index);
    public delegate void MenuCloseEvent(UIMenu sender);

    public class UIMenu
    {
        private static readonly HashSet<UIMenu> visibleMenus = new HashSet<UIMenu>();
        private readonly List<UIMenuItem> items = new List<UIMenuItem>();
        private bool visible;
        private int index;

        public UIMenu(string title, string subtitle) { Title = title; Subtitle = subtitle; }

        public string Title { get; }
        public string Subtitle { get; }
        /// <summary>
        /// Both settings are stored but change nothing in this stub, unlike RAGENativeUI, where
        /// they control mouse input and camera movement.
        /// </summary>
        public bool MouseControlsEnabled { get; set; } = true;
        public bool AllowCameraMovement { get; set; }
        public event ItemSelectEvent OnItemSelect;
        public event MenuCloseEvent OnMenuClose;

        public static bool IsAnyMenuVisible { get { lock (visibleMenus) return visibleMenus.Count > 0; } }

        public bool Visible
        {
            get => visible;
            set
            {
                if (visible == value) return;
                visible = value;
                lock (visibleMenus) { if (value) visibleMenus.Add(this); else visibleMenus.Remove(this); }
                if (value) PrintMenu(); else Game.Print("menu", "closed: " + Title);
            }
        }

        public void AddItem(UIMenuItem item) => items.Add(item);
        /// <summary>
        /// Empty here; RAGENativeUI removes the menu's banner.
        /// </summary>
        public void RemoveBanner() { }
        public void RefreshIndex() => Select(0);

        internal void ProcessKeys()
        {
            if (items.Count == 0) { if (Game.IsKeyDown(Keys.Back)) Close(); return; }
            if (Game.IsKeyDown(Keys.Up)) Select((index + items.Count - 1) % items.Count);
            if (Game.IsKeyDown(Keys.Down)) Select((index + 1) % items.Count);
            if (Game.IsKeyDown(Keys.Enter)) OnItemSelect?.Invoke(this, items[index], index);
            if (visible && Game.IsKeyDown(Keys.Back)) Close();
        }

        private void Close()
        {
            Visible = false;
            OnMenuClose?.Invoke(this);
        }

        private void Select(int i)
        {
            if (items.Count == 0 || i == index) return;
            index = i;
            if (visible) PrintMenu();
        }

        private void PrintMenu()
        {
            string selected = items.Count > 0 ? items[index].Text : "";
            Game.Print("menu", Title + ": " + string.Join(" | ", items.Select(it => it.Text)) + " (selected: " + selected + ")");
        }
    }

    public class MenuPool
    {
        private readonly List<UIMenu> menus = new List<UIMenu>();

        public void Add(UIMenu menu) => menus.Add(menu);

        public void ProcessMenus()
        {
            foreach (var menu in menus.ToList())
                if (menu.Visible) menu.ProcessKeys();
        }
    }
}

namespace RAGENativeUI.Elements
{
    public class UIMenuItem
    {
        public UIMenuItem(string text, string description) { Text = text; Description = description; }

        public string Text { get; set; }
        public string Description { get; set; }
    }
}
