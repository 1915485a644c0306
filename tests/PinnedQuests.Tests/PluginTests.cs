using System.Collections.Generic;
using System.Linq;
using BrigadeModMenu;
using Example;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Tables;
using UnityEngine.UI;
using Xunit;
using static ChallengeId;

namespace PinnedQuests.Tests
{
    public class PluginTests : PluginTest
    {
        [Fact]
        public void Start_creates_the_preferences_logs_ready_and_brings_the_mod_each_frame()
        {
            Start();

            // With no saved pins the ready line counts 0.
            Assert.Contains("[Info   :Pinned Quests] ready — 0 pinned", Log);
            // Show and Layout are already in the file right after Start, because ConfigFile.Bind
            // saves each new setting with its default.
            Assert.Contains("Show = true", ConfigText);
            Assert.Contains("Layout = Vertical", ConfigText);
            ChallengeCategoryPanel menu = Game.QuestsMenu();
            Host.Run(1f);
            // The pin reads "Pin" only after frames have run, which shows that the mod is brought
            // each frame.
            Assert.Equal("Pin", Game.Pin(menu, KillEnemies));
        }

        [Fact]
        public void A_start_reads_back_the_saved_pins_and_texts_skipping_unknown_names_and_repeats()
        {
            // Pinned holds a repeat, the unknown name Bogus, a name with a leading space and an
            // empty last item; Descriptions separates items with ;; and an id from its text with
            // ::. Only KillEnemies and ReachLevel20 are expected, once each, and only KillEnemies'
            // text survives, because Bogus is unknown and the last item has no id.
            Saved("Pinned = KillEnemies,Bogus,KillEnemies, ReachLevel20,\nDescriptions = KillEnemies::Slay them all;;Bogus::x;;::y");

            Start();

            Assert.Contains("ready — 2 pinned", Log);
            Assert.Equal(new[] { KillEnemies, ReachLevel20 }, PinnedQuestsMod.Pinned);
            Assert.Equal("Slay them all", Quests.Text(KillEnemies));
            Assert.Single(PinnedQuestsMod.Texts);
        }

        [Fact]
        public void Quests_menu_pins_read_Pin_until_the_picture_is_known_and_a_click_toggles_that_cards_quest()
        {
            Start();
            ChallengeCategoryPanel menu = Game.QuestsMenu();
            Host.Run(1f);
            // The menu gets a second of frames before the click and a short run after it, before
            // the label and the file are read.
            Game.ClickPin(menu, KillEnemies);
            Host.Run(0.1f);

            Assert.Equal("Pinned", Game.Pin(menu, KillEnemies));
            Assert.Equal("Pin", Game.Pin(menu, ReachLevel20));
            Assert.Contains("Pinned = KillEnemies\n", ConfigText);

            // Once the upgrade screen exists and about eleven seconds pass, the pins show a
            // picture name plus lit or dim instead of the words, and the picture's name is saved
            // as PinIcon.
            Game.UpgradeScreen();
            Host.Run(11f);
            Assert.Equal("upgrade_pin lit", Game.Pin(menu, KillEnemies));
            Assert.Equal("upgrade_pin dim", Game.Pin(menu, ReachLevel20));
            Assert.Contains("PinIcon = upgrade_pin", ConfigText);
            // Exactly one Button on the card shows that changing the pin's look does not add a
            // second one.
            Assert.Single(Game.Card(menu, KillEnemies).GetComponentsInChildren<Button>());

            // A second click on the same card unpins its quest.
            Game.ClickPin(menu, KillEnemies);
            Host.Run(0.1f);
            Assert.Equal("upgrade_pin dim", Game.Pin(menu, KillEnemies));
            Assert.Empty(PinnedQuestsMod.Pinned);
        }

        [Fact]
        public void Toggle_never_holds_an_id_twice_and_Unpin_All_empties_the_saved_list()
        {
            Start();
            PinnedQuestsMod.Toggle(KillEnemies);
            PinnedQuestsMod.Toggle(ReachLevel20);
            // KillEnemies goes on, off and on again: [K], [K, R], [R], [R, K]. So it ends up
            // behind ReachLevel20 and never appears twice.
            PinnedQuestsMod.Toggle(KillEnemies);
            PinnedQuestsMod.Toggle(KillEnemies);

            Assert.Equal(new[] { ReachLevel20, KillEnemies }, PinnedQuestsMod.Pinned);
            Assert.Contains("Pinned = ReachLevel20,KillEnemies\n", ConfigText);
            PinnedQuestsMod.UnpinAll();
            Assert.Empty(PinnedQuestsMod.Pinned);
            // After UnpinAll the key stays in the file with an empty value.
            Assert.Contains("Pinned = \n", ConfigText);
        }

