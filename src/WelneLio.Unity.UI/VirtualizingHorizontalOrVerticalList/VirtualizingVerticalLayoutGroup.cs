/*
 * Vertical layout group that, once given items through UpdateItems, positions only those visible
 * list items and publishes each height it used through LayoutUpdated. The first pass after
 * construction or Clear stacks every active item down from the top padding. Later passes keep the
 * first remaining item where it already is, stack the others after it, and then place each newly
 * added item next to an existing neighbour above or below. UpdateItems marks the layout dirty so
 * that Unity runs SetLayoutVertical, which consumes the pending new items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GeneratedCommon.Common;
using UnityEngine;
using UnityEngine.UI;

namespace WelneLio.UI.Controls {
    public class VirtualizingVerticalLayoutGroup : VerticalLayoutGroup {
        private static bool IsEditing => (Application.platform == RuntimePlatform.WindowsEditor ||
                                          Application.platform == RuntimePlatform.OSXEditor) &&
                                         !Application.isPlaying;

        public bool AlignmentIsUpper =>
            this.childAlignment is TextAnchor.UpperLeft or TextAnchor.UpperCenter or TextAnchor.UpperRight;

        public bool AlignmentIsLower =>
            this.childAlignment is TextAnchor.LowerLeft or TextAnchor.LowerCenter or TextAnchor.LowerRight;

        /// <summary>
        /// Created lazily by LayoutUpdated, so if nobody has read that property, no notifications
        /// are sent.
        /// </summary>
        private System.Reactive.Subjects.Subject<IndexedItem<float>[]> _layoutUpdated;

        public IObservable<IndexedItem<float>[]> LayoutUpdated => this._layoutUpdated ??=
                                                                      new System.Reactive.Subjects.Subject
                                                                          <IndexedItem<float>[]>();

        private bool _initialized;
        private VirtualizingItemInfo[] _updateItems;
        private VirtualizingListItem[] _visibleItems;

        /// <summary>
        /// Makes the next layout pass a full restack from the top padding.
        /// </summary>
        internal void Clear() {
            this._initialized = false;
            this._updateItems = null;
            this._visibleItems = null;
        }

        internal void UpdateItems(VirtualizingItemInfo[] updateItems,
                                  IEnumerable<VirtualizingListItem> visibleItems) {
            this._updateItems = updateItems;
            // Sorted by index; the First and Last neighbour searches depend on this order.
            this._visibleItems = visibleItems.OrderBy(x => x.Index)
                                             .ToArray();
            this.SetDirty();
        }

        public override void SetLayoutVertical() {
            // In the editor outside play mode the base layout runs first, and the custom
            // positioning below still follows.
            if (IsEditing)
                base.SetLayoutVertical();

            // With no visible items nothing is laid out, and any pending update items stay for a
            // later pass.
            if (this._visibleItems?.Any() == true) {
                IndexedItem<float>[] updateItems;
                if (!this._initialized) {
                    updateItems = this.UpdateListItemsVerticalForInitialize()
                                      .ToArray();
                    this._initialized = true;
                } else {
                    updateItems = this.UpdateListItemsVertical(this._updateItems)
                                      .ToArray();
                }

                // Pending new items are used by one pass only.
                this._updateItems = null;
                this._layoutUpdated?.OnNext(updateItems);
            }
        }

        /// <summary>
        /// Example: top padding 10, spacing 5 and heights 100 and 80 put the items at 10 and 115
        /// from the top, and the next would go at 200.
        /// </summary>
        protected IEnumerable<IndexedItem<float>> UpdateListItemsVerticalForInitialize() {
            const int axis = 1;
            float pos = this.padding.top;
            // Inactive views are neither positioned nor reported.
            foreach (VirtualizingListItem item in this._visibleItems.Where(x => x.View.activeInHierarchy)
                                                      .OrderBy(x => x.Index)) {
                RectTransform rect = item.RectTransform;
                float size = item.PreferredHeight;

                this.SetChildAlongAxis(rect, axis, pos, size);
                yield return new IndexedItem<float>(size, item.Index);
                pos += size + this.spacing;
            }
        }

        /// <summary>
        /// Items that are being inserted are skipped in the first loop and placed afterwards,
        /// relative to their neighbours.
        /// </summary>
        private IEnumerable<IndexedItem<float>> UpdateListItemsVertical(IEnumerable<VirtualizingItemInfo> updateItems) {
            float pos = 0;
            var isFirst = true;
            foreach (VirtualizingListItem item in this._visibleItems.Where(x => x.View.activeInHierarchy)
                                                      .OrderBy(x => x.Index)) {
                if (updateItems?.Any(x => x.Item.Index == item.Index) == true)
                    continue;

                RectTransform rect = item.RectTransform;
                float size = item.PreferredHeight;
                // The first item keeps its current top, recovered from its local position: local y
                // -150, height 100 and pivot 0.5 give -(-150 + 50) = 100 from the top. Item 0
                // instead starts at the top padding.
                if (isFirst) {
                    if (item.Index == 0)
                        pos = this.padding.top;
                    else
                        pos = -(rect.localPosition.y + rect.sizeDelta.y * (1f - rect.pivot.y));

                    isFirst = false;
                }

                this.SetChildAlongAxis(rect, 1, pos, size);
                yield return new IndexedItem<float>(size, item.Index);
                pos += size + this.spacing;
            }

            if (updateItems is not null) {
                foreach (VirtualizingItemInfo item in updateItems) {
                    var size = item.Item.PreferredHeight;
                    var front = item.IsFrontIndex ?? false;
                    // First and Last throw when no active visible item lies on that side, so each
                    // new item needs such a neighbour. Front items go above the next item, others
                    // below the previous one.
                    VirtualizingListItem view = front
                                                    ? this._visibleItems.First(x => x.View.activeInHierarchy &&
                                                                                    x.Index > item.Item.Index)
                                                    : this._visibleItems.Last(x => x.View.activeInHierarchy &&
                                                                                   x.Index < item.Item.Index);
                    var viewSize = view.PreferredHeight;
                    RectTransform rect = view.RectTransform;
                    // A neighbour whose rect height differs from its preferred height is resized
                    // in place, keeping its top edge, before the new item is placed against it.
                    if (rect.sizeDelta.y != viewSize) {
                        var topPos = -(rect.localPosition.y + rect.sizeDelta.y * (1f - rect.pivot.y));
                        this.SetChildAlongAxis(rect, 1, topPos, viewSize);
                        yield return new IndexedItem<float>(viewSize, view.Index);
                    }

                    float posY;
                    // Local y grows upward, so its negation is the offset from the top. A front
                    // neighbour with top -300, a new item of 80 and spacing 5 give posY -215, so
                    // the item fills 215 to 295 and leaves 5 before the neighbour at 300. A back
                    // neighbour with bottom -200 gives offset 205.
                    if (front) {
                        posY = view.TopPosition + size + this.spacing;
                    } else {
                        posY = view.BottomPosition - this.spacing;
                    }

                    this.SetChildAlongAxis(item.Item.RectTransform, 1, -posY, size);
                    yield return new IndexedItem<float>(size, item.Item.Index);
                }
            }
        }
    }
}
