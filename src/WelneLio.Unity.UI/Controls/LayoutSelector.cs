/*
 * Base class for an item list inside a ScrollRect. It gives the scroll orientation, the visible
 * area and that area's size. The visible area is the ScrollRect's viewport, or the ScrollRect's
 * own transform when no viewport is set.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelneLio.UI.Controls {
    /// <summary>
    /// ScrollRect の中に置くリストの基底。スクロール方向と表示範囲を与える
    /// </summary>
    public abstract class LayoutSelector : ItemsControl {
        [SerializeField]
        private Orientation _orientation = Orientation.Vertical;

        public Orientation Orientation => this._orientation;

        /// <summary>
        /// This is looked up on every access, and the members using it need a ScrollRect on this
        /// object or an ancestor.
        /// </summary>
        public ScrollRect ScrollRect => this.GetComponentInParent<ScrollRect>();

        public RectTransform ItemsContainerTransform => (RectTransform) this.ItemsContainer.transform;

        /// <summary>
        /// 表示範囲: ScrollRect の viewport、無ければ ScrollRect 自身
        /// </summary>
        public RectTransform RectTransform {
            get {
                ScrollRect scrollRect = this.ScrollRect;
                return scrollRect.viewport != null ? scrollRect.viewport : (RectTransform) scrollRect.transform;
            }
        }

        public Vector2 ViewportSize => this.RectTransform.rect.size;
    }
}
