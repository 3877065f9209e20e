/*
 * Virtualizes a vertical list so that only items near the viewport get views, taken from the base
 * class's ViewHolder and placed by a VirtualizingVerticalLayoutGroup. Each scroll change turns the
 * viewport into a window in the container's local y. ListItemManager converts that window into an
 * index range by walking from the last range's ends: it compares against laid-out item rectangles
 * and, past them, estimates positions from the average measured height. When the layout reports
 * measured heights, the view corrects its estimated content height, resizes itself and its
 * LayoutElement, and restores the scroll position. ListItemManager receives its owner in
 * RefreshItems, and creating views depends on it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using GeneratedCommon.Common;
using UnityEngine;
using UnityEngine.UI;

namespace WelneLio.UI.Controls
{
    public class VirtualizingVerticalListView : VirtualizingHorizontalOrVerticalListView
    {
        private ListItemManager _listItems = new ListItemManager();
        /// <summary>
        /// Estimated total height of all items and the spacing between them, excluding padding; it
        /// starts at DefaultContentSize per item and is corrected by each measured height.
        /// </summary>
        private float _scrollRectContentSize;
        /// <summary>
        /// Set when the first measured content fits in the viewport; LateUpdate consumes it to run
        /// UpdateItems once more.
        /// </summary>
        private bool _forceUpdateItems;

        /// <summary>
        /// Measured height per item index; null means not measured yet, which counts as
        /// DefaultContentSize.
        /// </summary>
        internal Dictionary<int, float?> HeightCache = new Dictionary<int, float?>();
        private Subject<Null> _scrollRectContentSizeChanged = new Subject<Null>();
        /// <summary>
        /// False until the first content-size update after a clear; it selects between the
        /// first-layout branch and the position-restoring branch.
        /// </summary>
        private bool _isScrollRectContentSizeInitialized = false;


        public VirtualizingVerticalLayoutGroup Layout => GetComponent<VirtualizingVerticalLayoutGroup>();

        protected override void StartInternal()
        {
            // Every scroll movement recomputes the visible range, and every layout pass feeds
            // measured heights back into the content size.
            this.ScrollRect.onValueChanged.AddListener(v => this.UpdateItems());
            this.Layout.LayoutUpdated.Subscribe(this.UpdateScrollView);
        }

        protected override bool CanUpdate
        {
            get
            {
                if (!base.CanUpdate) return false;
                // Updates are skipped while the normalized vertical position lies outside 0..1, as
                // when an elastic ScrollRect is pulled past an end.
                if (ScrollRectNormalized.y < 0f || ScrollRectNormalized.y > 1f) return false;

                return true;
            }
        }

        protected override void OnItemAdded(object item)
        {
            // The key is the current entry count, so with entries 0..n-1 present this adds index n
            // as unmeasured.
            this.HeightCache[this.HeightCache.Count] = null;
        }

        protected override void ClearItemViews()
        {
            this._listItems.Clear();
            this.HeightCache.Clear();
            this.Layout.Clear();
            this._isScrollRectContentSizeInitialized = false;
            this._forceUpdateItems = false;
            // Stops any fling so leftover velocity does not scroll the rebuilt list.
            this.ScrollRect.StopMovement();
        }

        protected override void OnItemsUpdated()
        {
            base.OnItemsUpdated();
            RefreshItems();
        }


        private void RefreshItems()
        {
            HeightCache.Clear();
            // Spacing sits only between items: with DefaultContentSize 100, spacing 10 and 5 items
            // the estimate is 110 * 5 - 10 = 540.
            _scrollRectContentSize =
                (DefaultContentSize + this.Layout.spacing) * ItemsSource.Count - this.Layout.spacing;
            // Resets the manager's range and visible items and gives it this view as owner before
            // any view is created.
            _listItems.Initialize(this);

            this.UpdateItems();
        }

        void UpdateItems()
        {
            if (!this.CanUpdate) return;

            // An empty or missing source leaves the current views untouched.
            if (ItemsSource != null && ItemsSource.Count > 0)
            {
                this.UpdateItemsInternal();
            }
        }

        private void UpdateItemsInternal()
        {
            float height = this.ItemsContainerTransform.sizeDelta.y;
            float containerTop = height * (1f - ScrollRectNormalized.y);
            float viewTop = this.RectTransform.rect.height;

            // Window edges in the container's local y, which decreases downward, widened by
            // _margin on both sides. Example with container height 1000, view height 200 and
            // margin 0: at normalized y 1 the window runs from 0 down to -200, and at y 0 from
            // -800 down to -1000.
            float min = -containerTop + viewTop * (1f - ScrollRectNormalized.y) + this._margin;
            float max = -containerTop - viewTop * ScrollRectNormalized.y - this._margin;

            VisibleIndexRange visibleIndexRange =
                this._listItems.GetVisibleIndexRange(min, max, Layout.spacing, ItemsSource);

            // Views are created, disabled and laid out only when an end of the range moved or
            // nothing has been shown yet.
            if (visibleIndexRange.IsChange)
            {
                VirtualizingItemInfo[] virtualizingItemInfos = this._listItems.Update(visibleIndexRange, ItemsSource);
                this.Layout.UpdateItems(virtualizingItemInfos, this._listItems.VisibleItems);
            }
        }

        public IObservable<Null> ScrollRectContentSizeChanged => this._scrollRectContentSizeChanged;

        private void UpdateScrollView(IndexedItem<float>[] sizeCache)
        {
            bool isUpdate = false;
            foreach (IndexedItem<float> item in sizeCache)
            {
                float? prevHeight;
                // A missing index leaves prevHeight null, so the first measurement is compared
                // against DefaultContentSize.
                this.HeightCache.TryGetValue(item.Index, out prevHeight);
                float height = item.Item;

                if (prevHeight != height)
                {
                    // Example with default 100: a first measurement of 130 adds 30 to the content
                    // size, and a later 120 subtracts 10.
                    float diff = height - (prevHeight ?? DefaultContentSize);
                    this.HeightCache[item.Index] = height;
                    this._scrollRectContentSize += diff;

                    isUpdate = true;
                }
            }

            if (isUpdate)
            {
                UpdateLayoutElementMinHeight();
            }
        }


        private void UpdateLayoutElementMinHeight()
        {
            // Captured before the resize so the same normalized position can be put back
            // afterwards.
            float prevPosition = this.ScrollRect.verticalNormalizedPosition;

            // The list's own height and the LayoutElement's minimum both become the item total
            // plus vertical padding.
            float minHeight = this._scrollRectContentSize + this.Layout.padding.vertical;

            RectTransform rectTransform = (RectTransform) transform;
            rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, minHeight);

            this.LayoutElement.minHeight = minHeight;

            if (!this._isScrollRectContentSizeInitialized)
            {
                // If the first measured content fits in the viewport, the flag makes LateUpdate
                // recompute the visible range once.
                if (minHeight <= this.ViewportSize.y)
                {
                    this._forceUpdateItems = true;
                }
            }
            else if (this.ScrollRect.velocity == Vector2.zero)
            {
                // The old normalized position is restored only while the list is at rest and can
                // scroll, so a fling's own movement is left alone.
                if (this.IsScrollable(this.ScrollRect.verticalScrollbar))
                {
                    this.ScrollRect.verticalNormalizedPosition = prevPosition;
                }
            }

            if (_scrollRectContentSizeChanged.HasObservers)
            {
                this._scrollRectContentSizeChanged.OnNext(null);
            }

            // Later size changes take the position-restoring branch.
            this._isScrollRectContentSizeInitialized = true;
        }

        private bool IsScrollable(Scrollbar bar)
        {
            if (bar == null) return false;
            // Scrollbar.size is the visible fraction of the content, so a value below 0.999 means
            // the content is taller than the viewport, with some allowance for float rounding.
            return bar.size < 0.999f;
        }

        private void LateUpdate()
        {
            if (this._forceUpdateItems)
            {
                // The flag is cleared first so the extra UpdateItems runs once per request.
                this._forceUpdateItems = false;
                this.UpdateItems();
            }
        }

        /// <summary>
        /// Min and Max are the new index range, and PrevMin and PrevMax are the range applied last.
        /// VisibleMin and VisibleMax span both ranges, and all four at -1 mean nothing has been
        /// shown yet.
        /// </summary>
        public struct VisibleIndexRange
        {
            const int InvalidIndex = -1;

            public int Min { get; }

            public int PrevMin { get; }

            public int VisibleMin { get; }

            public int Max { get; }

            public int PrevMax { get; }

            public int VisibleMax { get; }

            public bool IsChange => !(Min == PrevMin && Max == PrevMax) || IsInitializing;

            public bool IsInitializing => Min == InvalidIndex && Max == InvalidIndex;

            /// <summary>
            /// True when the new range does not overlap the previous one at all.
            /// </summary>
            private bool IsReset => Min > PrevMax || Max < PrevMin;

            private bool IsFront => Min < PrevMin;


            public VisibleIndexRange(int min, int prevMin, int max, int prevMax)
            {
                Min = min;
                PrevMin = prevMin;
                VisibleMin = Math.Min(Min, PrevMin);

                Max = max;
                PrevMax = prevMax;
                VisibleMax = Math.Max(Max, PrevMax);


                // A jump past the old range is cut back to meet the old boundary. Example:
                // previous 10..14 and new 20..24 give Min 14, so the range becomes 14..24, while
                // VisibleMin 10 and VisibleMax 24 keep the values computed before the cut.
                if (IsReset)
                {
                    if (IsFront)
                        Max = PrevMin;
                    else
                        Min = PrevMax;
                }
            }

            /// <summary>
            /// Returns true for indices outside VisibleMin..VisibleMax; UpdateInternal disables
            /// exactly those items.
            /// </summary>
            public bool IsVisible(int index) => index < VisibleMin || index > VisibleMax;

            public static VisibleIndexRange InitialzingRange =>
                new VisibleIndexRange(InvalidIndex, InvalidIndex, InvalidIndex, InvalidIndex);
        }

        /// <summary>
        /// Tracks the index range applied last and the list items that currently have views, and
        /// turns window positions into index ranges.
        /// </summary>
        public class ListItemManager
        {
            /// <summary>
            /// Range applied by the last non-initializing Update; 0..0 after Clear matches the
            /// single item the initializing pass creates.
            /// </summary>
            int _minIndex = 0;
            int _maxIndex = 0;
            List<VirtualizingListItem> _visibleItems = new List<VirtualizingListItem>();

            internal IEnumerable<VirtualizingListItem> VisibleItems => _visibleItems;

            VirtualizingVerticalListView _owner;

            public void Initialize(VirtualizingVerticalListView owner)
            {
                this.Clear();
                this._owner = owner;
            }

            public void Clear()
            {
                _minIndex = 0;
                _maxIndex = 0;
                // _owner is null before the first Initialize, so the ViewHolder step is skipped
                // then.
                this._owner?.ViewHolder.Clear();
                _visibleItems.Clear();
            }


            public VirtualizingItemInfo[] Update(VisibleIndexRange range, IList items)
            {
                // ToArray runs the lazy iterator now, so views are enabled and _visibleItems is
                // changed before the new bounds are stored.
                VirtualizingItemInfo[] result = UpdateInternal(range, items).ToArray();

                // An initializing range holds -1 values, so the bounds stay at 0..0 from Clear,
                // matching item 0.
                if (!range.IsInitializing)
                {
                    this._minIndex = range.Min;
                    this._maxIndex = range.Max;
                }

                return result;
            }

            private IEnumerable<VirtualizingItemInfo> UpdateInternal(VisibleIndexRange range, IList items)
            {
                if (range.IsInitializing)
                {
                    // First pass: only item 0 gets a view, with no front or back flag, which gives
                    // later passes a laid-out item to measure positions from.
                    foreach (var info in UpdateListItems(0, 0, items, null))
                        yield return info;
                }
                else
                {
                    // Because the visible span covers both the previous and the new range, an item
                    // is disabled only in a later update, once it lies outside both. Example:
                    // moving from 0..5 to 2..7 keeps items 0 and 1, and the next move to 3..8
                    // disables them.
                    var disableTargets = _visibleItems.Where(n => range.IsVisible(n.Index)).ToArray();
                    foreach (VirtualizingListItem n in disableTargets)
                    {
                        this._owner.ViewHolder.Disable(n.Item);
                        _visibleItems.Remove(n);
                    }

                    if (range.Min < range.PrevMin)
                    {
                        int begin = range.Min;
                        int end = range.PrevMin - 1;

                        // Items above the old range are produced nearest first and flagged as
                        // front. Example: 5..9 becoming 3..9 yields 4, then 3.
                        foreach (VirtualizingItemInfo info in UpdateListItems(begin, end, items, true).Reverse())
                            yield return info;
                    }
                    if (range.Max > range.PrevMax)
                    {
                        int begin = range.PrevMax + 1;
                        int end = range.Max;

                        // Items below the old range are produced in index order and flagged as
                        // back.
                        foreach (VirtualizingItemInfo info in UpdateListItems(begin, end, items, false))
                            yield return info;
                    }
                }
            }

            private IEnumerable<VirtualizingItemInfo> UpdateListItems(int begin, int end, IList items,
                bool? isFrontIndex)
            {
                for (int i = begin; i <= end; i++)
                {
                    object item = items[i];

                    ItemViewHolder viewHolder = this._owner.ViewHolder;

                    // An item that already has a view is skipped rather than given a second one.
                    if (viewHolder.GetViewByViewModel(item) != null) continue;

                    GameObject view = viewHolder.Enable(item);

                    VirtualizingListItem listItem = new VirtualizingListItem(i, item, view);
                    this._visibleItems.Add(listItem);
                    yield return new VirtualizingItemInfo(listItem, isFrontIndex);
                }
            }

            public VisibleIndexRange GetVisibleIndexRange(float minPosition, float maxPosition, float layoutSpacing,
                IList items)
            {
                // With no item shown yet, the initializing range makes Update create item 0.
                if (!this._visibleItems.Any())
                    return VisibleIndexRange.InitialzingRange; //Initialize

                // The average is computed at most once per call, and only when a search has to
                // estimate past the laid-out items.
                float? averageHeight = null;
                float GetAverageHeight()
                {
                    if (averageHeight != null) return averageHeight.GetValueOrDefault();

                    // Uses the average of the measured heights but never less than
                    // DefaultContentSize; with nothing measured, the nullable Average returns null
                    // and the default is used. Example: measured 60 with default 100 gives 100.
                    averageHeight = Math.Max(this._owner.HeightCache.Values.Where(x => x != null).Average() ?? 0f,
                        this._owner.DefaultContentSize);

                    return averageHeight.GetValueOrDefault();
                }

                int lastCount = items.Count;


                // Both ends are searched starting from their last applied index and clamped to
                // 0..Count-1.
                int min = GetCurrentIndex(this._minIndex, minPosition, layoutSpacing, GetAverageHeight, 0, lastCount - 1);
                int max = GetCurrentIndex(this._maxIndex, maxPosition, layoutSpacing, GetAverageHeight, 0, lastCount - 1);

                return new VisibleIndexRange(min, this._minIndex, max, this._maxIndex);
            }

            private int GetCurrentIndex(int prevIndex, float searchPosition, float layoutSpacing,
                Func<float> getAverageHeight, int min, int max)
            {
                int currentIndex = prevIndex;
                VirtualizingListItem lastFindItem = default(VirtualizingListItem);
                bool isFound = true;

                int? diffCount = null;
                // Walks one index at a time until an index maps to itself. Example: starting at 5
                // with the position below item 5 and inside item 7, the walk gives 6, then 7, and
                // stops at 7.
                while ((currentIndex =
                           GetCurrentIndexInternal(currentIndex, ref lastFindItem, ref isFound, searchPosition,
                               layoutSpacing,
                               getAverageHeight)) != prevIndex)
                {
                    if (currentIndex < min)
                        return min;
                    if (max < currentIndex)
                        return max;

                    // If the step reverses direction the walk would bounce between two indices, so
                    // it stops at the last index accepted.
                    if (diffCount != null && diffCount != currentIndex - prevIndex)
                        return prevIndex;

                    diffCount = currentIndex - prevIndex;

                    prevIndex = currentIndex;
                }

                return currentIndex;
            }

            private int GetCurrentIndexInternal(int index, ref VirtualizingListItem lastFindItem, ref bool isFound,
                float searchPosition, float layoutSpacing, Func<float> getAverageHeight)
            {
                // While every index visited so far has a view, the real item rectangle decides;
                // after the first index without one, every later step estimates from the last
                // found item.
                if (isFound)
                {
                    VirtualizingListItem item = this.GetListItem(index);
                    if (!item.IsNull)
                    {
                        isFound = true;
                        lastFindItem = item;
                        return GetIndexFromPosition(item, searchPosition, layoutSpacing);
                    }

                    isFound = false;
                }

                // With no laid-out item found at all there is nothing to measure from, so the
                // index comes back unchanged and the walk ends.
                if (!lastFindItem.IsNull)
                {
                    RectTransform lastFindItemRect = lastFindItem.RectTransform;
                    // The top edge lies pivot.y times the height above localPosition.y.
                    float top = lastFindItemRect.localPosition.y + lastFindItemRect.pivot.y * lastFindItemRect.sizeDelta.y;
                    float bottom = top - lastFindItemRect.sizeDelta.y;

                    int diff = index - lastFindItem.Index;

                    bool isFront = (diff < 0);
                    float averageHeight = getAverageHeight();

                    // Estimated edges of the item diff steps away, each step being one
                    // averageHeight plus spacing; the first value is passed as the top and the
                    // second as the bottom. Example: last found item 10 with top 0, height 100,
                    // spacing 10 and average 100 puts index 11 from -110 to -210 and index 9 from
                    // 110 to 10.
                    float searchBottom = isFront
                        ? top - (layoutSpacing + averageHeight) * diff
                        : bottom - layoutSpacing - (layoutSpacing + averageHeight) * (diff - 1);
                    float searchTop = isFront
                        ? top + layoutSpacing - (layoutSpacing + averageHeight) * (diff + 1)
                        : bottom - (layoutSpacing + averageHeight) * (diff);

                    return GetIndexFromPosition(searchPosition, layoutSpacing, index, searchBottom, searchTop);
                }
                else
                    return index;
            }


            private VirtualizingListItem GetListItem(int index) =>
                this._visibleItems.FirstOrDefault(x => index == x.Index);

            private int GetIndexFromPosition(VirtualizingListItem listItem, float pos, float layoutSpacing)
            {
                int index = listItem.Index;
                float top = listItem.TopPosition;
                float bottom = listItem.BottomPosition;

                return GetIndexFromPosition(pos, layoutSpacing, index, top, bottom);
            }

            private static int GetIndexFromPosition(float pos, float layoutSpacing, int index, float top, float bottom)
            {
                int resultIndex = index;

                // A position within spacing of an item's edges still counts as that item; a higher
                // y gives the earlier index and a lower y the later one.
                if (top + layoutSpacing < pos)
                {
                    resultIndex--;
                }
                else if (bottom - layoutSpacing > pos)
                {
                    resultIndex++;
                }

                return resultIndex;
            }
        }
    }
}
