namespace PinnedQuests
{
    /// <summary>How the quest cards line up on the HUD.</summary>
    public enum QuestLayout
    {
        Vertical,
        Horizontal,
        Grid
    }
}
