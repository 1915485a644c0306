/*
 * Exercises the layer that runs MelonLoader-style mods and preferences inside the BepInEx plugin,
 * and the bridge that puts those preferences on Mod Menu pages. Every test calls the base class's
 * Start first, because the plugin is then read from the chainloader's list and its settings from
 * PinnedQuestsMod. After that, frames are driven with Host.Run, and the results are read from Log,
 * ConfigText and the pages' Lines. CountingMod keeps the last instance it initialised, so a test
 * can inspect the mod that MelonCompat.Start built.
 */
using System.Linq;
using BepInEx.Unity.IL2CPP;
using BrigadeModMenu;
using Example;
using MelonLoader;
using PinnedQuests.BepInExPlugin;
using Xunit;

namespace PinnedQuests.Tests
{
    /// <summary>The MelonLoader-style layer and the Mod Menu bridge, as a mod uses them.</summary>
    public class LayerTests : PluginTest
    {
        [Fact]
        public void MelonCompat_starts_a_mod_with_the_plugins_log_and_a_Harmony_of_its_id_and_brings_it_each_frame()
        {
            Start();
            BasePlugin plugin = (BasePlugin)IL2CPPChainloader.Instance.Plugins[Plugin.Guid].Instance;

            // The plugin is passed in so the mod shares its log: the warning below is expected
            // under the plugin's source name, Pinned Quests, not under the mod id "test.mod",
            // which instead becomes the Harmony id.
            MelonCompat.Start<CountingMod, Runner>(plugin, "test.mod");
            Assert.Equal(1, CountingMod.Last.Initialized);
            Host.Run(0.5f);
            CountingMod.Last.LoggerInstance.Warning("careful");

            // Half a second of frames must give at least five updates; the bound is from below
            // only, so extra frames from Host.Run never fail it.
            Assert.True(CountingMod.Last.Updates >= 5);
            Assert.Equal("test.mod", CountingMod.Last.HarmonyInstance.Id);
            Assert.Contains("[Warning:Pinned Quests] careful", Log);
        }

        [Fact]
        public void Preferences_keep_to_their_range_are_written_to_the_plugins_file_and_read_back_on_the_next_start()
        {
            Start();
            // Columns is set to 9 and reads back 6, the top of its acceptable range, because
            // ConfigEntry.Value clamps before storing; Size, Layout and one pin are set to be read
            // back after the restart.
            PinnedQuestsMod.Columns.Value = 9;
            PinnedQuestsMod.Size.Value = 1.25f;
            PinnedQuestsMod.Layout.Value = QuestLayout.Grid;
            PinnedQuestsMod.Toggle(ChallengeId.KillEnemies);

            Assert.Equal(6, PinnedQuestsMod.Columns.Value);
            // The saved line uses the "Key = value" form that ConfigFile.Save writes, with the
            // newline that ends it.
            Assert.Contains("Columns = 6\n", ConfigText);
            Assert.Equal(0.75f, (float)PinnedQuestsMod.Size.DefaultValue);
            // Pinned is emptied by hand, so the "1 pinned" logged by the second Start can only
            // come from the saved file, not from the list left in memory.
            PinnedQuestsMod.Pinned.Clear();
            Start();
            Assert.Equal((6, 1.25f, QuestLayout.Grid), (PinnedQuestsMod.Columns.Value, PinnedQuestsMod.Size.Value, PinnedQuestsMod.Layout.Value));
            Assert.Contains("ready — 1 pinned", Log);
        }

        [Fact]
        public void FindMelon_finds_a_loaded_plugin_by_its_name_in_any_case_and_nothing_for_an_unknown_name()
        {
            Start();

            // The name matches with different letter case and a null second argument; a name that
            // no plugin has gives null even when the second argument is given.
            Assert.Same(IL2CPPChainloader.Instance.Plugins[Plugin.Guid], MelonBase.FindMelon("PINNED quests", null));
            Assert.Null(MelonBase.FindMelon("Unknown Mod", "someone"));
        }

        [Fact]
        public void Entry_puts_a_preference_on_a_page_under_its_display_name_or_label_and_skips_a_missing_one()
        {
            Start();
            // The null entry is skipped, Size shows under its own display name, and Show is
            // labelled by the given function, so exactly two lines are expected.
            Page page = Menu.AddPage("test", "Test")
                .Entry((MelonPreferences_Entry)null)
                .Entry(PinnedQuestsMod.Size)
                .Entry(PinnedQuestsMod.Show, () => "Visible");

            Assert.Equal(new[] { "Size: 0.75", "Visible: True" }, page.Lines);
            // Setting a value through the page writes it into the preference itself.
            page.Set("Size", 1.5f);
            Assert.Equal(1.5f, PinnedQuestsMod.Size.Value);
        }

        [Fact]
        public void Category_hides_the_categorys_own_page_and_adds_its_visible_entries_in_order()
        {
            Start();
            MelonPreferences_Category category = MelonPreferences.CreateCategory("OtherMod", "Other Mod");
            category.CreateEntry("Speed", 2, "Speed", "How fast");
            // The trailing true marks Secret as hidden, and the page is expected to leave it out.
            category.CreateEntry("Secret", "", "Secret", "Kept out of sight", true);
            category.CreateEntry("Loud", false, "Loud Sounds", "Play loud sounds");

            Page page = Menu.AddPage("other", "Other").Category(category);

            // Adding the category also records its identifier in HiddenCategories, so the
            // category's own page is no longer shown.
            Assert.Contains("OtherMod", Menu.HiddenCategories);
            Assert.Equal(new[] { "Speed: 2", "Loud Sounds: False" }, page.Lines);
        }

        private sealed class CountingMod : MelonMod
        {
            /// <summary>
            /// Set in OnInitializeMelon, so after MelonCompat.Start it points at the mod just
            /// created; being static, it keeps its value from one test to the next.
            /// </summary>
            public static CountingMod Last;
            public int Initialized;
            public int Updates;

            public override void OnInitializeMelon()
            {
                Last = this;
                Initialized++;
            }

            public override void OnUpdate()
            {
                Updates++;
            }
        }
    }
}
