using System;
using System.Collections.Generic;
using System.Linq;
using MelonLoader;

namespace PinnedQuests
{
    /// <summary>
    /// Chosen quests are also shown during missions, with live progress. The quests come from the
    /// game's own quest list, and their texts from the Quests menu.
    /// </summary>
    public class PinnedQuestsMod : MelonMod
    {
        public override void OnInitializeMelon()
        {
            Log = LoggerInstance;

            _category = MelonPreferences.CreateCategory(
                "PinnedQuests", "Pinned Quests");
            Show = _category.CreateEntry("Show", true, "Show During Missions",
                "Show your pinned quests and their progress during missions");
            Layout = _category.CreateEntry("Layout", QuestLayout.Vertical, "Layout",
                "How the quest cards line up: one under another, side by side, or in a grid");
            Columns = _category.CreateEntry("Columns", 2, "Grid Columns",
                "How many cards side by side in the Grid layout",
                false, false, new MelonLoader.Preferences.ValueRange<int>(1, 6));
            CardWidth = _category.CreateEntry("CardWidth", 780f, "Card Width",
                "Width of each quest card (drag its side edges in the editor)",
                false, false, new MelonLoader.Preferences.ValueRange<float>(400f, 1600f));
            CardHeight = _category.CreateEntry("CardHeight", 170f, "Card Height",
                "Height of each quest card (drag its top or bottom edge in the editor)",
                false, false, new MelonLoader.Preferences.ValueRange<float>(110f, 500f));
            ShowCompleted = _category.CreateEntry("ShowCompleted", true, "Show Completed",
                "Keep showing pinned quests once they're completed (marked Done)");
            Size = _category.CreateEntry("Size", 0.75f, "Size",
                "Size of the quest cards (mouse wheel over them during a mission)",
                false, false, new MelonLoader.Preferences.ValueRange<float>(0.5f, 2f));
            OffsetX = _category.CreateEntry("OffsetFromRight", 40f, "Position X",
                "Distance from the right edge (drag the cards during a mission)",
                false, false, new MelonLoader.Preferences.ValueRange<float>(0f, 6000f));
            OffsetY = _category.CreateEntry("OffsetY", 150f, "Position Y",
                "Distance above the middle of the screen (drag the cards during a mission)",
                false, false, new MelonLoader.Preferences.ValueRange<float>(-1100f, 1100f));

            // remembered from the upgrade screen and from the Quests menu, for the in-mission cards
            PinIcon = _category.CreateEntry<string>("PinIcon", "",
                "Pin Icon", "Name of the upgrade screen's pin picture, once found", true);
            CardStyle = _category.CreateEntry<string>("CardBackground", "",
                "Card Background", "The Quests menu cards' background picture and tint, once seen",
                true);
            PinnedEntry = _category.CreateEntry("Pinned", "", "Pinned",
                "Pinned quests (ids, comma-separated)", true);
            TextsEntry = _category.CreateEntry("Descriptions", "", "Descriptions",
                "Quest descriptions copied from the Quests menu", true);
            // Runs only after PinnedEntry and TextsEntry exist, since both are created just above.
            Load();

            // The menu page is registered only when an assembly named BrigadeModMenu is already
            // loaded. A failure there is logged, and the mod carries on without the page.
            if (System.AppDomain.CurrentDomain.GetAssemblies().Any(
                    a => a.GetName().Name == "BrigadeModMenu"))
            {
                try { RegisterMenu(); }
                catch (Exception ex) { Log.Warning("Mod Menu page: " + ex.Message); }
            }
            Log.Msg($"ready — {Pinned.Count} pinned");
        }

        /// <summary>
        /// Kept as its own non-inlined method so the types MenuPage touches are resolved only when
        /// this runs, and the assembly check above guards that call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void RegisterMenu()
        {
            MenuPage.Register();
        }

        // ----- pinned quests -----

        internal static readonly List<ChallengeId> Pinned = new List<ChallengeId>();

        /// <summary>Text copied from the game's quest list, remembered per quest.</summary>
        internal static readonly Dictionary<ChallengeId, string> Texts =
            new Dictionary<ChallengeId, string>();

        /// <summary>Fires when the pinned set changes, so the Quests menu can re-mark its cards.</summary>
        internal static event Action Changed;

