using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using UnityEngine;

namespace MelonLoader
{
    /// <summary>
    /// Starts a MelonLoader-style mod from a BepInEx plugin and drives its hooks.
    /// </summary>
    public static class MelonCompat
    {
        private static MelonMod _mod;

        /// <summary>
        /// Creates the mod with the plugin's log, a Harmony of the plugin's id and the plugin's config
        /// file for its preferences, initializes it, then adds the runner that brings it the engine's
        /// frames.
        /// </summary>
        public static void Start<TMod, TRunner>(BasePlugin plugin, string id)
            where TMod : MelonMod, new()
            where TRunner : MonoBehaviour
        {
            TMod mod = new TMod();
            mod.LoggerInstance = new MelonLogger.Instance(plugin.Log);
            mod.HarmonyInstance = new HarmonyLib.Harmony(id);
            MelonPreferences.File = plugin.Config;
            mod.OnInitializeMelon();
            _mod = mod;
            plugin.AddComponent<TRunner>();
        }

        /// <summary>Called by the runner every frame.</summary>
        public static void Update()
        {
            _mod?.OnUpdate();
        }
    }

    public static class MelonLogger
    {
        /// <summary>A mod's log, written to its plugin's BepInEx log.</summary>
        public class Instance
        {
            private readonly ManualLogSource _log;

            public Instance(ManualLogSource log)
            {
                _log = log;
            }

            public void Msg(string text)
            {
                _log.LogInfo(text);
            }

            public void Warning(string text)
            {
                _log.LogWarning(text);
            }
        }
    }
}