        [Fact]
        public void A_quest_text_is_learned_from_its_own_key_once_it_reads_the_same_twice_and_saved_only_while_pinned()
        {
            Start();
            PinnedQuestsMod.Toggle(KillGuardiansWithValarian);
            ChallengeCategoryPanel menu = Game.QuestsMenu();
            // The label holds the ;; and :: that separate saved Descriptions, plus a trailing
            // space; the learned text is expected with them turned into single spaces and trimmed.
            Label(menu, KillGuardiansWithValarian).text = "Kill 500;;Guardians::now ";
            // KillEnemies' card now points at ReachLevel20's localization key, so the text it
            // shows is not read under its own key and must not be learned for KillEnemies.
            Game.Card(menu, KillEnemies).descriptionLocalizer.StringReference.TableEntryReference = new TableEntryReference { Key = "Challenge_ReachLevel20" };
            // ReachLevel20's label changes every frame, so it never reads the same twice and is
            // never learned.
            for (int i = 0; i < 30; i++)
            {
                Label(menu, ReachLevel20).text = "Reach level " + i;
                Host.Run(0.1f);
            }

            Assert.Equal("Kill 500 Guardians now", PinnedQuestsMod.Texts[KillGuardiansWithValarian]);
            // WinWithoutTakingDamage is learned as well, but it is not pinned, so the Descriptions
            // line below holds only the pinned quest.
            Assert.Equal("Win a mission without taking damage", PinnedQuestsMod.Texts[WinWithoutTakingDamage]);
            Assert.False(PinnedQuestsMod.Texts.ContainsKey(KillEnemies));
            Assert.False(PinnedQuestsMod.Texts.ContainsKey(ReachLevel20));
            Assert.Contains("Descriptions = KillGuardiansWithValarian::Kill 500 Guardians now\n", ConfigText);
        }

        [Fact]
        public void The_cards_background_is_the_largest_picture_that_is_no_fill_bar_icon_or_mask_and_the_HUD_cards_wear_it()
        {
            Start();
            PinnedQuestsMod.Toggle(KillEnemies);
            ChallengeCategoryPanel menu = Game.QuestsMenu();
            // A fill bar larger than any other picture is added to a card; its sprite name marks
            // it as a fill bar, so the background choice must pass over it.
            Image fill = new GameObject("ProgressFill").AddComponent<Image>();
            fill.rectTransform.SetParent(Game.Card(menu, KillGuardiansWithValarian).transform, false);
            fill.rectTransform.sizeDelta = new Vector2(2000f, 400f);
            fill.sprite = new Sprite { name = "bar_fill" };
            Host.Run(1f);

            // The saved background begins with the sprite name and its colour, separated by |; the
            // HUD's Background image is expected to use that sprite, the Sliced type and alpha
            // 0.85.
            Assert.Contains("CardBackground = quest_card_bg|1,1,1,0.85|1|1", ConfigText);
            Canvas hud = Game.Mission();
            Host.Run(2f);
            Image background = hud.transform.Find("PinnedQuests").GetComponentsInChildren<Image>().First(i => i.name == "Background");
            Assert.Equal(("quest_card_bg", Image.Type.Sliced, 0.85f), (background.sprite.name, background.type, background.color.a));
        }

        [Fact]
        public void The_pin_picture_is_the_remembered_one_first_else_the_first_sprite_named_like_a_pin()
        {
            // Constructing a sprite is enough for it to be found; spinner and ping contain "pin"
            // but are expected to be passed over, leaving hud_pin as the first pin-like name.
            Saved("PinIcon = old_pin_art");
            Start();
            Sprite remembered = new Sprite { name = "old_pin_art" };
            new Sprite { name = "spinner" };
            new Sprite { name = "ping" };
            new Sprite { name = "hud_pin" };
            PinView upgrades = Game.UpgradeScreen();
            ChallengeCategoryPanel menu = Game.QuestsMenu();
            Host.Run(11f);
            Assert.Equal("old_pin_art dim", Game.Pin(menu, KillEnemies));

            // The upgrade screen's sprites, the remembered sprite and the old menu are destroyed,
            // so a new menu must fall back to the name search.
            foreach (Image image in upgrades.GetComponentsInChildren<Image>())
            {
                UnityEngine.Object.DestroyImmediate(image.sprite);
            }
            UnityEngine.Object.DestroyImmediate(upgrades.gameObject);
            UnityEngine.Object.DestroyImmediate(remembered);
            UnityEngine.Object.DestroyImmediate(menu.gameObject);
            menu = Game.QuestsMenu();
            Host.Run(11f);
            Assert.Equal("hud_pin dim", Game.Pin(menu, KillEnemies));
        }