        internal static bool IsPinned(ChallengeId id) => Pinned.Contains(id);

        internal static void Toggle(ChallengeId id)
        {
            // Remove returns false when the id was not pinned, so one call either unpins or pins.
            // The list never holds an id twice.
            if (!Pinned.Remove(id))
            {
                Pinned.Add(id);
            }

            // Every pin change rewrites both entries to file and fires Changed.
            Save();
        }

        internal static void UnpinAll()
        {
            Pinned.Clear();
            Save();
        }

        /// <summary>
        /// Remembers a quest's translated text. For a pinned quest the preferences file is
        /// updated right away.
        /// </summary>
        internal static void RememberText(ChallengeId id, string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            // The separators are taken out so the stored Descriptions string splits back into the
            // same pairs; e.g. "Win a::b" is kept as "Win a b".
            text = text.Replace(Sep, " ").Replace(KeySep, " ").Trim();

            // An unchanged text causes no file write, so reading the menu twice a second doesn't
            // keep touching the file.
            if (Texts.TryGetValue(id, out string known) && known == text)
            {
                return;
            }

            Texts[id] = text;

            // a pinned quest whose text changed (e.g. a new value in its name): keep the file right
            if (IsPinned(id))
            {
                SaveTexts();
            }
        }

        private static void Load()
        {
            // An empty value gives one empty part, which fails to parse. Names that don't parse
            // and repeats are skipped too.
            foreach (string part in (PinnedEntry.Value ?? "").Split(','))
            {
                if (System.Enum.TryParse(part.Trim(), out ChallengeId id) && !Pinned.Contains(id))
                {
                    Pinned.Add(id);
                }
            }

            foreach (string part in (TextsEntry.Value ?? "").Split(new[] { Sep },
                         StringSplitOptions.RemoveEmptyEntries))
            {
                // The first "::" ends the key, and split > 0 rules out an empty key. Stored texts
                // never contain "::" because RememberText strips it.
                int split = part.IndexOf(KeySep, StringComparison.Ordinal);
                if (split > 0 && System.Enum.TryParse(part.Substring(0, split), out ChallengeId id))
                {
                    // Loaded texts fill Texts before any card is read, so Quests.Text can use them
                    // right away.
                    Texts[id] = part.Substring(split + KeySep.Length);
                }
            }
        }

        private static void Save()
        {
            // Written as comma-separated enum names, which Load reads back with Enum.TryParse.
            PinnedEntry.Value = string.Join(",", Pinned.ConvertAll(p => p.ToString()));
            SaveTexts();
            // Raised only after the file is written, for every toggle and for UnpinAll, even when
            // nothing was pinned.
            Changed?.Invoke();
        }

        // written to file only when a quest becomes/stops being pinned or its text changes — always
        // together under one call, so the two entries can never drift out of step
        private static void SaveTexts()
        {
            // Only pinned quests' texts are written. Texts of unpinned quests stay in Texts for
            // this session only.
            List<string> parts = new List<string>();
            foreach (ChallengeId id in Pinned)
            {
                if (Texts.TryGetValue(id, out string text))
                {
                    parts.Add(id + KeySep + text);
                }
            }

            TextsEntry.Value = string.Join(Sep, parts);
            _category.SaveToFile(false);
        }

        private static MelonPreferences_Category _category;
        private static MelonPreferences_Entry<string> PinnedEntry;
        private static MelonPreferences_Entry<string> TextsEntry;

        // separators that won't appear in quest texts
        private const string Sep = ";;";
        private const string KeySep = "::";

        // ----- settings -----

        internal static MelonPreferences_Entry<bool> Show, ShowCompleted;
        internal static MelonPreferences_Entry<float> Size, OffsetX, OffsetY;
        internal static MelonPreferences_Entry<float> CardWidth, CardHeight;
        internal static MelonPreferences_Entry<QuestLayout> Layout;
        internal static MelonPreferences_Entry<int> Columns;
        internal static MelonPreferences_Entry<string> PinIcon;
        internal static MelonPreferences_Entry<string> CardStyle;

        // ----- frame work (throttled) -----
        public override void OnUpdate()
        {
            QuestCards.Tick();   // pins beside the quests in the Quests menu
            Hud.Tick();          // the pinned-quests cards during a mission
        }

        internal static MelonLogger.Instance Log;
    }
}
