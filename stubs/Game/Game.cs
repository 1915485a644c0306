// Stand-in for the game's interop types (global namespace, as the game's interop assembly has them): only
// the members that the plugin reads, which a host fills in as the game would.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization.Components;

public enum ChallengeId
{
    KillEnemies,
    KillGuardiansWithValarian,
    WinWithoutTakingDamage,
    ReachLevel20
}

public class ChallengeConfiguration : Object
{
    public ChallengeId Id { get; set; }

    public Sprite Icon { get; set; }

    public float TargetValue { get; set; }

    public float GetTargetValue() => TargetValue;
}

public static class ChallengeConfigurationRepository
{
    private static readonly List<ChallengeConfiguration> Configurations = new List<ChallengeConfiguration>();

    /// <summary>Every quest configuration; a host adds them.</summary>
    public static List<ChallengeConfiguration> Get() => Configurations;
}

public class ChallengeProgress
{
    public int Value { get; set; }

    public bool IsCompleted { get; set; }
}

public class ChallengeManager
{
    public Dictionary<ChallengeId, ChallengeProgress> ProgressForChallenges { get; } = new Dictionary<ChallengeId, ChallengeProgress>();

    /// <summary>The quests that the player has completed.</summary>
    public HashSet<ChallengeId> Completed { get; } = new HashSet<ChallengeId>();

    public bool IsCompleted(ChallengeId id) => Completed.Contains(id);
}

public abstract class SingletonPersistent<T> : MonoBehaviour where T : MonoBehaviour
{
    public static T Instance { get; set; }
}

public class LocalPlayer : SingletonPersistent<LocalPlayer>
{
    public ChallengeManager ChallengeManager { get; } = new ChallengeManager();

    public ChallengeManager GetChallengeManager() => ChallengeManager;
}

/// <summary>One category of the Quests menu, with a card per quest.</summary>
public class ChallengeCategoryPanel : MonoBehaviour
{
    public Dictionary<ChallengeConfiguration, ChallengeProgressPanel> challengeProgressPanelsForConfigurations { get; } =
        new Dictionary<ChallengeConfiguration, ChallengeProgressPanel>();
}

public class ChallengeProgressPanel : MonoBehaviour
{
    public LocalizeStringEvent descriptionLocalizer { get; set; }
}

/// <summary>The upgrade screen's pin.</summary>
public class PinView : MonoBehaviour
{
    public ClickableButton pinButton { get; set; }
}

public class ClickableButton : MonoBehaviour { }

public class StoreManager : MonoBehaviour
{
    public static StoreManager Instance { get; set; }

    public bool IsShopPanelActive { get; set; }

    public bool IsExitingStore { get; set; }
}

/// <summary>The spell slots on the mission HUD.</summary>
public class SpellSlotsDisplay : MonoBehaviour { }
