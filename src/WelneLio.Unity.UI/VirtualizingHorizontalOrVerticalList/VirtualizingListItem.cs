/*
 * Immutable record of a list item, its index and its view. Its helpers measure the view's
 * preferred height and its top and bottom edges in the parent's local y.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelneLio.UI.Controls {
    public readonly struct VirtualizingListItem {
        public readonly int Index;
        public readonly object Item;
        public readonly GameObject View;

        public RectTransform RectTransform => this.View.GetComponent<RectTransform>();
        public ILayoutElement LayoutElement => this.View.GetComponent<ILayoutElement>();
        /// <summary>
        /// Axis 1 is vertical, so this is the layout system's preferred height, not the current
        /// rect height.
        /// </summary>
        public float PreferredHeight => LayoutUtility.GetPreferredSize(this.RectTransform, 1);
        public bool IsNull => this.Item == null;

        /// <summary>
        /// With local y -150, preferred height 100 and pivot 0.5, the top is -100 and the bottom is
        /// -200.
        /// </summary>
        public float TopPosition {
            get {
                RectTransform rect = this.RectTransform;
                return rect.localPosition.y + this.PreferredHeight * (1f - rect.pivot.y);
            }
        }

        public float BottomPosition {
            get {
                RectTransform rect = this.RectTransform;
                return rect.localPosition.y - this.PreferredHeight * rect.pivot.y;
            }
        }

        public VirtualizingListItem(int index, object item, GameObject view) {
            this.Index = index;
            this.Item = item;
            this.View = view;
        }
    }
}