        [Fact]
        public void Quest_facts_come_from_the_game_and_the_text_from_memory_then_the_table_then_the_id()
        {
            Start();
            // The remembered text outranks the string table for ReachLevel20; KillEnemies is read
            // from the table, and WinWithoutTakingDamage, having neither, is spaced out from its
            // id.
            PinnedQuestsMod.RememberText(ReachLevel20, "Reach level twenty");
            Progress.Completed.Add(ReachLevel20);
            List<ChallengeConfiguration> configs = ChallengeConfigurationRepository.Get();
            ChallengeConfiguration[] loaded = configs.ToArray();
            // The quest configurations are emptied for one lookup and then put back, and the later
            // lookups must still give the full results.
            configs.Clear();
            Quests.Text(KillEnemies); // an early frame: the quest list isn't ready yet
            configs.AddRange(loaded);

            Assert.Equal("Reach level twenty", Quests.Text(ReachLevel20));
            Assert.Equal("Defeat 1,000 enemies", Quests.Text(KillEnemies));
            Assert.Equal("Win Without Taking Damage", Quests.Text(WinWithoutTakingDamage));
            // Progress gives current, target and done; ReachLevel20 reads done at 7 of 20 because
            // it was added to Progress.Completed.
            Assert.Equal((120, 500, false), Quests.Progress(KillGuardiansWithValarian));
            Assert.Equal((7, 20, true), Quests.Progress(ReachLevel20));
            Assert.Equal(1f, Quests.Config(WinWithoutTakingDamage).GetTargetValue());
        }

        [Fact]
        public void In_a_mission_each_pinned_quest_has_a_card_with_its_icon_text_count_and_bar()
        {
            Start();
            PinnedQuestsMod.Toggle(KillGuardiansWithValarian);
            PinnedQuestsMod.Toggle(KillEnemies);
            PinnedQuestsMod.Toggle(WinWithoutTakingDamage);
            Canvas hud = Game.Mission();
            Host.Run(2f);

            // Each card reads text | count | bar fill. 120 of 500 gives a bar of 0.24, a completed
            // quest shows Done with a full bar, and a quest with nothing done yet shows Not yet
            // with an empty bar.
            Assert.Equal(new[]
            {
                "Kill Guardians With Valarian | 120 / 500 | bar 0.24",
                "Defeat 1,000 enemies | Done | bar 1.00",
                "Win Without Taking Damage | Not yet | bar 0.00"
            }, Game.Cards(hud.transform));
            Image icon = hud.transform.Find("PinnedQuests").GetComponentsInChildren<Image>().First(i => i.name == "Icon");
            Assert.Equal("icon_KillGuardiansWithValarian", icon.sprite.name);
        }

        [Fact]
        public void HUD_cards_show_only_in_a_mission_with_Show_on_something_pinned_and_no_shop_and_come_back_under_a_new_canvas()
        {
            Start();
            PinnedQuestsMod.Toggle(KillEnemies);
            Host.Run(2f);
            // Outside a mission no PinnedQuests object exists anywhere, even with a pin.
            Assert.DoesNotContain(Resources.FindObjectsOfTypeAll<GameObject>(), o => o.name == "PinnedQuests");

            Canvas hud = Game.Mission();
            Host.Run(2f);
            Assert.Single(Game.Cards(hud.transform));
            PinnedQuestsMod.UnpinAll();
            Host.Run(1f);
            Assert.Empty(Game.Cards(hud.transform));
            PinnedQuestsMod.Toggle(KillEnemies);
            // A store that is exiting counts as a shop, so the cards stay hidden while it is set.
            StoreManager.Instance = new GameObject("Store").AddComponent<StoreManager>();
            StoreManager.Instance.IsExitingStore = true;
            Host.Run(1f);
            Assert.Empty(Game.Cards(hud.transform));
            StoreManager.Instance.IsExitingStore = false;
            PinnedQuestsMod.Show.Value = false;
            Host.Run(0.2f);
            Assert.Empty(Game.Cards(hud.transform));
            PinnedQuestsMod.Show.Value = true;
            Host.Run(0.2f);
            Assert.Single(Game.Cards(hud.transform));

            // After the HUD canvas is destroyed, a new mission is expected to bring the cards back
            // under the new canvas.
            UnityEngine.Object.Destroy(hud.gameObject);
            Host.Run(1f);
            Canvas next = Game.Mission();
            Host.Run(2f);
            Assert.Single(Game.Cards(next.transform));
        }

