using System;
using BrigadeModMenu;
using MelonLoader;
using Il2CppInterop.Runtime;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace PinnedQuests;

/// <summary>
/// The pinned-quest panels on the mission HUD. They are attached under the root canvas that holds the
/// spell slots, which is searched for again whenever the panels are gone.
/// </summary>
internal static class Hud
{
	static Cards _cards;
	static Canvas _canvas;
	static float _nextSearch, _nextUpdate;

	static bool _dragging;
	static Vector2 _dragStart, _offsetStart;

	static nint _run;
	static float _runStart;
	static bool _captured;
	static float _editingUntil;

	/// <summary>
	/// Every frame: the panels on the mission HUD, left to the HUD editor while it works on them, shown
	/// while there is a quest to show and the shop does not cover the field.
	/// </summary>
	internal static void Tick()
	{
		if (Time.unscaledTime < _editingUntil)
			return;
		if (!PinnedQuestsMod.Show.Value)
		{
			_dragging = false;
			SetVisible(false);
			return;
		}
		if (!EnsureRoot())
			return;

		// Contents refresh at most twice a second, while size and position apply every frame.
		if (Time.unscaledTime >= _nextUpdate)
		{
			_nextUpdate = Time.unscaledTime + 0.5f;
			_cards.Refresh(samplesIfEmpty: false);
		}
		_cards.Place();

		var visible = _cards.Count > 0 && !ShopOpen();
		SetVisible(visible);
		if (visible)
			Mouse();
		else
			_dragging = false;
	}

	/// <summary>
	/// The panels on the mission HUD, shown with examples when nothing is pinned, for the HUD editor to
	/// work on live. Returns null while no HUD canvas is found.
	/// </summary>
	internal static RectTransform LiveCards()
	{
		if (!EnsureRoot())
			return null;

		// The editor is working on the panels, so they are shown and no drag of our own continues.
		_editingUntil = Time.unscaledTime + 0.3f;
		_dragging = false;
		SetVisible(true);

		// Contents refresh at most twice a second, while size and position apply on every call.
		if (Time.unscaledTime >= _nextUpdate)
		{
			_nextUpdate = Time.unscaledTime + 0.5f;
			_cards.Refresh(samplesIfEmpty: true);
		}
		_cards.Place();
		return _cards.Root;
	}

	/// <summary>The shop is open, covering the playing field.</summary>
	static bool ShopOpen()
	{
		var manager = StoreManager.Instance;
		return manager != null && (manager.IsShopPanelActive || manager.IsExitingStore);
	}

	static void SetVisible(bool on)
	{
		if (_cards != null && _cards.Root != null && !_cards.Root.WasCollected && _cards.Root.gameObject.activeSelf != on)
			_cards.Root.gameObject.SetActive(on);
	}

	static bool EnsureRoot()
	{
		// The panels go when their canvas is destroyed, for example on leaving a mission. They are
		// then built again under a newly found canvas.
		if (_cards != null && _cards.Root != null && !_cards.Root.WasCollected)
			return true;
		_cards = null;

		// The costly scene search runs at most once a second while no canvas is found.
		if (Time.unscaledTime < _nextSearch)
			return false;
		_nextSearch = Time.unscaledTime + 1f;

		Canvas canvas = null;
		// The spell slots only exist in a mission, so their root canvas is the wanted one.
		foreach (var slots in UnityEngine.Object.FindObjectsOfType<SpellSlotsDisplay>())
		{
			canvas = slots.GetComponentInParent<Canvas>()?.rootCanvas;
			if (canvas != null) break;
		}
		if (canvas == null)
			return false;

		_canvas = canvas;
		_cards = new Cards(canvas.transform, "PinnedQuests");
		return true;
	}
	/// <summary>Mouse dragging and scroll-wheel resizing, while the cursor is over the panels.</summary>
	static void Mouse()
	{
		var mouse = UnityEngine.InputSystem.Mouse.current;
		// Without a visible cursor the panels cannot be dragged, so any drag ends.
		if (mouse == null || !Cursor.visible)
		{
			_dragging = false;
			return;
		}
		var pos = mouse.position.ReadValue();

		// Screen pixels become canvas units through the canvas's scale factor.
		Camera camera = _canvas != null && _canvas.renderMode != RenderMode.ScreenSpaceOverlay ? _canvas.worldCamera : null;
		var scaleFactor = _canvas != null ? _canvas.scaleFactor : 1f;

		var canvasRect = _canvas != null ? _canvas.GetComponent<RectTransform>() : null;

		if (_dragging)
		{
			// Pixels are divided by the scale factor. X is subtracted because it counts leftward:
			// at scale 2, moving 100 px right lowers X by 50.
			var delta = (pos - _dragStart) / scaleFactor;
			PinnedQuestsMod.OffsetX.Value = Mathf.Round(_offsetStart.x - delta.x);
			PinnedQuestsMod.OffsetY.Value = Mathf.Round(_offsetStart.y + delta.y);
			_cards.Clamp(canvasRect);
			// The position from this frame is kept even on the frame the button is released.
			if (!mouse.leftButton.isPressed) _dragging = false;
			return;
		}

		if (!RectTransformUtility.RectangleContainsScreenPoint(_cards.Root, pos, camera)) return;

		if (mouse.leftButton.wasPressedThisFrame)
		{
			_dragging = true;
			_dragStart = pos;
			_offsetStart = new Vector2(PinnedQuestsMod.OffsetX.Value, PinnedQuestsMod.OffsetY.Value);
		}

		var scroll = mouse.scroll.ReadValue().y;
		if (Mathf.Abs(scroll) > 0.01f)
		{
			// Each wheel notch changes Size by 0.05, rounded to hundredths and held within 0.5–2.
			// For example, 1.00 becomes 1.05.
			PinnedQuestsMod.Size.Value = Mathf.Clamp(Mathf.Round((PinnedQuestsMod.Size.Value + Mathf.Sign(scroll) * 0.05f) * 100f) / 100f, 0.5f, 2f);
			_cards.Clamp(canvasRect);
		}
	}
}
