using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Il2CppInterop.Runtime;

namespace PinnedQuests;

/// <summary>
/// The pinned-quest panels - a rectangle with the quest's icon beside its text. Shared by the real
/// screen overlay and by the menu's preview card.
/// </summary>
internal sealed class Cards
{
	const float IconSize = 112f;

	static readonly Color Green = new(0.45f, 0.85f, 0.4f, 1f);

	public readonly RectTransform Root;
	string _built;

	readonly List<Card> _cards = new();
	readonly GridLayoutGroup _grid;

	static Sprite _style;
	static string _styleKey;

	public Cards(Transform parent, string name)
	{
		Root = new GameObject(name).AddComponent<RectTransform>();
		Root.SetParent(parent, false);
		// The anchor is the middle of the parent's right edge and the pivot is the top-right
		// corner. OffsetX moves that corner leftward from the edge, and OffsetY moves it up from
		// the vertical middle.
		Root.anchorMin = Root.anchorMax = new Vector2(1f, 0.5f);
		Root.pivot = new Vector2(1f, 1f);

		_grid = Root.gameObject.AddComponent<GridLayoutGroup>();
		_grid.spacing = new Vector2(12f, 12f);
		_grid.startCorner = GridLayoutGroup.Corner.UpperRight;
		_grid.startAxis = GridLayoutGroup.Axis.Horizontal;
		_grid.childAlignment = TextAnchor.UpperRight;

		var sizing = Root.gameObject.AddComponent<ContentSizeFitter>();
		sizing.horizontalFit = sizing.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
	}

	// --- Contents ---

	/// <summary>Builds one panel per pinned quest, or some examples when nothing is pinned.</summary>
	public void Refresh(bool samplesIfEmpty)
	{
		var ids = new List<ChallengeId>();
		foreach (var id in PinnedQuestsMod.Pinned)
		{
			// Completed quests drop out of the list unless ShowCompleted is on. If all are done
			// and samples are allowed, the examples appear instead.
			if (PinnedQuestsMod.ShowCompleted.Value || !Quests.Progress(id).done)
				ids.Add(id);
		}

		var samples = ids.Count == 0 && samplesIfEmpty;
		// The key is the ordered list of shown ids. Panels are destroyed and rebuilt only when
		// that list or its order changes; otherwise the existing panels only get new text and
		// bars.
		var key = samples ? "samples" : string.Join(",", ids);
		if (key != _built)
		{
			_built = key;
			foreach (var card in _cards)
			{
				if (card.Go != null)
					UnityEngine.Object.Destroy(card.Go);
			}
			_cards.Clear();

			if (samples)
			{
				_cards.Add(Make(new Card { SampleText = "Pin quests in the Quests menu to see them here.", SampleValue = 120, SampleTarget = 500 }));
				_cards.Add(Make(new Card { SampleText = "Sample quest: defeat 1,000 enemies.", SampleValue = 1000, SampleTarget = 1000 }));
			}
			else
			{
				foreach (var id in ids) _cards.Add(Make(new Card { Id = id }));
			}
		}

		foreach (var card in _cards) Update(card);
	}

	public int Count => _cards.Count;

	// --- Layout ---

	/// <summary>Applies the card size, layout and position settings to the panels.</summary>
	public void Place()
	{
		var dims = new Vector2(PinnedQuestsMod.CardWidth.Value, PinnedQuestsMod.CardHeight.Value);
		// Sizes are written only on a change, so calling this every frame does not mark the layout
		// dirty again.
		if (_grid.cellSize != dims)
		{
			_grid.cellSize = dims;

			// The text column is the room left after the icon and the padding.
			foreach (var card in _cards)
			{
				if (card.Info != null)
					card.Info.preferredWidth = dims.x - IconSize - 88f;
			}
		}

		var layout = PinnedQuestsMod.Layout.Value;
		// Horizontal gives one row, Vertical one column, and Grid gives Columns columns, never
		// fewer than 1.
		var constraint = layout == QuestLayout.Horizontal ? GridLayoutGroup.Constraint.FixedRowCount : GridLayoutGroup.Constraint.FixedColumnCount;
		var count = layout == QuestLayout.Grid ? Mathf.Max(1, PinnedQuestsMod.Columns.Value) : 1;
		if (_grid.constraint != constraint) _grid.constraint = constraint;
		if (_grid.constraintCount != count) _grid.constraintCount = count;

		var scale = PinnedQuestsMod.Size.Value;
		Root.localScale = new Vector3(scale, scale, 1f);
		// X is negated because the stored offset counts leftward from the right-edge anchor.
		Root.anchoredPosition = new Vector2(-PinnedQuestsMod.OffsetX.Value, PinnedQuestsMod.OffsetY.Value);
	}