        [Fact]
        public void Show_Completed_off_drops_done_quests_and_the_layout_set_on_the_Mod_Menu_page_lines_up_the_grid()
        {
            Start();
            PinnedQuestsMod.Toggle(KillGuardiansWithValarian);
            PinnedQuestsMod.Toggle(KillEnemies);
            PinnedQuestsMod.Toggle(ReachLevel20);
            Canvas hud = Game.Mission();
            Host.Run(2f);
            GridLayoutGroup grid = hud.transform.Find("PinnedQuests").GetComponent<GridLayoutGroup>();
            Page page = Menu.Pages.Single(p => p.Id == "PinnedQuests");

            // Vertical is one fixed column, Horizontal one fixed row, and Grid uses Grid Columns
            // as its column count.
            Assert.Equal((GridLayoutGroup.Constraint.FixedColumnCount, 1), (grid.constraint, grid.constraintCount));
            page.Set("Layout", QuestLayout.Horizontal);
            Host.Run(0.1f);
            Assert.Equal((GridLayoutGroup.Constraint.FixedRowCount, 1), (grid.constraint, grid.constraintCount));
            page.Set("Layout", QuestLayout.Grid);
            page.Set("Grid Columns", 3);
            Host.Run(0.1f);
            Assert.Equal((GridLayoutGroup.Constraint.FixedColumnCount, 3), (grid.constraint, grid.constraintCount));

            // With Show Completed off, two of the three cards stay; the completed KillEnemies card
            // is the one dropped.
            page.Set("Show Completed", false);
            Host.Run(1f);
            Assert.Equal(2, Game.Cards(hud.transform).Count);
            Assert.DoesNotContain(Game.Cards(hud.transform), c => c.Contains("Done"));
        }

        [Fact]
        public void A_drag_moves_the_cards_a_wheel_notch_resizes_them_and_both_stay_inside_the_canvas()
        {
            Start();
            PinnedQuestsMod.Toggle(KillEnemies);
            Game.Mission();
            Host.Run(2f);
            // The cards' top-right corner is 40 from the right edge and 150 above the middle: (1880, 690).
            Drag(new Vector2(1870f, 680f), new Vector2(1770f, 580f));
            // The drag moves by (−100, −100). OffsetX counts from the right edge, so it goes from
            // 40 to 140, and OffsetY goes from 150 down to 50.
            Assert.Equal((140f, 50f), (PinnedQuestsMod.OffsetX.Value, PinnedQuestsMod.OffsetY.Value));
            Assert.Contains("OffsetFromRight = 140", ConfigText);

            // A notch of 120 over the cards grows Size from 0.75 to 0.8; the same notch away from
            // the cards changes nothing.
            Host.Mouse.position.value = new Vector2(1760f, 570f);
            Host.Mouse.scroll.value = new Vector2(0f, 120f);
            Host.Run(0.1f);
            Assert.Equal(0.8f, PinnedQuestsMod.Size.Value);
            Host.Mouse.position.value = new Vector2(100f, 100f);
            Host.Mouse.scroll.value = new Vector2(0f, 120f);
            Host.Run(0.1f);
            Assert.Equal(0.8f, PinnedQuestsMod.Size.Value);

            // A drag far past the top-right is held inside the canvas: OffsetX stops at 0 and
            // OffsetY at 540, which puts the top at the top edge of a canvas 1080 high.
            Drag(new Vector2(1760f, 570f), new Vector2(3000f, 2000f));
            Assert.Equal((0f, 540f), (PinnedQuestsMod.OffsetX.Value, PinnedQuestsMod.OffsetY.Value));
            // Dragging far to the bottom-left stops the cards at the left and bottom edges: 1920 −
            // 624 gives 1296 from the right, and 136 − 540 gives −404.
            Drag(new Vector2(1900f, 1060f), new Vector2(-3000f, -2000f));
            // 780 × 170 cards at 0.8 are 624 × 136.
            Assert.Equal((1296f, -404f), (PinnedQuestsMod.OffsetX.Value, PinnedQuestsMod.OffsetY.Value));
        }

