using System;
using MelonLoader;

namespace BrigadeModMenu;

/// <summary>
/// Lets other Brigade mods drive the Mod Menu by passing what they already have:
/// <code>
/// Menu.AddPage(...)
///     .Entry(PinnedQuestsMod.Show)
///     .Header("Layout");
/// </code>
/// A preference's category, order, name and description are read live, so there is
/// no second list of the mod's settings to drift out of date.
/// </summary>
public static class ModMenuCompat
{
    /// <summary>One preference on this page, labelled from the preference itself.</summary>
    public static Page Entry(this Page page, MelonPreferences_Entry? entry, Func<string>? label = null)
    {
        // A missing preference leaves the page unchanged, so a chain of calls can go on. Without a
        // label, the preference's display name is read each time the label is asked for.
        return entry == null ? page : page.Entry(entry.Raw, label ?? (() => entry.DisplayName));
    }

    /// <summary>
    /// Hides a preference category's own page in the mod menu, then adds all of its visible
    /// settings to this page, in order.
    /// </summary>
    public static Page Category(this Page page, MelonPreferences_Category? category)
    {
        if (category == null) return page;

        // The category's own page is hidden first, so its settings show only here and not twice.
        Menu.HideCategory(category.Identifier);
        foreach (var entry in category.Entries)
        {
            // Hidden and null entries are skipped, and the rest keep the category's order.
            if (entry != null && !entry.IsHidden)
                page.Entry(entry.Raw, () => entry.DisplayName);
        }

        return page;
    }
}
