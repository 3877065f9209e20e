/*
 * Scrollable grid that creates views only for the rows (vertical) or columns (horizontal) near the
 * visible part of its ScrollRect. When items change, it sizes the items container from the item
 * count and cell geometry, empties the cell pool and optionally returns to the top. On each scroll
 * it turns the scroll offset into a range of lines, widened by MarginCount on both sides.
 * GridCellPool disables views that left the range and creates cells only for lines that entered
 * it. Those new cells go to UniformGridLayoutGroup, which places them by row and column.
 */
#nullable disable
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace WelneLio.UI.Controls {
    /// <summary>
    /// 遅延読み込みグリッドビュー
    /// GridLayoutGroupに子オブジェクトを格納して、表示される項目のオブジェクトのみを生成する
    /// HorizontalLayoutGroupにも対応
    /// 表示される分のアイテムしか保持しないことで、動作が高速。
    /// 可視範囲を算出したり、スクロールしたりが高速にできる。
    /// 
    /// 縦スクロールの実装を元に作ってるので、横スクロールに変更する時は、縦横逆に読み替える
    /// </summary>
    public partial class VirtualizingGridListView : LayoutSelector {
        /// <summary>
        /// Read by the MarginCount field initializer when an instance is constructed, so a later
        /// change affects only new instances, and a serialized value replaces it.
        /// </summary>
        public static int DefaultMargin { get; set; } = 3;

        /// <summary>
        /// Number of lines kept alive beyond each edge of the viewport. FormerlySerializedAs keeps
        /// values saved under the older field name.
        /// </summary>
        [SerializeField, FormerlySerializedAs("MarginRows")]
        private int MarginCount = DefaultMargin;

        [SerializeField]
        private bool _keepScrollPositionOnItemsUpdated = false;

        private GridCellPool _cells;
        private LayoutElement _layoutElement;

        public UniformGridLayoutGroup Layout => this.ItemsContainer.GetComponent<UniformGridLayoutGroup>();
        /// <summary>
        /// Prefers a LayoutElement on this object; otherwise one is added to the items container's
        /// GameObject. The result is cached, so it is added at most once while the reference is
        /// alive.
        /// </summary>
        public LayoutElement LayoutElement {
            get {
                if (this._layoutElement == null)
                    this._layoutElement = this.GetComponent<LayoutElement>();
                if (this._layoutElement == null)
                    this._layoutElement = this.ItemsContainerTransform.gameObject.AddComponent<LayoutElement>();
                return this._layoutElement;
            }
        }

        /// <summary>
        /// With a fixed constraint in vertical mode, the column count is the constraint; otherwise
        /// it is how many cells fit across. Viewport 500, spacing 10 and cell 100 give floor(510 /
        /// 110) = 4; the added spacing covers the last cell having none after it.
        /// </summary>
        private int ColumnsInPage =>
            this.Orientation == Orientation.Vertical && this.Constraint != GridLayoutGroup.Constraint.Flexible
                ? this.Layout.constraintCount
                : Mathf.FloorToInt((this.ViewportSize.x + this.Spacing.x) / (this.CellWidth + this.Spacing.x));

        /// <summary>
        /// Same rule on the other axis: rows equal the constraint in horizontal mode with a fixed
        /// constraint, otherwise how many cells fit the viewport height.
        /// </summary>
        private int RowsInPage =>
            this.Orientation == Orientation.Horizontal && this.Constraint != GridLayoutGroup.Constraint.Flexible
                ? this.Layout.constraintCount
                : Mathf.FloorToInt((this.ViewportSize.y + this.Spacing.y) / (this.CellHeight + this.Spacing.y));

        /// <summary>
        /// The margin is added on both sides, so 2 visible rows with MarginCount 3 give 8 rows.
        /// </summary>
        private int MarginedRowsInPage => this.RowsInPage + this.MarginCount * 2;
        private int MarginedColumnsInPage => this.ColumnsInPage + this.MarginCount * 2;

        /// <summary>
        /// Content width. In horizontal mode the column count comes from the items: 25 items in 3
        /// rows need 9 columns, or 9 * 110 - 10 = 980 with cell 100 and spacing 10. In vertical
        /// mode it covers only the columns that fit the page. The int cast drops any fraction.
        /// </summary>
        private int ColumnsWidth {
            get {
                if (this.Orientation is Orientation.Vertical) {
                    float width = this.ColumnsInPage * (this.CellWidth + this.Spacing.x) - this.Spacing.x;
                    return (int) width;
                }

                if (this.Orientation is Orientation.Horizontal) {
                    int verticalCount = Mathf.CeilToInt(this.ItemsSource.Count / (float) this.RowsInPage);
                    float width = verticalCount * (this.CellWidth + this.Spacing.x) - this.Spacing.x;
                    return (int) width;
                } else {
                    float width = this.Layout.constraintCount * (this.CellWidth + this.Spacing.x) - this.Spacing.x;
                    return (int) width;
                }
            }
        }

        /// <summary>
        /// Content height. In vertical mode 10 items in 4 columns need ceil(2.5) = 3 rows, or 3 *
        /// 110 - 10 = 320 with cell 100 and spacing 10. In horizontal mode it covers only the rows
        /// that fit the page.
        /// </summary>
        private int RowsHeight {
            get {
                if (this.Orientation is Orientation.Vertical) {
                    int rows = Mathf.CeilToInt(this.ItemsSource.Count / (float) this.ColumnsInPage);
                    float height = rows * (this.CellHeight + this.Spacing.y) - this.Spacing.y;
                    return (int) height;
                }

                if (this.Orientation is Orientation.Horizontal) {
                    float height = this.RowsInPage * (this.CellHeight + this.Spacing.y) - this.Spacing.y;
                    return (int) height;
                } else {
                    float height = this.Layout.constraintCount * (this.CellHeight + this.Spacing.y) - this.Spacing.y;
                    return (int) height;
                }
            }
        }

        private float CellWidth => this.CellSize.x;
        private float CellHeight => this.CellSize.y;
        private RectOffset Padding => this.Layout.padding;
        private Vector2 CellSize => this.Layout.cellSize;
        private Vector2 Spacing => this.Layout.spacing;
        private GridLayoutGroup.Constraint Constraint => this.Layout.constraint;

        /// <summary>
        /// Items covered by the margined page, e.g. 4 columns times 8 rows gives 32 in vertical
        /// mode.
        /// </summary>
        private int ItemsInPage =>
            this.Orientation == Orientation.Vertical
                ? this.ColumnsInPage * this.MarginedRowsInPage
                : this.MarginedColumnsInPage * this.RowsInPage;

        /// <summary>
        /// The pool exists only from here on, so UpdateItems does nothing before this runs. Every
        /// scroll change re-runs the line range calculation.
        /// </summary>
        protected override void StartInternal() {
            this._cells = new GridCellPool(this.ViewHolder);
            ScrollRect.onValueChanged.AddListener(v => this.UpdateItems());
        }

        protected override void ClearItemViews() {
            this._cells?.Clear();
        }

        /// <summary>
        /// The container is resized before the refresh because UpdateItems divides the scroll
        /// offset by the container size.
        /// </summary>
        protected override void OnItemsUpdated() {
            base.OnItemsUpdated();
            this.UpdateScrollView();
            this.RefreshItems();
        }

        /// <summary>
        /// Does nothing and does not call base; items reach the grid only through OnItemsUpdated.
        /// </summary>
        protected override void OnItemAdded(object item) { }

        private void RefreshItems() {
            // Clearing also resets the pool's remembered range to -1, so the next update rebuilds
            // the whole range instead of being skipped as unchanged.
            this._cells?.Clear();

            // Normalized (0, 1) is the top-left of the scroll area.
            if (!this._keepScrollPositionOnItemsUpdated)
                this.ScrollRect.normalizedPosition = new Vector2(0.0f, 1.0f);

            this.UpdateItems();
        }

        private void UpdateScrollView() {
            // Padding is added to the cell area, and the same size is written as the LayoutElement
            // minimum so parent layouts keep the container at least that large.
            int scrollWidth = this.ColumnsWidth + this.Padding.horizontal;
            int scrollHeight = this.RowsHeight + this.Padding.vertical;

            this.ItemsContainerTransform.sizeDelta = new Vector2(scrollWidth, scrollHeight);
            this.LayoutElement.minWidth = scrollWidth;
            this.LayoutElement.minHeight = scrollHeight;
        }

        private Vector2 ScrollPosition => this.ScrollRect.content.anchoredPosition;

        /// <summary>
        /// Offset as a fraction of the container size, e.g. an offset of 330 in a container 980
        /// wide gives 0.337.
        /// </summary>
        private Vector2 NormalizedScrollPosition =>
            new Vector2(this.ScrollPosition.x / this.ItemsContainerTransform.sizeDelta.x,
                        this.ScrollPosition.y / this.ItemsContainerTransform.sizeDelta.y);

        // View更新処理
        private void UpdateItems() {
            // this == null uses Unity's overloaded equality, which is true once the component has
            // been destroyed.
            if (this == null ||
                !this.gameObject.activeInHierarchy ||
                this._cells == null) {
                return;
            }

            // Any other orientation value performs no layout.
            switch (this.Orientation) {
                case Orientation.Horizontal:
                    this.LayoutHorizontal();
                    break;
                case Orientation.Vertical:
                    this.LayoutVertical();
                    break;
            }
        }

        private void LayoutHorizontal() {
            // Content moves to negative x as the view scrolls right, so the sign is flipped.
            // Values outside 0..1, as during elastic overscroll, leave the current cells as they
            // are.
            float normalizedX = -this.NormalizedScrollPosition.x;
            if (normalizedX < -0.000001f || 1f < normalizedX)
                return;

            // Multiplying back gives the positive offset in pixels. An offset of -330 gives 330;
            // with left padding 10, cell 100 and spacing 10, that is round(320 / 110) = 3 columns
            // passed. Minus MarginCount 3 gives begin 0, and with 4 visible columns end = 0 + 10 -
            // 1 = 9.
            float boundedScrollPositionX = this.ItemsContainerTransform.sizeDelta.x * normalizedX;

            int begin = Math.Max(0,
                                 Mathf.RoundToInt((boundedScrollPositionX - this.Padding.left) /
                                                  (this.CellWidth + this.Spacing.x)) - this.MarginCount);
            int end = begin + this.MarginedColumnsInPage - 1;
            // Returns only cells created for columns that newly entered the range; each column
            // holds RowsInPage items.
            IGridCell[] cells = this._cells.Update(begin,
                                                   end,
                                                   this.RowsInPage,
                                                   Orientation.Horizontal,
                                                   this.ItemsSource);
            // Only those new cells are handed on, so cells that stayed in range keep their current
            // positions.
            this.Layout.AddUpdateCells(cells);
        }

        private void LayoutVertical() {
            // Content moves to positive y as the view scrolls down, so no sign change is needed
            // here.
            float normalizedY = this.NormalizedScrollPosition.y;
            if (normalizedY < -0.000001f || 1f < normalizedY)
                return;

            float boundedScrollPositionY = this.ItemsContainerTransform.sizeDelta.y * normalizedY;

            // Example: offset 450, top padding 10, cell 100 and spacing 10 give round(440 / 110) =
            // 4 rows passed. Minus MarginCount 3 gives begin 1, and with 2 visible rows end = 1 +
            // 8 - 1 = 8.
            int begin = Math.Max(0,
                                 Mathf.RoundToInt((boundedScrollPositionY - this.Padding.top) /
                                                  (this.CellHeight + this.Spacing.y)) - this.MarginCount);
            int end = begin + this.MarginedRowsInPage - 1;
            IGridCell[] cells = this._cells.Update(begin,
                                                   end,
                                                   this.ColumnsInPage,
                                                   Orientation.Vertical,
                                                   this.ItemsSource);
            this.Layout.AddUpdateCells(cells);
        }
    }

    public partial class VirtualizingGridListView {
        /// <summary>
        /// The default value has a null View, so Empty and any unused slot report IsEmpty.
        /// </summary>
        private struct GridCell : IGridCell {
            public static readonly GridCell Empty = new GridCell();
            public GameObject View { get; private set; }
            public object DataContext { get; private set; }

            public int Row { get; private set; }
            public int Column { get; private set; }

            /// <summary>
            /// Looked up on each access, and null when the slot has no view.
            /// </summary>
            public RectTransform RectTransform => this.View != null
                                                      ? this.View.GetComponent<RectTransform>()
                                                      : null;

            public bool IsEmpty => this.View == null;

            public GridCell(GameObject view, object item, int row, int column) {
                this.View = view;
                this.DataContext = item;
                this.Row = row;
                this.Column = column;
            }
        }

        /// <summary>
        /// Keeps one slot per live cell in a list whose emptied slots are reused. It remembers the
        /// last line range and orientation, so an unchanged range costs nothing; _min and _max are
        /// -1 when nothing has been laid out.
        /// </summary>
        private class GridCellPool {
            private readonly List<GridCell> _cells = new List<GridCell>();
            private Orientation _orientation;
            private int _min = -1, _max = -1;
            private readonly ItemViewHolder _viewHolder;

            internal IEnumerable<IGridCell> GetAvailableCells() => this._cells.Where(x => !x.IsEmpty)
                                                                      .Cast<IGridCell>();

            public GridCellPool(ItemViewHolder viewHolder) {
                this._viewHolder = viewHolder;
            }

            public void Clear() {
                this._viewHolder.Clear();
                this._cells.Clear();
                this._min = -1;
                this._max = -1;
            }

            /// <summary>
            /// An existing view for the item is reused from the view holder; Enable is called only
            /// when none is found.
            /// </summary>
            private GridCell CreateGridCell(object dataContext, int row, int column) {
                GameObject view = this._viewHolder.GetViewByViewModel(dataContext) ??
                                  this._viewHolder.Enable(dataContext);
                return new GridCell(view, dataContext, row, column);
            }

            /// <summary>
            /// ToArray runs the lazy iterator to the end at once, so disabling, slot reuse and
            /// saving the new range all happen during this call and only once.
            /// </summary>
            public IGridCell[] Update(int min, int max, int sidewardCount, Orientation orientation, IList items)
                => this.UpdateInternal(min, max, sidewardCount, orientation, items)
                       .ToArray();

            private IEnumerable<IGridCell> UpdateInternal(int min,
                                                          int max,
                                                          int sidewardCount,
                                                          Orientation orientation,
                                                          IList items) {
                // Nothing changes for the same range and orientation, and AddUpdateCells then
                // ignores the empty result.
                if (min == this._min && max == this._max && this._orientation == orientation)
                    yield break;

                // Cells whose line (Column when horizontal, Row when vertical) has left the range
                // are disabled, and their slot is emptied for reuse.
                for (var i = 0; i < this._cells.Count; i++) {
                    GridCell cell = this._cells[i];
                    if (cell.IsEmpty)
                        continue;

                    if (orientation is Orientation.Horizontal && cell.Column >= min && cell.Column <= max ||
                        orientation is Orientation.Vertical && cell.Row >= min && cell.Row <= max) {
                        continue;
                    }

                    this._viewHolder.Disable(cell.DataContext);
                    this._cells[i] = GridCell.Empty;
                }

                int begin = max < this._max ? min : Math.Max(min, this._max + 1);
                int end = (min > this._min ? max : Math.Min(max, this._min - 1)) + 1;

                if (items != null) {
                    int itemsCount = items.Count;
                    int cellIndex = 0;
                    for (int i = begin; i < end; i++) {
                        for (var j = 0; j < sidewardCount; j++) {
                            int index = i * sidewardCount + j;
                            // Positions past the end of the items, or holding null, get no cell,
                            // so the last line can be partly filled.
                            if (index < 0 || index >= itemsCount)
                                continue;

                            object item = items[index];
                            if (item == null)
                                continue;

                            (int row, int column) = orientation switch {
                                Orientation.Vertical => (i, j), _ => (j, i)
                            };

                            GridCell cell = this.CreateGridCell(item, row, column);
                            // The search resumes after the last reused slot. Once no empty slot is
                            // left, the index stays -1 and later cells are appended without
                            // searching again.
                            if (cellIndex >= 0)
                                cellIndex = this._cells.FindIndex(cellIndex, x => x.IsEmpty);

                            if (cellIndex >= 0) {
                                this._cells[cellIndex] = cell;
                                cellIndex++;
                            } else {
                                this._cells.Add(cell);
                            }

                            // Only newly created cells are yielded, and these are what the layout
                            // group receives.
                            yield return cell;
                        }
                    }
                }

                // The range is saved only after the loop has finished.
                this._orientation = orientation;
                this._min = min;
                this._max = max;
            }
        }
    }
}
