// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.Events): graphics, buttons and layout components hold
// the values that they are given; LayoutRebuilder sizes a content-fitted grid, and no other layout.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        private readonly List<Action> _listeners = new List<Action>();

        public void AddListener(Action call)
        {
            _listeners.Add(call);
        }

        public void Invoke()
        {
            foreach (Action listener in _listeners.ToArray())
            {
                listener();
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;

        public bool raycastTarget { get; set; } = true;

        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic
    {
        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled
        }

        public Sprite sprite { get; set; }

        public Type type { get; set; }

        public bool preserveAspect { get; set; }

        public float pixelsPerUnitMultiplier { get; set; } = 1f;
    }

    public struct Navigation
    {
        public enum Mode
        {
            None,
            Horizontal,
            Vertical,
            Automatic,
            Explicit
        }

        public Mode mode;
    }

    public class Selectable : Behaviour
    {
        public enum Transition
        {
            None,
            ColorTint,
            SpriteSwap,
            Animation
        }

        public Transition transition { get; set; } = Transition.ColorTint;

        public Navigation navigation { get; set; } = new Navigation { mode = Navigation.Mode.Automatic };
    }

    public class Button : Selectable
    {
        public UnityEvent onClick { get; } = new UnityEvent();
    }

    public class LayoutGroup : Behaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();

        public TextAnchor childAlignment { get; set; }
    }

    public class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }

        public bool childControlWidth { get; set; }

        public bool childControlHeight { get; set; }

        public bool childForceExpandWidth { get; set; } = true;

        public bool childForceExpandHeight { get; set; } = true;
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner
        {
            UpperLeft,
            UpperRight,
            LowerLeft,
            LowerRight
        }

        public enum Axis
        {
            Horizontal,
            Vertical
        }

        public enum Constraint
        {
            Flexible,
            FixedColumnCount,
            FixedRowCount
        }

        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);

        public Vector2 spacing { get; set; }

        public Corner startCorner { get; set; }

        public Axis startAxis { get; set; }

        public Constraint constraint { get; set; }

        public int constraintCount { get; set; } = 2;
    }

    public class LayoutElement : Behaviour
    {
        public bool ignoreLayout { get; set; }

        public float minHeight { get; set; } = -1f;

        public float preferredWidth { get; set; } = -1f;

        public float preferredHeight { get; set; } = -1f;

        public float flexibleHeight { get; set; } = -1f;
    }

    public class ContentSizeFitter : Behaviour
    {
        public enum FitMode
        {
            Unconstrained,
            MinSize,
            PreferredSize
        }

        public FitMode horizontalFit { get; set; }

        public FitMode verticalFit { get; set; }
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Sizes a rect holding a GridLayoutGroup and a ContentSizeFitter to its grid: cells and spacing
        /// times the columns and rows that the constraint gives for its active, laid-out children (a
        /// flexible grid is taken as one row). Other layouts are left as they are.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            GridLayoutGroup grid = layoutRoot.GetComponent<GridLayoutGroup>();
            ContentSizeFitter fitter = layoutRoot.GetComponent<ContentSizeFitter>();
            if (grid == null || fitter == null)
            {
                return;
            }

            int count = 0;
            foreach (Transform child in layoutRoot.Children)
            {
                LayoutElement element = child.GetComponent<LayoutElement>();
                if (child.gameObject.activeSelf && !(element != null && element.ignoreLayout))
                {
                    count++;
                }
            }

            // A flexible grid is sized here as one row holding every child; for a flexible grid,
            // Unity's preferred width uses the square root of the child count, rounded up, as the
            // column count.
            int columns = count;
            int rows = count > 0 ? 1 : 0;
            if (grid.constraint == GridLayoutGroup.Constraint.FixedColumnCount)
            {
                columns = grid.constraintCount;
                rows = (count + columns - 1) / columns;
            }
            else if (grid.constraint == GridLayoutGroup.Constraint.FixedRowCount)
            {
                rows = grid.constraintCount;
                columns = (count + rows - 1) / rows;
            }

            // Only the root's size changes; unlike Unity's grid, the children are not placed into
            // cells.
            Vector2 size = layoutRoot.sizeDelta;
            if (fitter.horizontalFit == ContentSizeFitter.FitMode.PreferredSize)
            {
                size.x = grid.padding.left + grid.padding.right + Span(columns, grid.cellSize.x, grid.spacing.x);
            }
            if (fitter.verticalFit == ContentSizeFitter.FitMode.PreferredSize)
            {
                size.y = grid.padding.top + grid.padding.bottom + Span(rows, grid.cellSize.y, grid.spacing.y);
            }
            layoutRoot.sizeDelta = size;
        }

        private static float Span(int cells, float cell, float spacing) => cells > 0 ? cells * cell + (cells - 1) * spacing : 0f;
    }
}
