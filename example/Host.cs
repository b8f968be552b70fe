using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using BallBlaster;
using GooglePlayGames;
using TankBreaker;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The engine's and the device's part: builds the scene, runs the frames and turns typed
    /// commands into the player's input; `screen` prints what the player would see.
    /// </summary>
    public class Host
    {
        public const int Columns = 36;
        public const int Rows = 32;

        private readonly SceneBuilder _scene = new SceneBuilder();
        private readonly TextWriter _out;

        public Host(int scene, string deviceFolder, string cloudFolder, string account, TextWriter output)
        {
            _out = output;
            Application.persistentDataPath = deviceFolder;
            PlayGamesPlatform.Configure(account, cloudFolder);
            Screen.SetResolution(1080, 1920, true);
            Engine.Start(scene, _scene.Build);
        }

        public SceneBuilder Scene { get { return _scene; } }

        public void Frames(int count)
        {
            for (int i = 0; i < count && !Engine.QuitRequested; i++)
            {
                Engine.Frame();
            }
        }

        public void Wait(float seconds)
        {
            int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
            Frames((int)Math.Ceiling(seconds * fps));
        }

        /// <summary>
        /// Runs one typed command; false once the session is over.
        /// </summary>
        public bool Run(string line)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return !Engine.QuitRequested;
            try
            {
                switch (words[0])
                {
                    case "wait": Wait(float.Parse(words[1], CultureInfo.InvariantCulture)); break;
                    case "click": Click(words[1]); break;
                    case "item": Item(int.Parse(words[1])); break;
                    case "buy": Buy(int.Parse(words[1])); break;
                    case "hurry": Press(_scene.HurryUpButtons, "DOUBLE_SPEED"); break;
                    case "stopballs": Press(_scene.HurryUpButtons, "STOP_BALLS"); break;
                    case "drag": Drag(Number(words[1]), Number(words[2]), Number(words[3]), Number(words[4])); break;
                    case "escape": Input.PressKey(KeyCode.Escape); Frames(1); break;
                    case "screen": Print(); break;
                    case "quit": return false;
                    default: _out.WriteLine("unknown command: " + words[0] + " (wait, click, item, buy, hurry, stopballs, drag, escape, screen, quit)"); break;
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
            {
                _out.WriteLine("usage: wait SECONDS | click BUTTON | item N | buy N | hurry | stopballs | drag X1 Y1 X2 Y2 | escape | screen | quit");
            }
            return !Engine.QuitRequested;
        }

        private static float Number(string word)
        {
            return float.Parse(word, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The shown menu drawn last, which is the one that takes a tap.
        /// </summary>
        private MenuBase TopMenu()
        {
            MenuBase top = null;
            foreach (var menu in _scene.MenuList)
            {
                if (Shown(menu)) top = menu;
            }
            return top;
        }

        private static bool Shown(MenuBase menu)
        {
            return menu.transform.GetChild(0).gameObject.activeInHierarchy;
        }

        private string MenuName(MenuBase menu)
        {
            return ((MenuManager.MENU)_scene.MenuList.IndexOf(menu)).ToString();
        }

        private void Click(string name)
        {
            var menu = TopMenu();
            var parent = menu == null ? _scene.Board.transform.parent.gameObject : menu.transform.GetChild(0).gameObject;
            if (!Press(parent, name.ToUpperInvariant()))
            {
                _out.WriteLine("no " + name + " button on " + (menu == null ? "the screen" : MenuName(menu)));
            }
        }

        /// <summary>
        /// Taps the shown button of that name under parent, then runs a frame.
        /// </summary>
        private bool Press(GameObject parent, string name)
        {
            var button = Find(parent.transform, name);
            if (button == null)
            {
                if (parent == _scene.HurryUpButtons) _out.WriteLine("no hurry-up buttons on the screen");
                return false;
            }
            button.onClick.Invoke();
            Frames(1);
            return true;
        }

        private static Button Find(Transform parent, string name)
        {
            if (!parent.gameObject.activeInHierarchy) return null;
            var button = parent.gameObject.GetComponent<Button>();
            if (button != null && button.enabled && parent.gameObject.name == name) return button;
            for (int i = 0; i < parent.childCount; i++)
            {
                var found = Find(parent.GetChild(i), name);
                if (found != null) return found;
            }
            return null;
        }

        private List<BulletShopItem> ShopItems()
        {
            var items = new List<BulletShopItem>();
            var shop = TopMenu() as BulletShop;
            if (shop != null)
            {
                Collect(shop.transform, items);
            }
            return items;
        }

        private static void Collect<T>(Transform parent, List<T> found)
        {
            var component = parent.gameObject.GetComponent<T>();
            if (component != null) found.Add(component);
            for (int i = 0; i < parent.childCount; i++) Collect(parent.GetChild(i), found);
        }

        private void Item(int number)
        {
            var items = ShopItems();
            if (number < 1 || number > items.Count)
            {
                _out.WriteLine("no item " + number + " in the shop (" + items.Count + " shown)");
                return;
            }
            items[number - 1].GetComponent<Button>().onClick.Invoke();
            Frames(1);
        }

        private void Buy(int pack)
        {
            if (!(TopMenu() is BulletShop))
            {
                _out.WriteLine("the shop is not shown");
                return;
            }
            _scene.Main.BuyPack(pack);
            Frames(1);
        }

        /// <summary>
        /// Press, move over a few frames, hold, release and let a few frames pass: screen pixels,
        /// origin bottom left.
        /// </summary>
        private void Drag(float x1, float y1, float x2, float y2)
        {
            const int steps = 5;
            Input.SetMouse(true, new Vector2(x1, y1));
            Frames(1);
            for (int i = 1; i <= steps; i++)
            {
                Input.SetMouse(true, new Vector2(x1 + (x2 - x1) * i / steps, y1 + (y2 - y1) * i / steps));
                Frames(1);
            }
            Frames(10);
            Input.SetMouse(false, new Vector2(x2, y2));
            Frames(3);
        }

        public void Print()
        {
            var text = new StringBuilder();
            foreach (var menu in _scene.MenuList)
            {
                if (!Shown(menu)) continue;
                text.AppendLine("[" + MenuName(menu) + "]");
                Describe(menu.transform.GetChild(0), text);
            }
            if (_scene.Board != null && _scene.Board.GetWave() > 0)
            {
                DrawBoard(text);
            }
            _out.Write(text.ToString());
        }

        private static void Describe(Transform t, StringBuilder text)
        {
            var go = t.gameObject;
            if (!go.activeInHierarchy) return;
            var item = go.GetComponent<BulletShopItem>();
            if (item != null)
            {
                var price = go.transform.GetChild(0).gameObject.GetComponent<Text>().text;
                text.AppendLine("  item " + item.BulletSettings.ID + (price.Length > 0 ? " locked, " + price + " blocks" : " unlocked")
                    + (go.GetComponent<Outline>().enabled ? ", selected" : string.Empty));
                return;
            }
            var label = go.GetComponent<Text>();
            var image = go.GetComponent<Image>();
            if (go.GetComponent<Button>() != null)
            {
                text.AppendLine("  [" + go.name + "]");
            }
            else if (label != null && label.enabled && label.text.Length > 0)
            {
                text.AppendLine("  " + go.name + ": " + label.text);
            }
            else if (image != null && image.enabled)
            {
                text.AppendLine("  (" + go.name + ")");
            }
            for (int i = 0; i < t.childCount; i++) Describe(t.GetChild(i), text);
        }

        /// <summary>
        /// The board through the world camera on a grid of characters: walls #, kill box ~, balls
        /// o, units' health and the gun's bullet count, power-ups as + and their name.
        /// </summary>
        private void DrawBoard(StringBuilder text)
        {
            var grid = new char[Rows, Columns];
            for (int r = 0; r < Rows; r++)
                for (int c = 0; c < Columns; c++) grid[r, c] = ' ';
            var layers = _scene.Board.Layers;
            foreach (var go in Engine.Objects)
            {
                if (!go.activeInHierarchy) continue;
                var box = go.GetComponent<BoxCollider2D>();
                if (box != null && (go.layer == layers.BorderLayer || go.layer == layers.KillBoxLayer))
                {
                    // A wall along its middle, the kill box along its top.
                    bool wall = go.layer == layers.BorderLayer;
                    Vector3 centre = go.transform.position + (wall ? Vector3.zero : new Vector3(0, box.size.y / 2, 0));
                    Vector3 along = box.size.x > box.size.y ? new Vector3(box.size.x, 0, 0) : new Vector3(0, box.size.y, 0);
                    for (float f = -0.5f; f <= 0.5f; f += 0.02f) Put(grid, centre + along * f, wall ? "#" : "~");
                }
                if (box != null && box.enabled && go.GetComponent<Projectile>() != null) Put(grid, go.transform.position, "o");
            }
            foreach (var go in Engine.Objects)
            {
                var label = go.GetComponent<TextMesh>();
                if (label == null || !go.activeInHierarchy || label.text.Length == 0) continue;
                var unit = go.transform.parent == null ? null : go.transform.parent.parent?.gameObject.GetComponent<UnitBase>();
                bool pickup = unit != null && unit.Settings.ScoreMode == 0 && unit.Settings.Reward != null;
                Put(grid, go.transform.position, pickup ? "+" + unit.Settings.name.Substring(0, 2) : label.text);
            }
            text.AppendLine("board (" + (_scene.WorldCamera.orthographic ? "2D" : "3D") + ", screen " + Screen.width + "x" + Screen.height
                + " px, a character is " + Screen.width / Columns + "x" + Screen.height / Rows + " px):");
            for (int r = 0; r < Rows; r++)
            {
                var row = new StringBuilder();
                for (int c = 0; c < Columns; c++) row.Append(grid[r, c]);
                text.AppendLine(((Rows - r - 0.5f) * Screen.height / Rows).ToString("0").PadLeft(5) + " |" + row.ToString().TrimEnd());
            }
        }

        private void Put(char[,] grid, Vector3 world, string label)
        {
            Vector3 p = _scene.WorldCamera.WorldToScreenPoint(world);
            if (p.z <= 0) return;
            int row = Rows - 1 - (int)Math.Floor(p.y / Screen.height * Rows);
            int col = (int)Math.Floor(p.x / Screen.width * Columns) - (label.Length - 1) / 2;
            for (int i = 0; i < label.Length; i++)
            {
                if (row >= 0 && row < Rows && col + i >= 0 && col + i < Columns) grid[row, col + i] = label[i];
            }
        }
    }
}
