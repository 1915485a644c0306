/*
 * Lets MelonLoader-style mod code compile and run under BepInEx's IL2CPP loader by supplying the
 * types that code expects. The three assembly attributes accept MelonLoader's arguments but keep
 * none of them. MelonBase holds the logger and Harmony instance a mod reads, and can look up other
 * loaded plugins. MelonMod supplies empty lifecycle hooks for a mod to override.
 */
using System;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;
using UnityEngine;

namespace MelonLoader
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class MelonInfoAttribute : Attribute
    {
        /// <summary>
        /// The arguments are thrown away; the attribute only has to compile and mark the assembly.
        /// </summary>
        public MelonInfoAttribute(Type type, string name, string version, string author, string downloadLink = null) { }
    }
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class MelonGameAttribute : Attribute
    {
        public MelonGameAttribute(string developer = null, string name = null) { }
    }
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class MelonOptionalDependenciesAttribute : Attribute
    {
        public MelonOptionalDependenciesAttribute(params string[] names) { }
    }

    public abstract class MelonBase
    {
        public MelonLogger.Instance LoggerInstance { get; internal set; }
        public HarmonyLib.Harmony HarmonyInstance { get; internal set; }
        // runtime link to another mod (by its BepInEx name).
        public static object FindMelon(string name, string author)
        {
            try
            {
                // Returns the first loaded plugin whose metadata name equals name, ignoring case,
                // and whose instance exists; author plays no part in the match.
                foreach (var kv in IL2CPPChainloader.Instance.Plugins)
                {
                    var info = kv.Value;
                    if (info != null && info.Metadata != null
                        && string.Equals(info.Metadata.Name, name, StringComparison.OrdinalIgnoreCase)
                        && info.Instance != null)
                        return info;
                }
            }
            catch { }
            // Also reached when enumerating the chainloader throws, so callers get null rather
            // than an exception.
            return null;
        }
    }

    public abstract class MelonMod : MelonBase
    {
        /// <summary>
        /// Every hook is empty, so a subclass overrides only the ones it needs.
        /// </summary>
        public virtual void OnInitializeMelon() { }
        public virtual void OnLateInitializeMelon() { }
        public virtual void OnUpdate() { }
        public virtual void OnLateUpdate() { }
        public virtual void OnFixedUpdate() { }
        public virtual void OnGUI() { }
        public virtual void OnApplicationQuit() { }
        public virtual void OnSceneWasLoaded(int buildIndex, string sceneName) { }
        public virtual void OnSceneWasInitialized(int buildIndex, string sceneName) { }
        public virtual void OnSceneWasUnloaded(int buildIndex, string sceneName) { }
    }
}