	static void Update(Card card)
	{
		int value, target;
		bool done;
		// The icon is looked up only while no sprite is set. It is shown only if a sprite was
		// found, so an empty Image is not drawn as a plain rectangle.
		if (card.Id is { } id) { (value, target, done) = Quests.Progress(id); card.Text.text = Quests.Text(id); if (card.Icon.sprite == null) { card.Icon.sprite = Quests.Config(id)?.Icon; card.Icon.enabled = card.Icon.sprite != null; } }
		else { value = card.SampleValue; target = card.SampleTarget; done = value >= target; card.Text.text = card.SampleText; card.Icon.enabled = false; }
		// A done quest always shows a full bar, and a target of 0 or less shows an empty one. For
		// example, 120 / 500 fills 0.24 of the bar.
		var fraction = done ? 1f : target > 0 ? Mathf.Clamp01(value / (float)target) : 0f;
		card.Fill.anchorMax = new Vector2(fraction, 1f);
		card.FillImage.color = done ? Green : QuestCards.Gold;
		// A target of 1 or less has no useful count, so it reads "Not yet" until done.
		card.Count.text = done ? "Done" : target > 1 ? $"{value:N0} / {target:N0}" : "Not yet";
		card.Count.color = done ? Green : QuestCards.Gold;
	}

	// --- Construction ---

	Card Make(Card card)
	{
		var panel = new GameObject("Quest").AddComponent<RectTransform>();
		panel.SetParent(Root, false);
		card.Go = panel.gameObject;

		// The background fills the panel and takes no part in its layout.
		var backdrop = new GameObject("Background").AddComponent<RectTransform>();
		backdrop.SetParent(panel, false);
		backdrop.anchorMin = Vector2.zero;
		backdrop.anchorMax = Vector2.one;
		backdrop.offsetMin = backdrop.offsetMax = Vector2.zero;
		backdrop.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
		var image = backdrop.gameObject.AddComponent<Image>();
		image.raycastTarget = true;
		if (!ApplyStyle(image)) image.color = new Color(0f, 0f, 0f, 0.6f);

		var row = card.Go.AddComponent<HorizontalLayoutGroup>();
		row.padding = Pad(30, 36, 22, 22);
		row.spacing = 22f;
		row.childAlignment = TextAnchor.MiddleLeft;
		row.childControlWidth = row.childControlHeight = true;
		row.childForceExpandHeight = true;
		row.childForceExpandWidth = false;

		var icon = new GameObject("Icon").AddComponent<Image>();
		icon.rectTransform.SetParent(panel, false);
		icon.preserveAspect = true;
		icon.raycastTarget = false;
		var iconSize = icon.gameObject.AddComponent<LayoutElement>();
		iconSize.preferredWidth = iconSize.preferredHeight = IconSize;
		card.Icon = icon;

		var info = new GameObject("Info").AddComponent<RectTransform>();
		info.SetParent(panel, false);
		var column = info.gameObject.AddComponent<VerticalLayoutGroup>();
		column.spacing = 6f;
		column.childControlWidth = column.childControlHeight = true;
		column.childForceExpandWidth = true;
		column.childForceExpandHeight = false;
		column.childAlignment = TextAnchor.MiddleLeft;
		card.Info = info.gameObject.AddComponent<LayoutElement>();
		card.Info.preferredWidth = PinnedQuestsMod.CardWidth.Value - IconSize - 88f;

		// A short quest name takes its own line; a long one shrinks to fit that line instead,
		// and an extremely long one is cut off rather than pushing the bar out of sight.
		card.Text = Label(info, 38f, Color.white, TextAlignmentOptions.MidlineLeft, true);
		card.Text.enableAutoSizing = true;
		card.Text.fontSizeMin = 20f;
		card.Text.fontSizeMax = 38f;
		card.Text.overflowMode = TextOverflowModes.Ellipsis;
		var textSize = card.Text.gameObject.AddComponent<LayoutElement>();
		// The quest name takes whatever height the bar and count leave, since its preferred height
		// is 0. Auto-sizing then shrinks the name into that space, so a long name never makes the
		// card taller.
		textSize.flexibleHeight = 1f;
		textSize.minHeight = 0f;
		textSize.preferredHeight = 0f;

		var barTrack = new GameObject("Bar").AddComponent<Image>();
		barTrack.rectTransform.SetParent(info, false);
		barTrack.color = new Color(1f, 1f, 1f, 0.15f);
		barTrack.raycastTarget = false;
		barTrack.gameObject.AddComponent<LayoutElement>().preferredHeight = 12f;

		var fill = new GameObject("Fill").AddComponent<Image>();
		fill.rectTransform.SetParent(barTrack.rectTransform, false);
		fill.rectTransform.anchorMin = Vector2.zero;
		// The fill starts empty; Update sets its right anchor to the progress fraction.
		fill.rectTransform.anchorMax = new Vector2(0f, 1f);
		fill.rectTransform.offsetMin = fill.rectTransform.offsetMax = Vector2.zero;
		fill.raycastTarget = false;
		card.Fill = fill.rectTransform;
		card.FillImage = fill;

		card.Count = Label(info, 34f, QuestCards.Gold, TextAlignmentOptions.Right, false);

		return card;
	}

