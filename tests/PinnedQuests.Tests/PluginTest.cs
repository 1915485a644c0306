using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Example;
using PinnedQuests;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// The mod keeps static state, so its tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PinnedQuests.Tests
{
    /// <summary>
    /// Each test is a new session: the scene, pins, texts and quest facts of earlier tests are gone, the game's quests
    /// and the player's progress are set up, and the plugin's config folder and log are the test's own.
    /// </summary>
    public abstract class PluginTest : IDisposable
    {
        private readonly TextWriter _console = Console.Out;
        private readonly StringWriter _log = new StringWriter();
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "pinned-quests-" + Guid.NewGuid().ToString("N"));
        protected readonly ChallengeManager Progress;

        protected PluginTest()
        {
            foreach (UnityEngine.Object obj in Resources.FindObjectsOfTypeAll<UnityEngine.Object>())
            {
                if (!(obj is ChallengeConfiguration) && !ChallengeConfigurationRepository.Get().Any(c => c.Icon == obj))
                {
                    UnityEngine.Object.DestroyImmediate(obj);
                }
            }
            PinnedQuestsMod.Pinned.Clear();
            PinnedQuestsMod.Texts.Clear();
            typeof(Quests).GetField("_configs", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            ((IDictionary)typeof(Quests).GetField("FromTable", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            Mouse.current = null;
            StoreManager.Instance = null;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Console.SetOut(_log);
            Game.Load();
            Progress = Game.Player();
        }

        protected string Log => _log.ToString();

        protected string ConfigPath => Path.Combine(Folder, "SpellBrigade.PinnedQuests.cfg");

        protected string ConfigText => File.ReadAllText(ConfigPath);

        protected void Start() => Host.Start(Folder, withModMenu: true);

        /// <summary>A config file as an earlier run would have left it.</summary>
        protected void Saved(string lines)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(ConfigPath, "[PinnedQuests]\n" + lines + "\n");
        }

        public void Dispose()
        {
            Console.SetOut(_console);
            if (Directory.Exists(Folder))
            {
                Directory.Delete(Folder, true);
            }
        }
    }
}
