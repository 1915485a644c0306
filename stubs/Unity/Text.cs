// Stand-in for TextMeshPro (TMPro), the Input System's mouse (UnityEngine.InputSystem) and Unity
// Localization's string tables (UnityEngine.Localization): values held as given, input set by a host.
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.Localization.Tables;
using UnityEngine.UI;

namespace TMPro
{
    using UnityEngine;

    public enum TextAlignmentOptions
    {
        Left,
        Center,
        Right,
        MidlineLeft
    }

    public enum FontStyles
    {
        Normal = 0,
        Bold = 1
    }

    public enum TextOverflowModes
    {
        Overflow,
        Ellipsis
    }

    public enum TextWrappingModes
    {
        NoWrap,
        Normal
    }

    public class TMP_FontAsset : Object
    {
        public Material material { get; set; }
    }

    public class TMP_Text : Graphic
    {
        public string text { get; set; } = "";

        public TMP_FontAsset font { get; set; }

        public Material fontSharedMaterial { get; set; }

        public float fontSize { get; set; } = 36f;

        public FontStyles fontStyle { get; set; }

        public TextAlignmentOptions alignment { get; set; }

        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;

        public bool enableAutoSizing { get; set; }

        public float fontSizeMin { get; set; }

        public float fontSizeMax { get; set; }

        public TextOverflowModes overflowMode { get; set; }

        public float outlineWidth { get; set; }

        public Color32 outlineColor { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text { }
}

namespace UnityEngine.InputSystem.Controls
{
    public class Vector2Control
    {
        /// <summary>Set by a host.</summary>
        public Vector2 value { get; set; }

        public Vector2 ReadValue() => value;
    }

    public class ButtonControl
    {
        public bool isPressed { get; private set; }

        public bool wasPressedThisFrame { get; internal set; }

        /// <summary>A host presses the button; it counts as pressed this frame until the frame ends.</summary>
        public void Press()
        {
            wasPressedThisFrame = !isPressed;
            isPressed = true;
        }

        public void Release()
        {
            isPressed = false;
        }
    }
}

namespace UnityEngine.InputSystem
{
    public class Mouse
    {
        /// <summary>Set by a host.</summary>
        public static Mouse current { get; set; }

        public Vector2Control position { get; } = new Vector2Control();

        /// <summary>This frame's wheel turn.</summary>
        public Vector2Control scroll { get; } = new Vector2Control();

        public ButtonControl leftButton { get; } = new ButtonControl();

        internal void EndFrame()
        {
            scroll.value = Vector2.zero;
            leftButton.wasPressedThisFrame = false;
        }
    }
}

namespace UnityEngine.Localization
{
    public class Locale { }

    public class LocalizedString
    {
        public TableEntryReference TableEntryReference { get; set; }
    }
}

namespace UnityEngine.Localization.Tables
{
    public struct TableEntryReference
    {
        public string Key { get; set; }
    }

    public class StringTableEntry
    {
        public string Value { get; set; }
    }

    public class StringTable
    {
        private readonly Dictionary<string, StringTableEntry> _entries = new Dictionary<string, StringTableEntry>();

        public StringTableEntry AddEntry(string key, string localized) => _entries[key] = new StringTableEntry { Value = localized };

        public StringTableEntry GetEntry(string key) => _entries.TryGetValue(key, out StringTableEntry entry) ? entry : null;
    }
}

namespace UnityEngine.Localization.Settings
{
    public class LocalizedStringDatabase
    {
        /// <summary>The tables by name, filled by a host.</summary>
        public Dictionary<string, StringTable> Tables { get; } = new Dictionary<string, StringTable>();

        /// <summary>
        /// The locale is ignored here; Unity Localization uses it to pick that locale's version of
        /// the table, and the selected locale when it is null.
        /// </summary>
        public StringTable GetTable(string tableReference, Locale locale = null) =>
            Tables.TryGetValue(tableReference, out StringTable table) ? table : null;
    }

    public static class LocalizationSettings
    {
        public static LocalizedStringDatabase StringDatabase { get; } = new LocalizedStringDatabase();
    }
}

namespace UnityEngine.Localization.Components
{
    public class LocalizeStringEvent : MonoBehaviour
    {
        public LocalizedString StringReference { get; set; }
    }
}
