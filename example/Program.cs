// The example: plays BepInEx, the game and the engine around the plugin, through the stand-ins in stubs/,
// and prints what a player would see. Its config folder (default run/BepInEx/config) is kept between runs.
using System;
using System.IO;
using System.Linq;
using BrigadeModMenu;
using Example;
using UnityEngine;

string folder = args.Length > 0 ? args[0] : Path.Combine("run", "BepInEx", "config");
Host.Start(folder, withModMenu: true);
Game.Load();
Game.Player();
ChallengeId[] quests = Enum.GetValues<ChallengeId>();

ChallengeCategoryPanel menu = Game.QuestsMenu();
Host.Run(1f);
Console.WriteLine("\n-- Quests menu: " + string.Join(", ", quests.Select(id => id + ": " + Game.Pin(menu, id))));
Game.UpgradeScreen();
Host.Run(11f);
Console.WriteLine("-- after the upgrade screen: " + string.Join(", ", quests.Select(id => id + ": " + Game.Pin(menu, id))));
Game.ClickPin(menu, ChallengeId.KillGuardiansWithValarian);
Game.ClickPin(menu, ChallengeId.KillEnemies);
Host.Run(1f);
Console.WriteLine("-- two pins clicked: " + string.Join(", ", quests.Select(id => id + ": " + Game.Pin(menu, id))));

UnityEngine.Object.Destroy(menu.gameObject);
Canvas hud = Game.Mission();
Host.Run(2f);
Console.WriteLine("\n-- Mission HUD:\n  " + string.Join("\n  ", Game.Cards(hud.transform)));

// A drag of 100 px left and down from just inside the cards' top-right corner, then a wheel notch up.
Vector2 corner = new Vector2(1900f, 520f) + ((RectTransform)hud.transform.Find("PinnedQuests")).anchoredPosition;
Host.Mouse.position.value = corner;
Host.Mouse.leftButton.Press();
Host.Run(0.1f);
Host.Mouse.position.value = corner - new Vector2(100f, 100f);
Host.Mouse.leftButton.Release();
Host.Run(0.1f);
Host.Mouse.scroll.value = new Vector2(0f, 120f);
Host.Run(0.1f);

Page page = Menu.Pages.First(p => p.Id == "PinnedQuests");
Console.WriteLine("\n-- Mod Menu page after a drag and a wheel turn:\n" + string.Join("\n", page.Lines));
page.Press("Unpin");
Host.Run(1f);
Console.WriteLine("\n-- after one Unpin: " + page.Lines.ElementAt(2) + "\n  HUD: " + string.Join("; ", Game.Cards(hud.transform)));
page.Press("Edit Position & Size");
Host.Run(0.5f);
Console.WriteLine("-- HUD editor on " + HudEditor.Opened.Name + ": " + HudEditor.Shown.name + ", " + Game.Cards(hud.transform).Count + " card(s)");
HudEditor.Close();

Console.WriteLine("\n-- " + Path.Combine(folder, "SpellBrigade.PinnedQuests.cfg") + ":\n" + File.ReadAllText(Path.Combine(folder, "SpellBrigade.PinnedQuests.cfg")));
