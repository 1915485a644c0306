using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BrigadeModMenu;
using UnityEngine;

namespace PinnedQuests;

/// <summary>
/// The mod's page in Mod Menu, and its element in the HUD editor.
/// </summary>
internal static class MenuPage
{
	/// <summary>Called by PinnedQuestsMod.RegisterMenu only when the assembly resolved without throwing.</summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void Register()
	{
		_registered = true;

		// The HUD editor can move and resize the panels.
		HudEditor.Register(Element);

		Menu.AddPage("PinnedQuests", "Pinned Quests")
			.Note(() => "Pin quests with the pin on each quest in the Quests menu.")
			.Header(() => "Pinned")
			.List(PinnedEntries, () => "No quests pinned.")
			.Buttons(new MenuButton("Edit Position & Size", EditLayout, false), new MenuButton("Unpin All", PinnedQuestsMod.UnpinAll, true))
			.Note(() => "Edit Position & Size: drag and resize the quests over the game's HUD. During a mission you can also drag them, and use the mouse wheel over them to resize.")
			.Header(() => "During Missions")
			.Entry(PinnedQuestsMod.Show, () => "Show Pinned Quests")
			.Entry(PinnedQuestsMod.ShowCompleted, () => "Show Completed")
			.Entry(PinnedQuestsMod.Layout, () => "Layout")
			.Entry(PinnedQuestsMod.Columns, () => "Grid Columns")
			.Entry(PinnedQuestsMod.CardWidth, () => "Card Width")
			.Entry(PinnedQuestsMod.CardHeight, () => "Card Height")
			.Entry(PinnedQuestsMod.Size, () => "Size")
			.Entry(PinnedQuestsMod.OffsetX, () => "Position X")
			.Entry(PinnedQuestsMod.OffsetY, () => "Position Y");

		// Changes to the settings redraw the menu only after the page exists, which _registered
		// guards.
		PinnedQuestsMod.Changed += Refresh;
	}

	static void EditLayout() => HudEditor.Open(Element);

	/// <summary>
	/// Also not inlined, so the Menu reference stays inside this method.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	static void Refresh() { if (_registered) Menu.Refresh(); }
	static bool _registered;

	/// <summary>The pinned quests, each beside the button that removes it.</summary>
	static IList<ListEntry> PinnedEntries()
	{
		var entries = new List<ListEntry>();
		foreach (var id in PinnedQuestsMod.Pinned)
		{
			entries.Add(new ListEntry(Quests.Text(id), new MenuButton("Unpin", () => PinnedQuestsMod.Toggle(id), false)));
		}
		return entries;
	}

	static Cards _previewCards;
	static float _nextPreviewRefresh;

	static readonly HudElement Element = new()
	{
		Name = "Pinned Quests",
		Build = parent => { _previewCards = new Cards(parent, "PinnedQuestsPreview"); _previewCards.Refresh(samplesIfEmpty: true); return _previewCards.Root; },
		Place = _ =>
		{
			if (_previewCards == null) return;
			// The preview's contents refresh at most twice a second; its size and position apply
			// every frame.
			if (Time.unscaledTime >= _nextPreviewRefresh) { _nextPreviewRefresh = Time.unscaledTime + 0.5f; _previewCards.Refresh(samplesIfEmpty: true); }
			_previewCards.Place();
		},
		Live = Hud.LiveCards,

		// The panels are anchored on the right edge and their stored X offset counts leftward,
		// so it is negated here.
		GetOffset = () => new(-PinnedQuestsMod.OffsetX.Value, PinnedQuestsMod.OffsetY.Value),
		SetOffset = v => { PinnedQuestsMod.OffsetX.Value = -v.x; PinnedQuestsMod.OffsetY.Value = v.y; },
		GetSize = () => PinnedQuestsMod.Size.Value,
		SetSize = v => PinnedQuestsMod.Size.Value = v,

		// The editor resizes the cards through their dimensions here.
		GetDimensions = () => new(PinnedQuestsMod.CardWidth.Value, PinnedQuestsMod.CardHeight.Value),
		SetDimensions = d => { PinnedQuestsMod.CardWidth.Value = d.x; PinnedQuestsMod.CardHeight.Value = d.y; },
		MinDimensions = new(400f, 110f),
		MaxDimensions = new(1600f, 500f),

		Reset = () =>
		{
			// DefaultValue is an object, so it is cast back to float.
			PinnedQuestsMod.OffsetX.Value = (float)PinnedQuestsMod.OffsetX.DefaultValue;
			PinnedQuestsMod.OffsetY.Value = (float)PinnedQuestsMod.OffsetY.DefaultValue;
			PinnedQuestsMod.Size.Value = (float)PinnedQuestsMod.Size.DefaultValue;
			PinnedQuestsMod.CardWidth.Value = (float)PinnedQuestsMod.CardWidth.DefaultValue;
			PinnedQuestsMod.CardHeight.Value = (float)PinnedQuestsMod.CardHeight.DefaultValue;
		}
	};
}
