using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.UI;

namespace Example
{
    /// <summary>BepInEx's and the engine's part, played by the stand-ins in stubs/.</summary>
    public static class Host
    {
        /// <summary>As BepInEx: the config folder, the Mod Menu's assembly first when it is installed, then the plugin.</summary>
        public static void Start(string configFolder, bool withModMenu)
        {
            Paths.ConfigPath = configFolder;
            if (withModMenu)
            {
                Assembly.Load("BrigadeModMenu");
            }
            IL2CPPChainloader.Instance.Load(typeof(PinnedQuests.BepInExPlugin.Plugin));
        }

        /// <summary>As the engine: frames of a tenth of a second, for that long.</summary>
        public static void Run(float seconds)
        {
            for (int i = 0; i < Math.Round(seconds * 10); i++)
            {
                Engine.Frame(0.1f);
            }
        }

        public static Mouse Mouse => Mouse.current ??= new Mouse();
    }

    /// <summary>The game's part: its quests, the player's progress and the screens that the plugin reads.</summary>
    public static class Game
    {
        /// <summary>Each quest's target and the text that the Quests menu shows for it.</summary>
        private static readonly (ChallengeId Id, int Target, string Text)[] Quests =
        {
            (ChallengeId.KillGuardiansWithValarian, 500, "Kill 500 Guardians with Valarian"),
            (ChallengeId.KillEnemies, 1000, "Defeat 1,000 enemies"),
            (ChallengeId.WinWithoutTakingDamage, 1, "Win a mission without taking damage"),
            (ChallengeId.ReachLevel20, 20, "Reach level 20")
        };

        /// <summary>The quest configurations and the string table, loaded once as the game does.</summary>
        public static void Load()
        {
            if (ChallengeConfigurationRepository.Get().Count > 0)
            {
                return;
            }
            foreach ((ChallengeId id, int target, string _) in Quests)
            {
                ChallengeConfigurationRepository.Get().Add(new ChallengeConfiguration { Id = id, TargetValue = target, Icon = new Sprite { name = "icon_" + id } });
            }
            StringTable table = new StringTable();
            table.AddEntry("Challenge_KillEnemies", "Defeat {0} enemies");
            LocalizationSettings.StringDatabase.Tables["Localization_Strings"] = table;
        }

        /// <summary>The player, with progress on three quests, one of them done.</summary>
        public static ChallengeManager Player()
        {
            LocalPlayer.Instance = new GameObject("LocalPlayer").AddComponent<LocalPlayer>();
            ChallengeManager manager = LocalPlayer.Instance.GetChallengeManager();
            manager.ProgressForChallenges[ChallengeId.KillGuardiansWithValarian] = new ChallengeProgress { Value = 120 };
            manager.ProgressForChallenges[ChallengeId.KillEnemies] = new ChallengeProgress { Value = 1000, IsCompleted = true };
            manager.ProgressForChallenges[ChallengeId.ReachLevel20] = new ChallengeProgress { Value = 7 };
            return manager;
        }

        /// <summary>The Quests menu: a card per quest with its background, icon and localized text.</summary>
        public static ChallengeCategoryPanel QuestsMenu()
        {
            ChallengeCategoryPanel menu = new GameObject("Quests").AddComponent<ChallengeCategoryPanel>();
            Sprite background = new Sprite { name = "quest_card_bg" };
            foreach (ChallengeConfiguration config in ChallengeConfigurationRepository.Get())
            {
                ChallengeProgressPanel card = Child<ChallengeProgressPanel>(menu.transform, "Card", 900f, 180f);
                Image image = Child<Image>(card.transform, "Background", 900f, 180f);
                image.sprite = background;
                image.type = Image.Type.Sliced;
                image.color = new Color(1f, 1f, 1f, 0.85f);
                Child<Image>(card.transform, "Icon", 100f, 100f).sprite = config.Icon;
                TextMeshProUGUI text = Child<TextMeshProUGUI>(card.transform, "Description", 600f, 60f);
                text.text = Quests.First(q => q.Id == config.Id).Text;
                card.descriptionLocalizer = text.gameObject.AddComponent<LocalizeStringEvent>();
                card.descriptionLocalizer.StringReference = new LocalizedString { TableEntryReference = new TableEntryReference { Key = "Challenge_" + config.Id } };
                menu.challengeProgressPanelsForConfigurations[config] = card;
            }
            return menu;
        }

        /// <summary>The upgrade screen, whose pin button shows a frame and the pin picture.</summary>
        public static PinView UpgradeScreen()
        {
            PinView view = new GameObject("Upgrades").AddComponent<PinView>();
            view.pinButton = Child<ClickableButton>(view.transform, "PinButton", 64f, 64f);
            Child<Image>(view.pinButton.transform, "Frame", 64f, 64f).sprite = new Sprite { name = "button_frame" };
            Child<Image>(view.pinButton.transform, "Glyph", 48f, 48f).sprite = new Sprite { name = "upgrade_pin" };
            return view;
        }

        /// <summary>A mission's HUD: a 1920×1080 root canvas holding the spell slots.</summary>
        public static Canvas Mission()
        {
            Canvas hud = new GameObject("HUD").AddComponent<Canvas>();
            ((RectTransform)hud.transform).sizeDelta = new Vector2(1920f, 1080f);
            Child<SpellSlotsDisplay>(hud.transform, "SpellSlots", 600f, 120f);
            return hud;
        }

        /// <summary>The pin on a quest's card: its word, or its picture lit or dim; "none" without a pin.</summary>
        public static string Pin(ChallengeCategoryPanel menu, ChallengeId id)
        {
            Transform pin = Card(menu, id).transform.Find("PinnedQuests_Pin");
            TMP_Text label = pin?.GetComponentInChildren<TMP_Text>(true);
            Image image = pin?.GetComponent<Image>();
            return pin == null ? "none" : label != null ? label.text : image.sprite.name + (image.color.r > 0.5f ? " lit" : " dim");
        }

        public static void ClickPin(ChallengeCategoryPanel menu, ChallengeId id)
        {
            Card(menu, id).transform.Find("PinnedQuests_Pin").GetComponent<Button>().onClick.Invoke();
        }

        public static ChallengeProgressPanel Card(ChallengeCategoryPanel menu, ChallengeId id) =>
            menu.challengeProgressPanelsForConfigurations.First(pair => pair.Key.Id == id).Value;

        /// <summary>The pinned-quest cards shown under a canvas, a line each: text, count and bar.</summary>
        public static List<string> Cards(Transform canvas, string name = "PinnedQuests")
        {
            Transform root = canvas.Find(name);
            List<string> cards = new List<string>();
            foreach (HorizontalLayoutGroup card in root != null ? root.GetComponentsInChildren<HorizontalLayoutGroup>() : new HorizontalLayoutGroup[0])
            {
                TMP_Text[] texts = card.GetComponentsInChildren<TMP_Text>();
                float bar = card.GetComponentsInChildren<Image>().First(i => i.name == "Fill").rectTransform.anchorMax.x;
                cards.Add($"{texts[0].text} | {texts[1].text} | bar {bar:0.00}");
            }
            return cards;
        }

        private static T Child<T>(Transform parent, string name, float width, float height) where T : Component
        {
            T component = new GameObject(name).AddComponent<T>();
            RectTransform rect = (RectTransform)component.transform;
            rect.SetParent(parent, false);
            rect.sizeDelta = new Vector2(width, height);
            return component;
        }
    }
}
