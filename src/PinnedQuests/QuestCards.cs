/*
 * Adds a pin toggle to each active quest card in the Quests menu and collects data from those
 * cards for the mod. Tick runs at most every half second, or five seconds after an error. It walks
 * each active ChallengeCategoryPanel's configuration-to-card map and, per card, calls Ensure to
 * build or recolour the pin, RememberStyle while no card background is stored, and Remember to
 * copy the rendered description. PinSprite supplies the pin picture, cached once found; until then
 * Ensure builds a text pin and later swaps it for the picture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace PinnedQuests
{
    /// <summary>
    /// Pins on the quests in the Quests menu: a small pin button on each card that pins or unpins
    /// its quest, lit up while the quest is pinned. The cards are looked over twice a second, so
    /// new cards are picked up; the pinned set itself is kept by the mod.
    /// </summary>
    internal static class QuestCards
    {
        internal static readonly Color Gold = new Color(0.96f, 0.76f, 0.3f);
        /// <summary>
        /// Bright marks a pinned quest and Off an unpinned one, on either the pin picture or the
        /// text label.
        /// </summary>
        private static readonly Color Bright = new Color(1f, 0.86f, 0.15f);
        private static readonly Color Off = new Color(0.27f, 0.27f, 0.29f);

        /// <summary>
        /// Card native pointer to quest. Ensure rewrites the entry on every pass, and click
        /// handlers read it at click time, so a card that now shows another quest toggles the new
        /// one.
        /// </summary>
        private static readonly Dictionary<IntPtr, ChallengeId> CardQuest =
            new Dictionary<IntPtr, ChallengeId>();
        /// <summary>
        /// Last description text seen per card; Remember copies a text only when it matches this
        /// entry from the previous pass.
        /// </summary>
        private static readonly Dictionary<IntPtr, string> LastText = new Dictionary<IntPtr, string>();

        /// <summary>
        /// Used to find an existing pin on a card, and to keep the pin out of RememberStyle's
        /// picture search.
        /// </summary>
        private const string ButtonName = "PinnedQuests_Pin";
        /// <summary>
        /// Time at which Tick next does work; a click sets it to 0 so the next frame refreshes.
        /// </summary>
        private static float _next;

        public static void Tick()
        {
            // Unscaled time keeps the throttle running while the game's time scale is 0, such as
            // in a paused menu.
            if (Time.unscaledTime < _next)
            {
                return;
            }

            // Example: a pass at 12.0 s means the next one runs at or after 12.5 s.
            _next = Time.unscaledTime + 0.5f;
            try
            {
                // Panels are looked up afresh on every pass, so cards that appear later still get
                // pins.
                foreach (ChallengeCategoryPanel panel in GameObject.FindObjectsOfType<ChallengeCategoryPanel>())
                {
                    if (panel == null || !panel.gameObject.activeInHierarchy
                            || panel.challengeProgressPanelsForConfigurations == null)
                    {
                        continue;
                    }

                    foreach (var pair in panel.challengeProgressPanelsForConfigurations)
                    {
                        ChallengeConfiguration config = pair.Key;
                        ChallengeProgressPanel card = pair.Value;
                        if (config == null || card == null || !card.gameObject.activeInHierarchy)
                        {
                            continue;
                        }

                        Ensure(card, config.Id);
                        // Each pass keeps trying card after card until one yields a background;
                        // after that the style is no longer looked for.
                        if (string.IsNullOrEmpty(PinnedQuestsMod.CardStyle.Value))
                        {
                            RememberStyle(card);
                        }
                        Remember(card, config.Id);
                    }
                }
            }
            catch (Exception ex) { PinnedQuestsMod.Log.Warning("quest cards: " + ex.Message); _next = Time.unscaledTime + 5f; }
        }

        private static void Ensure(ChallengeProgressPanel card, ChallengeId id)
        {
            CardQuest[card.Pointer] = id;

            // Looked up by name so repeated passes reuse the pin instead of stacking new ones.
            Transform existing = card.transform.Find(ButtonName);
            // a text pin: rebuild it as the real pin image once that is known
            if (existing != null && existing.GetComponentInChildren<TMP_Text>(true) != null
                    && PinSprite() != null)
            {
                // Removed at once rather than at frame end, so the old text pin and the new
                // picture pin never both sit on the card under the same name.
                UnityEngine.Object.DestroyImmediate(existing.gameObject);
                existing = null;
            }

            Image marker;
            TMP_Text label = null;
            if (existing == null)
            {
                RectTransform pin = new GameObject(ButtonName).AddComponent<RectTransform>();
                pin.SetParent(card.transform, false);
                // Pivot and anchors at the card's top-right corner; the position below insets the
                // pin 16 left and 12 down from it.
                pin.pivot = pin.anchorMax = pin.anchorMin = new Vector2(1f, 1f);
                Sprite pinSprite = PinSprite();
                // A 64×64 square for the picture, or a wider 150×52 box for the text
                // "Pinned"/"Pin".
                pin.sizeDelta = pinSprite != null ? new Vector2(64f, 64f) : new Vector2(150f, 52f);
                pin.anchoredPosition = new Vector2(-16f, -12f);

                marker = pin.gameObject.AddComponent<Image>();
                marker.sprite = pinSprite;
                marker.preserveAspect = true;
                if (pinSprite == null)
                {
                    // With no sprite, the Image draws a plain translucent dark box behind the text
                    // label.
                    marker.color = new Color(0f, 0f, 0f, 0.55f);
                }
                Button button = pin.gameObject.AddComponent<Button>();
                // No transition, so the button never tints the pin itself and only the colours set
                // here show.
                button.transition = Selectable.Transition.None;
                Navigation navigation = button.navigation;
                // Keeps keyboard or controller navigation from landing on the pin.
                navigation.mode = Navigation.Mode.None;
                button.navigation = navigation;
                // The pointer is captured, not the quest id, so the click looks up the card's
                // current quest in CardQuest.
                IntPtr cardPtr = card.Pointer;
                button.onClick.AddListener(new Action(() =>
                {
                    if (CardQuest.TryGetValue(cardPtr, out ChallengeId clicked))
                    {
                        PinnedQuestsMod.Toggle(clicked);
                    }

                    // The next Tick then runs at once and recolours every pin, including this one.
                    _next = 0f; // refresh right away
                }));

                if (pinSprite == null)
                {
                    // until the pin picture is known (first appearance in the upgrade screen): a text pin
                    TMP_Text text = new GameObject("Text").AddComponent<TextMeshProUGUI>();
                    text.rectTransform.SetParent(pin, false);
                    text.rectTransform.anchorMin = Vector2.zero;
                    text.rectTransform.anchorMax = Vector2.one;
                    text.rectTransform.offsetMin = text.rectTransform.offsetMax = Vector2.zero;
                    // Borrows the card's own font and material so the text pin matches the game's
                    // lettering.
                    TMP_Text like = card.GetComponentInChildren<TMP_Text>(true);
                    if (like != null)
                    {
                        text.font = like.font;
                        text.fontSharedMaterial = like.fontSharedMaterial;
                    }
                    text.fontSize = 30f;
                    text.fontStyle = FontStyles.Bold;
                    text.alignment = TextAlignmentOptions.Center;
                    // Clicks pass through the text to the Image and Button on the parent.
                    text.raycastTarget = false;
                    label = text;
                }
            }
            else
            {
                // A picture pin has no text child, so label stays null and the Image itself is
                // recoloured below.
                marker = existing.GetComponent<Image>();
                label = existing.GetComponentInChildren<TMP_Text>(true);
            }

            bool pinned = PinnedQuestsMod.IsPinned(id);
            // On a text pin only the text changes colour, so its dark backing box stays as it is.
            if (label != null)
            {
                label.text = pinned ? "Pinned" : "Pin";
                label.color = pinned ? Bright : Off;
            }
            else if (marker != null)
            {
                marker.color = pinned ? Bright : Off; // the pin, lit up or dim
            }
        }

        /// <summary>
        /// Reads the visible text (with any value in its name) and copies it into the mod, once it
        /// comes from the quest's own description key and reads the same twice in a row.
        /// </summary>
        private static void Remember(ChallengeProgressPanel card, ChallengeId id)
        {
            // Reads the rendered description from the TMP_Text on the card's description localizer
            // object.
            LocalizeStringEvent localizer = card.descriptionLocalizer;
            TMP_Text label = localizer != null ? localizer.GetComponent<TMP_Text>() : null;
            if (label == null)
            {
                return;
            }

            string key = null; // the table key the rendered text came from, if it says
            // If reading the table reference throws, key stays null and the text is skipped below.
            try { key = localizer.StringReference?.TableEntryReference.Key; } catch { }

            // only text from the quest's own description key
            if (key != $"Challenge_{id}")
            {
                // For a quest id X only key "Challenge_X" passes; a missing or different key means
                // the text isn't this quest's description.
                return;
            }

            string text = label.text;
            // Example: pass 1 sees "Kill 100" and only stores it; pass 2 sees "Kill 100" again and
            // copies it. If pass 2 saw "Kill 200", copying waits for pass 3.
            bool stable = LastText.TryGetValue(card.Pointer, out string last) && last == text;
            LastText[card.Pointer] = text;
            if (stable)
            {
                // RememberText ignores blank or unchanged text and writes the preferences file
                // only for pinned quests.
                PinnedQuestsMod.RememberText(id, text);
            }
        }

        /// <summary>
        /// Takes the card's background from the rendered Quests-menu cards: the largest picture's
        /// name and tint (fills, bars, icons and masks are skipped), which the pinned cards then
        /// use too.
        /// </summary>
        private static void RememberStyle(ChallengeProgressPanel card)
        {
            // Each card image with its on-screen area, so the largest can be tried first.
            List<(Image image, float area)> candidates = new List<(Image, float)>();
            foreach (Image image in card.GetComponentsInChildren<Image>(true))
            {
                // Sprite-less images and the mod's own pin are never candidates.
                if (image.sprite != null && image.gameObject.name != ButtonName)
                {
                    Rect rect = image.rectTransform.rect;
                    candidates.Add((image, rect.width * rect.height));
                }
            }

            if (candidates.Count == 0)
            {
                return;
            }

            // Largest area first.
            candidates.Sort((a, b) => b.area.CompareTo(a.area));
            List<string> summary = new List<string>();
            Image picked = null;
            // everything found is logged: for when the right one is missed
            foreach ((Image image, float _) in candidates)
            {
                // Both the sprite and object names are lowercased and checked, so a keyword in
                // either one rules the image out.
                string tag = (image.sprite.name + " " + image.name).ToLowerInvariant();
                // Only the eight largest images are described in the log line.
                if (summary.Count < 8)
                {
                    summary.Add(image.name + "=" + image.sprite.name + " " + image.type
                        + " " + image.rectTransform.rect.width.ToString("0") + "x"
                        + image.rectTransform.rect.height.ToString("0") + " a=" + image.color.a.ToString("0.##"));
                }

                // The first image, largest first, whose names contain none of the keywords is
                // picked.
                if (picked == null
                    && !tag.Contains("fill") && !tag.Contains("progress") && !tag.Contains("bar")
                    && !tag.Contains("icon") && !tag.Contains("mask") && !tag.Contains("frame_icon"))
                {
                    picked = image;
                }
            }

            PinnedQuestsMod.Log.Msg("quest card pictures: " + string.Join("; ", summary));
            if (picked == null)
            {
                return;
            }

            Color colour = picked.color;
            // Example: sprite "X", colour (1,1,1,0.5), multiplier 1, Sliced type (1) gives
            // "X|1,1,1,0.5|1|1". The invariant culture keeps decimal points as '.', so the ','
            // separator stays unambiguous.
            string style = string.Format(CultureInfo.InvariantCulture, "{0}|{1},{2},{3},{4}|{5}|{6}",
                picked.sprite.name, colour.r, colour.g, colour.b, colour.a,
                picked.pixelsPerUnitMultiplier, (int)picked.type);
            // Once this is set, Tick stops calling RememberStyle.
            PinnedQuestsMod.CardStyle.Value = style;
            PinnedQuestsMod.Log.Msg("quest card background: " + style + " (" + picked.name + ")");
        }

        // ----- the pin shown on card corners: the upgrade screen's own pin picture -----
        private static UnityEngine.Sprite _pin;
        /// <summary>
        /// Time before which a failed search is not repeated.
        /// </summary>
        private static float _nextPinSearch;

        /// <summary>
        /// Tries, in order: the cached sprite, the name remembered from an earlier run, the upgrade
        /// screen's pin buttons, then any sprite whose name looks like a pin.
        /// </summary>
        internal static UnityEngine.Sprite PinSprite()
        {
            // A cached sprite whose native object was collected is dropped and searched for again.
            if (_pin != null && !_pin.WasCollected)
            {
                return _pin;
            }

            if (Time.unscaledTime < _nextPinSearch)
            {
                return null;
            }

            // Between searches null is returned, so Ensure keeps building text pins in the
            // meantime.
            _nextPinSearch = Time.unscaledTime + 10f; // cheap while it isn't on screen yet
            try
            {
                // The name stored by an earlier run lets the pin picture show before the upgrade
                // screen is opened in this one.
                string remembered = PinnedQuestsMod.PinIcon.Value;
                if (!string.IsNullOrEmpty(remembered))
                {
                    foreach (UnityEngine.Sprite sprite in Resources.FindObjectsOfTypeAll<UnityEngine.Sprite>())
                    {
                        if (sprite != null && sprite.name == remembered)
                        {
                            return _pin = sprite;
                        }
                    }
                }

                foreach (PinView view in Resources.FindObjectsOfTypeAll<PinView>())
                {
                    ClickableButton button = view?.pinButton;
                    if (button == null)
                    {
                        continue;
                    }

                    UnityEngine.Sprite sprite = null;
                    List<string> shown = new List<string>();
                    foreach (Image image in button.GetComponentsInChildren<Image>(true))
                    {
                        if (image.sprite != null)
                        {
                            shown.Add(image.name + "=" + image.sprite.name);
                            // The first sprite is taken, but a later one whose name contains "pin"
                            // replaces it. Example: images "bg" then "pin_icon" give "pin_icon".
                            if (sprite == null || image.sprite.name.ToLowerInvariant().Contains("pin"))
                            {
                                sprite = image.sprite;
                            }
                        }
                    }

                    if (sprite != null)
                    {
                        PinnedQuestsMod.Log.Msg("pin icon: " + sprite.name
                            + " (from the upgrade cards: " + string.Join(", ", shown) + ")");
                        // Stored so the next run can skip straight to the remembered-name search.
                        PinnedQuestsMod.PinIcon.Value = sprite.name; // so a fresh run can show it right away
                        return _pin = sprite;
                    }
                }

                // no pin button found: fall back on a picture whose name says pin
                foreach (UnityEngine.Sprite sprite in Resources.FindObjectsOfTypeAll<UnityEngine.Sprite>())
                {
                    if (sprite == null)
                    {
                        continue;
                    }

                    string name = sprite.name.ToLowerInvariant();
                    // Example: "icon_pin" and "pin_small" pass; "thumbtack" does not.
                    if (!name.Contains("_pin") && !name.StartsWith("pin"))
                    {
                        continue;
                    }

                    // names like "spinner" or "ping" are not the pin
                    if (name.Contains("ping") || name.Contains("spin"))
                    {
                        continue;
                    }

                    PinnedQuestsMod.Log.Msg("pin icon by name: " + sprite.name);
                    return _pin = sprite;
                }
            }
            catch (Exception ex) { PinnedQuestsMod.Log.Warning("pin icon: " + ex.Message); }

            // Reached when nothing matched or the search threw; another attempt comes after the
            // ten-second wait.
            return null;
        }

        /// <summary>Takes the pins off, so the next Tick puts them back.</summary>
        internal static void Rebuild()
        {
            foreach (ChallengeCategoryPanel panel in GameObject.FindObjectsOfType<ChallengeCategoryPanel>())
            {
                if (panel?.challengeProgressPanelsForConfigurations == null)
                {
                    continue;
                }

                foreach (var pair in panel.challengeProgressPanelsForConfigurations)
                {
                    Transform existing = pair.Value?.transform.Find(ButtonName);
                    if (existing != null)
                    {
                        // Destroy waits for the end of the frame, so a pass in the same frame
                        // still finds the old pin; the pass after that adds a new one.
                        UnityEngine.Object.Destroy(existing.gameObject);
                    }
                }
            }
        }
    }
}
