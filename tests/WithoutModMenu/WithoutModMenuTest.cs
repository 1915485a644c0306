/*
 * Runs the plugin with the mod menu disabled, pins one challenge from the quests menu and checks
 * that the HUD shows its card while no mod menu assembly is loaded.
 */
using System;
using System.IO;
using Example;
using UnityEngine;
using Xunit;

namespace PinnedQuests.Tests
{
    public class WithoutModMenuTest
    {
        [Fact]
        public void Without_the_Mod_Menu_the_plugin_pins_and_shows_the_cards_the_same_with_no_page()
        {
            // A GUID-named temp path gives each test run its own separate directory.
            Host.Start(Path.Combine(Path.GetTempPath(), "pinned-quests-" + Guid.NewGuid().ToString("N")), withModMenu: false);
            Game.Load();
            Game.Player();
            ChallengeCategoryPanel menu = Game.QuestsMenu();
            Canvas hud = Game.Mission();
            Host.Run(1f);
            Game.ClickPin(menu, ChallengeId.ReachLevel20);
            Host.Run(1f);

            Assert.Equal(new[] { "Reach level 20 | 7 / 20 | bar 0.35" }, Game.Cards(hud.transform));
            Assert.DoesNotContain(AppDomain.CurrentDomain.GetAssemblies(), a => a.GetName().Name == "BrigadeModMenu");
        }
    }
}