        [Fact]
        public void The_Mod_Menu_page_lists_the_pins_with_Unpin_buttons_and_the_settings_and_is_refreshed_on_each_change()
        {
            Start();
            Page page = Menu.Pages.Single(p => p.Id == "PinnedQuests");
            Assert.Contains("No quests pinned.", page.Lines);
            int refreshes = Menu.Refreshes;
            PinnedQuestsMod.Toggle(KillEnemies);
            PinnedQuestsMod.Toggle(ReachLevel20);

            // Each toggle refreshes the menu at least once.
            Assert.True(Menu.Refreshes >= refreshes + 2);
            // All pins share one line, joined by newlines, each shown as its text with an Unpin
            // button; ReachLevel20 has no text, so its id is spaced out.
            Assert.Contains("Defeat 1,000 enemies  [Unpin]\nReach Level20  [Unpin]", page.Lines);
            Assert.Contains("[Edit Position & Size]  [Unpin All]", page.Lines);
            // The settings follow from the seventh line on, each with its default.
            Assert.Equal(new[] { "Show Pinned Quests: True", "Show Completed: True", "Layout: Vertical", "Grid Columns: 2", "Card Width: 780",
                "Card Height: 170", "Size: 0.75", "Position X: 40", "Position Y: 150" }, page.Lines.Skip(6));
            // With an index, Press picks the second Unpin button, which belongs to ReachLevel20.
            page.Press("Unpin", 1);
            Assert.Equal(new[] { KillEnemies }, PinnedQuestsMod.Pinned);
            page.Press("Unpin All");
            Assert.Empty(PinnedQuestsMod.Pinned);
        }

        [Fact]
        public void The_HUD_editor_shows_examples_when_nothing_is_pinned_works_on_the_live_cards_in_a_mission_and_resets()
        {
            Start();
            // With nothing pinned, opening the editor shows two sample cards under a preview
            // object.
            Menu.Pages.Single(p => p.Id == "PinnedQuests").Press("Edit Position & Size");
            Host.Run(0.5f);
            Assert.Equal(new[]
            {
                "Pin quests in the Quests menu to see them here. | 120 / 500 | bar 0.24",
                "Sample quest: defeat 1,000 enemies. | Done | bar 1.00"
            }, Game.Cards(HudEditor.Shown.parent, "PinnedQuestsPreview"));

            // The edits are made on the preview and carried over to the mission HUD: offset (−40,
            // 150) + (−60, 20) gives (−100, 170), scale 1.5, and a width of 2000 is held to 1600
            // while the height of 200 is kept.
            HudEditor.Move(new Vector2(-60f, 20f));
            HudEditor.Resize(1.5f);
            HudEditor.ResizeCards(new Vector2(2000f, 200f));
            Canvas hud = Game.Mission();
            Host.Run(2f);
            // In the mission, Shown is expected to switch to the HUD's own PinnedQuests object,
            // holding two cards.
            Assert.Same(hud.transform.Find("PinnedQuests"), HudEditor.Shown);
            Assert.Equal(2, Game.Cards(hud.transform).Count);
            Assert.Equal((new Vector2(-100f, 170f), 1.5f), (HudEditor.Shown.anchoredPosition, HudEditor.Shown.localScale.x));
            Assert.Equal(new Vector2(1600f, 200f), HudEditor.Shown.GetComponent<GridLayoutGroup>().cellSize);

            // Resetting restores the defaults: offset (−40, 150), size 0.75 and cards of 780 ×
            // 170.
            HudEditor.ResetOpened();
            Assert.Equal((new Vector2(-40f, 150f), 0.75f), (HudEditor.Opened.GetOffset(), HudEditor.Opened.GetSize()));
            Assert.Equal(new Vector2(780f, 170f), HudEditor.Opened.GetDimensions());
            // Closing the editor with nothing pinned leaves the mission HUD with no cards.
            HudEditor.Close();
            Host.Run(1f);
            Assert.Empty(Game.Cards(hud.transform));
        }

        /// <summary>
        /// The description text is the TMP_Text on the same object as the card's
        /// descriptionLocalizer.
        /// </summary>
        private static TMP_Text Label(ChallengeCategoryPanel menu, ChallengeId id) =>
            Game.Card(menu, id).descriptionLocalizer.GetComponent<TMP_Text>();

        /// <summary>
        /// Press, move and release each get their own short frame, so the mod sees the press, then
        /// the new position while the button is held, then the release.
        /// </summary>
        private static void Drag(Vector2 from, Vector2 to)
        {
            Host.Mouse.position.value = from;
            Host.Mouse.leftButton.Press();
            Host.Run(0.1f);
            Host.Mouse.position.value = to;
            Host.Run(0.1f);
            Host.Mouse.leftButton.Release();
            Host.Run(0.1f);
        }
    }
}
