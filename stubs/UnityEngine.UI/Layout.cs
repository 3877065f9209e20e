// Stand-in for Unity's uGUI layout (UnityEngine.UI), which no package registry serves.
// Written from this project's callers: the layout groups' settings, the layout pass and preferred sizes.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        float preferredWidth { get; }
        float preferredHeight { get; }
    }

    /// <summary>
    /// Unlike Unity's, it has no flexible sizes, ignoreLayout or layoutPriority, and its min sizes
    /// feed no layout.
    /// </summary>
    public class LayoutElement : MonoBehaviour, ILayoutElement
    {
        [SerializeField]
        float m_MinWidth = -1;
        [SerializeField]
        float m_MinHeight = -1;
        [SerializeField]
        float m_PreferredWidth = -1;
        [SerializeField]
        float m_PreferredHeight = -1;

        public float minWidth { get => m_MinWidth; set => m_MinWidth = value; }
        public float minHeight { get => m_MinHeight; set => m_MinHeight = value; }
        public float preferredWidth { get => m_PreferredWidth; set => m_PreferredWidth = value; }
        public float preferredHeight { get => m_PreferredHeight; set => m_PreferredHeight = value; }
    }

    /// <summary>
    /// GetPreferredSize here ignores min sizes and layout priority; Unity's takes the larger of the
    /// min and preferred sizes from the highest-priority elements.
    /// </summary>
    public static class LayoutUtility
    {
        /// <summary>The largest preferred size of the object's layout elements on the axis, 0 without one.</summary>
        public static float GetPreferredSize(RectTransform rect, int axis)
            => rect.GetComponents<ILayoutElement>()
                   .Select(x => axis == 0 ? x.preferredWidth : x.preferredHeight)
                   .DefaultIfEmpty(0)
                   .Max(x => System.Math.Max(0, x));
    }

    public abstract class LayoutGroup : MonoBehaviour
    {
        static readonly List<LayoutGroup> s_Dirty = new List<LayoutGroup>();

        [SerializeField]
        protected RectOffset m_Padding = new RectOffset();
        [SerializeField]
        protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;
        protected DrivenRectTransformTracker m_Tracker;

        public RectOffset padding { get => m_Padding; set => m_Padding = value; }
        public TextAnchor childAlignment { get => m_ChildAlignment; set => m_ChildAlignment = value; }
        protected RectTransform rectTransform => (RectTransform)transform;

        // The groups' own layout in the editor is not stood in: this project only calls it while editing.
        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public virtual void CalculateLayoutInputVertical()
        {
        }

        public virtual void SetLayoutHorizontal()
        {
        }

        public virtual void SetLayoutVertical()
        {
        }

        /// <summary>
        /// Unity's SetDirty returns at once for an inactive or disabled group and marks the rect
        /// for LayoutRebuilder; this one queues any group, and RunLayoutPass drops those not active
        /// in the hierarchy.
        /// </summary>
        protected void SetDirty()
        {
            if (!s_Dirty.Contains(this))
                s_Dirty.Add(this);
        }

        /// <summary>Run by EngineLoop.RunFrame after LateUpdate for the groups made dirty.</summary>
        internal static void RunLayoutPass()
        {
            var dirty = s_Dirty.ToArray();
            s_Dirty.Clear();
            foreach (var group in dirty.Where(x => x != null && x.gameObject.activeInHierarchy))
            {
                group.CalculateLayoutInputHorizontal();
                group.SetLayoutHorizontal();
                group.CalculateLayoutInputVertical();
                group.SetLayoutVertical();
            }
        }

        /// <summary>Anchors the child top-left and sets its size and its position from the left / top edge on the axis.</summary>
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            rect.anchorMin = Vector2.up;
            rect.anchorMax = Vector2.up;
            var sizeDelta = rect.sizeDelta;
            var position = rect.anchoredPosition;
            if (axis == 0)
            {
                rect.sizeDelta = new Vector2(size, sizeDelta.y);
                rect.anchoredPosition = new Vector2(pos + size * rect.pivot.x, position.y);
            }
            else
            {
                rect.sizeDelta = new Vector2(sizeDelta.x, size);
                rect.anchoredPosition = new Vector2(position.x, -(pos + size * (1f - rect.pivot.y)));
            }
        }

        /// <summary>The padding plus the childAlignment's share of the room left on the axis.</summary>
        protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
        {
            float required = requiredSpaceWithoutPadding + (axis == 0 ? padding.horizontal : padding.vertical);
            float surplus = rectTransform.rect.size[axis] - required;
            int alignment = (int)childAlignment;
            float share = axis == 0 ? alignment % 3 * 0.5f : alignment / 3 * 0.5f;
            return (axis == 0 ? padding.left : padding.top) + surplus * share;
        }
    }

    public class VerticalLayoutGroup : LayoutGroup
    {
        [SerializeField]
        float m_Spacing;

        public float spacing { get => m_Spacing; set => m_Spacing = value; }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Axis
        {
            Horizontal,
            Vertical,
        }

        public enum Constraint
        {
            Flexible,
            FixedColumnCount,
            FixedRowCount,
        }

        [SerializeField]
        protected Vector2 m_CellSize = new Vector2(100, 100);
        [SerializeField]
        protected Vector2 m_Spacing = Vector2.zero;
        [SerializeField]
        protected Axis m_StartAxis = Axis.Horizontal;
        [SerializeField]
        protected Constraint m_Constraint = Constraint.Flexible;
        [SerializeField]
        protected int m_ConstraintCount = 2;

        public Vector2 cellSize { get => m_CellSize; set => m_CellSize = value; }
        public Vector2 spacing { get => m_Spacing; set => m_Spacing = value; }
        public Axis startAxis { get => m_StartAxis; set => m_StartAxis = value; }
        public Constraint constraint { get => m_Constraint; set => m_Constraint = value; }
        public int constraintCount { get => m_ConstraintCount; set => m_ConstraintCount = value; }
    }
}
