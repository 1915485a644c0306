// Stand-in for the Mod Menu mod (BrigadeModMenu): it holds what mods give it, so that a host can read a
// page's rows as text, set a value, press a button, and work an opened HUD editor element through its callbacks.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;

namespace BrigadeModMenu
{
    public static class Menu
    {
        public static List<Page> Pages { get; } = new List<Page>();

        /// <summary>Categories whose own pages are not shown.</summary>
        public static HashSet<string> HiddenCategories { get; } = new HashSet<string>();

        public static int Refreshes { get; private set; }

        /// <summary>A page of that id takes the place of an earlier one.</summary>
        public static Page AddPage(string id, string title)
        {
            Pages.RemoveAll(p => p.Id == id);
            Page page = new Page(id, title);
            Pages.Add(page);
            return page;
        }

        public static void HideCategory(string id)
        {
            HiddenCategories.Add(id);
        }

        public static void Refresh()
        {
            Refreshes++;
        }
    }

    public sealed class MenuButton
    {
        public MenuButton(string label, Action action, bool destructive)
        {
            Label = label;
            Action = action;
            Destructive = destructive;
        }

        public string Label { get; }

        public Action Action { get; }

        public bool Destructive { get; }
    }

    public sealed class ListEntry
    {
        public ListEntry(string text, MenuButton button)
        {
            Text = text;
            Button = button;
        }

        public string Text { get; }

        public MenuButton Button { get; }
    }

    public sealed class Page
    {
        private readonly List<Row> _rows = new List<Row>();

        internal Page(string id, string title)
        {
            Id = id;
            Title = title;
        }

        public string Id { get; }

        public string Title { get; }

        public Page Note(Func<string> text) => Add(new Row { Text = text });

        public Page Header(Func<string> text) => Add(new Row { Text = () => "== " + text() + " ==" });

        public Page List(Func<IList<ListEntry>> entries, Func<string> empty) => Add(new Row
        {
            Text = () =>
            {
                IList<ListEntry> list = entries();
                return list.Count == 0 ? empty() : string.Join("\n", list.Select(e => e.Text + "  [" + e.Button.Label + "]"));
            },
            Buttons = () => entries().Select(e => e.Button)
        });

        public Page Buttons(params MenuButton[] buttons) => Add(new Row
        {
            Text = () => string.Join("  ", buttons.Select(b => "[" + b.Label + "]")),
            Buttons = () => buttons
        });

        public Page Entry(ConfigEntryBase entry, Func<string> label) => Add(new Row
        {
            Text = () => label() + ": " + string.Format(CultureInfo.InvariantCulture, "{0}", entry.BoxedValue),
            Label = label,
            Setting = entry
        });

        /// <summary>The page as it reads, a line per row.</summary>
        public IEnumerable<string> Lines => _rows.Select(r => r.Text());

        /// <summary>Presses the n-th button of that label, counted down the page.</summary>
        public void Press(string label, int n = 0)
        {
            _rows.Where(r => r.Buttons != null).SelectMany(r => r.Buttons()).Where(b => b.Label == label).ElementAt(n).Action();
        }

        /// <summary>Sets the value of the setting row of that label.</summary>
        public void Set(string label, object value)
        {
            _rows.First(r => r.Setting != null && r.Label() == label).Setting.BoxedValue = value;
        }

        private Page Add(Row row)
        {
            _rows.Add(row);
            return this;
        }

        private sealed class Row
        {
            public Func<string> Text;
            public Func<string> Label;
            public Func<IEnumerable<MenuButton>> Buttons;
            public ConfigEntryBase Setting;
        }
    }

    /// <summary>A mod's HUD piece, as the HUD editor works on it.</summary>
    public sealed class HudElement
    {
        public string Name { get; set; }

        /// <summary>Builds a preview under the editor's parent.</summary>
        public Func<Transform, RectTransform> Build { get; set; }

        /// <summary>Places the preview, each frame.</summary>
        public Action<RectTransform> Place { get; set; }

        /// <summary>The live piece on the game's HUD, or null.</summary>
        public Func<RectTransform> Live { get; set; }

        public Func<Vector2> GetOffset { get; set; }

        public Action<Vector2> SetOffset { get; set; }

        public Func<float> GetSize { get; set; }

        public Action<float> SetSize { get; set; }

        public Func<Vector2> GetDimensions { get; set; }

        public Action<Vector2> SetDimensions { get; set; }

        public Vector2 MinDimensions { get; set; }

        public Vector2 MaxDimensions { get; set; }

        public Action Reset { get; set; }
    }

    public static class HudEditor
    {
        private static GameObject _view;
        private static RectTransform _preview;

        public static List<HudElement> Elements { get; } = new List<HudElement>();

        public static HudElement Opened { get; private set; }

        /// <summary>What the editor shows of the opened element: its live piece, else its preview.</summary>
        public static RectTransform Shown { get; private set; }

        public static void Register(HudElement element)
        {
            if (!Elements.Contains(element))
            {
                Elements.Add(element);
            }
        }

        /// <summary>Opens the editor on the element; it works on it with the engine's frames.</summary>
        public static void Open(HudElement element)
        {
            Close();
            Opened = element;
            _view = new GameObject("HudEditor");
            _view.AddComponent<Canvas>();
            _view.AddComponent<EditorView>();
        }

        public static void Close()
        {
            UnityEngine.Object.Destroy(_view);
            Opened = null;
            Shown = _preview = null;
        }

        public static void Move(Vector2 delta) => Opened.SetOffset(Opened.GetOffset() + delta);

        public static void Resize(float size) => Opened.SetSize(size);

        /// <summary>New card dimensions, held within the element's limits.</summary>
        public static void ResizeCards(Vector2 dimensions) => Opened.SetDimensions(new Vector2(
            Mathf.Clamp(dimensions.x, Opened.MinDimensions.x, Opened.MaxDimensions.x),
            Mathf.Clamp(dimensions.y, Opened.MinDimensions.y, Opened.MaxDimensions.y)));

        public static void ResetOpened() => Opened.Reset();

        private sealed class EditorView : MonoBehaviour
        {
            private void Update()
            {
                if (Opened == null)
                {
                    return;
                }
                Shown = Opened.Live?.Invoke();
                if (Shown == null)
                {
                    if (_preview == null)
                    {
                        _preview = Opened.Build(transform);
                    }
                    Opened.Place(_preview);
                    Shown = _preview;
                }
            }
        }
    }
}