	/// <summary>
	/// Gives the card's background art and tint. Reports success so the caller knows whether to fall back
	/// to a plain colour.
	/// </summary>
	private static bool ApplyStyle(Image bg)
	{
		var style = PinnedQuestsMod.CardStyle.Value;
		if (string.IsNullOrEmpty(style))
			return false;

		// Style format: sprite name | r,g,b,a | pixels-per-unit multiplier | optional Image.Type
		// number. With fewer than three parts, the panel falls back to a plain colour.
		var parts = style.Split('|');
		if (parts.Length < 3)
			return false;

		// The sprite can be collected between calls; find it again when so.
		if (_styleKey != style || _style == null || _style.WasCollected)
		{
			_style = null;
			_styleKey = style;
			foreach (var s in Resources.FindObjectsOfTypeAll<Sprite>())
			{
				if (s != null && s.name == parts[0])
				{
					_style = s;
					break;
				}
			}
		}
		if (_style == null)
			return false;

		var colors = parts[1].Split(',');
		// A missing or unreadable colour component counts as 1. For example, "0.5,0.5" gives (0.5,
		// 0.5, 1, 1).
		float Channel(int i) => colors.Length > i && float.TryParse(colors[i], NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : 1f;

		bg.sprite = _style;
		// Without a readable fourth part, the background is Sliced.
		bg.type = parts.Length > 3 && int.TryParse(parts[3], out var type) ? (Image.Type)type : Image.Type.Sliced;
		bg.color = new Color(Channel(0), Channel(1), Channel(2), Channel(3));
		// A zero, negative or unreadable scale leaves the Image's multiplier as it is.
		if (float.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var scale) && scale > 0f)
			bg.pixelsPerUnitMultiplier = scale;
		return true;
	}

	internal static TMP_Text Label(Transform parent, float size, Color color, TextAlignmentOptions align, bool wrap)
	{
		var text = new GameObject("Text").AddComponent<TextMeshProUGUI>();
		text.rectTransform.SetParent(parent, false);
		var font = Font();
		if (font != null)
		{
			text.font = font;
			text.fontSharedMaterial = font.material;
		}
		text.fontSize = size;
		text.color = color;
		text.alignment = align;
		text.textWrappingMode = wrap ? TextWrappingModes.Normal : TextWrappingModes.NoWrap;
		text.raycastTarget = false;

		// A gentle outline keeps text legible where it crosses the bright world.
		text.outlineWidth = 0.15f;
		text.outlineColor = new Color32(0, 0, 0, 180);

		return text;
	}

	static TMP_FontAsset _font;
	static TMP_FontAsset Font()
	{
		// The font is cached once found. Until it is loaded this returns null, and the label keeps
		// TextMeshPro's default font.
		if (_font != null && !_font.WasCollected)
			return _font;

		foreach (var asset in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
		{
			if (asset != null && asset.name == "TitilliumWeb-SemiBold SDF")
				return _font = asset;
		}
		return null;
	}

	internal static RectOffset Pad(int left, int right, int top, int bottom) => new() { left = left, right = right, top = top, bottom = bottom };

	// --- Slot ---

	/// <summary>
	/// Keeps the panels inside their parent canvas, so a large quest panel at the right edge is not left
	/// cut off, and stores the corrected offsets. Re-applying them afterwards leaves them unchanged.
	/// </summary>
	public void Clamp(RectTransform canvas)
	{
		if (canvas == null) return;

		// The layout is rebuilt first so the size measured below matches the current panels. The
		// rect is unscaled, so it is multiplied by Size.
		LayoutRebuilder.ForceRebuildLayoutImmediate(Root);
		var scale = PinnedQuestsMod.Size.Value;
		var width = Root.rect.width * scale;
		var height = Root.rect.height * scale;
		var cw = canvas.rect.width;
		var ch = canvas.rect.height;

		// X runs from 0 at the right edge to the canvas width minus the panels' width. If the
		// panels are wider than the canvas, X is 0.
		var maxX = Mathf.Max(0f, cw - width);
		var offsetX = Mathf.Clamp(PinnedQuestsMod.OffsetX.Value, 0f, maxX);
		// The top corner may go from the top edge (ch/2) down until the bottom touches the bottom
		// edge. For example, canvas 1080 and panels 300 give Y in [-240, 540].
		var offsetY = Mathf.Clamp(PinnedQuestsMod.OffsetY.Value, -ch / 2f + height, ch / 2f);

		// Only write the settings (which re-applies and saves) when the position actually changed.
		if (Mathf.Abs(offsetX - PinnedQuestsMod.OffsetX.Value) > 0.5f) PinnedQuestsMod.OffsetX.Value = Mathf.Round(offsetX);
		if (Mathf.Abs(offsetY - PinnedQuestsMod.OffsetY.Value) > 0.5f) PinnedQuestsMod.OffsetY.Value = Mathf.Round(offsetY);
	}

	sealed class Card
	{
		public ChallengeId? Id;
		public string SampleText;
		public int SampleValue;
		public int SampleTarget;
		public GameObject Go;
		public TMP_Text Text, Count;
		public RectTransform Fill;
		public Image Icon, FillImage;
		public LayoutElement Info;
	}
}
