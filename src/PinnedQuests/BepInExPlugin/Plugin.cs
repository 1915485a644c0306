/*
 * BepInEx entry point: it hands start-up to MelonCompat, passing the mod type and the Runner
 * component, and Runner's Update then drives the mod every frame.
 */
using MelonLoader;

namespace PinnedQuests.BepInExPlugin
{
    [BepInEx.BepInPlugin(Guid, "Pinned Quests", "1.0.0")]
    [BepInEx.BepInDependency(
        "BrigadeModMenu",
        BepInEx.BepInDependency.DependencyFlags.SoftDependency
    )]
    public class Plugin : BepInEx.Unity.IL2CPP.BasePlugin
    {
        public const string Guid = "SpellBrigade.PinnedQuests";

        public override void Load()
        {
            MelonCompat.Start<PinnedQuests.PinnedQuestsMod, Runner>(this, Guid);
        }
    }

    // forwards Unity's Update to the mod
    public class Runner : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// Constructor taking the native pointer, which MonoBehaviour types injected into IL2CPP
        /// need.
        /// </summary>
        public Runner(System.IntPtr ptr) : base(ptr) { }
        private void Update() { MelonCompat.Update(); }
    }
}
