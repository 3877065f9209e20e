/*
 * Checks which item views the virtualizing list and grid views create inside a real scroll view,
 * where those views sit and how large the scroll content becomes. Each test builds a ScrollRect,
 * viewport and content hierarchy through List, sets the view's private fields by name, binds a
 * list of ints as DataContext and runs engine frames. Each item view's DataContext is its index,
 * so Indices and Position report the realized window as data indices and anchored positions.
 * Scrolling is driven by setting the content's anchoredPosition and running frames between steps.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using WelneLio.UI.Controls;
using Xunit;

namespace WelneLio.UI.Tests
{
    public class VirtualizingListTests : SceneTest
    {
        /// <summary>
        /// Created per test instance, so every test gets a fresh scroll view and content object.
        /// </summary>
        readonly ScrollRect _scrollRect = new GameObject("Scroll View").AddComponent<ScrollRect>();
        readonly GameObject _content = new GameObject("Content");

        /// <summary>A ScrollRect with a viewport whose content is the list's own object, carrying the layout group.</summary>
        T List<T, TLayout>(float width, float height, bool started = true) where T : LayoutSelector where TLayout : LayoutGroup
        {
            // Only the viewport gets an explicit size, and the item counts asserted below follow
            // from that size.
            var viewport = new GameObject("Viewport");
            viewport.transform.SetParent(_scrollRect.transform, false);
            ((RectTransform)viewport.transform).sizeDelta = new Vector2(width, height);
            _content.transform.SetParent(viewport.transform, false);
            _scrollRect.viewport = (RectTransform)viewport.transform;
            _scrollRect.content = (RectTransform)_content.transform;
            _content.AddComponent<TLayout>();
            var list = _content.AddComponent<T>();
            SetField(list, "_itemsContainer", _content);
            SetField(list, "_itemPrefab", Prefab<ItemView>());
            // One frame lets the components run their first frame before any data is bound;
            // passing false leaves this until after binding, which
            // AGridBoundBeforeItsFirstFrameShowsItsFirstRows covers.
            if (started)
                EngineLoop.RunFrame();
            return list;
        }

        /// <summary>
        /// Builds a 300 by 400 viewport; defaultContentSize is the size assumed for items not yet
        /// measured, and margin is the extra distance realized beyond the view.
        /// </summary>
        VirtualizingVerticalListView VerticalList(float defaultContentSize = 40, float margin = 0)
        {
            var list = List<VirtualizingVerticalListView, VirtualizingVerticalLayoutGroup>(300, 400);
            SetField(list, "_defaultContentSize", defaultContentSize);
            SetField(list, "_margin", margin);
            return list;
        }

        /// <summary>
        /// Ten frames give the list several passes to measure, lay out and rebuild its window
        /// before the asserts run.
        /// </summary>
        static void Settle()
        {
            for (int i = 0; i < 10; i++)
                EngineLoop.RunFrame();
        }

        /// <summary>
        /// Sorting lets the result be compared with a contiguous range whatever the sibling order.
        /// </summary>
        static int[] Indices(ItemsControl list) => list.Items.Select(x => (int)x.GetComponent<ItemView>().DataContext).OrderBy(x => x).ToArray();

        /// <summary>
        /// Single throws unless exactly one realized view carries that index, so a duplicate view
        /// fails the test.
        /// </summary>
        static Vector2 Position(ItemsControl list, int index)
            => ((RectTransform)list.Items.Single(x => (int)x.GetComponent<ItemView>().DataContext == index).transform).anchoredPosition;

        [Fact]
        public void VerticalListShowsOnlyTheItemsInViewStackedTopDown()
        {
            var list = VerticalList(defaultContentSize: 100);
            int sizeChanged = 0;
            list.ScrollRectContentSizeChanged.Subscribe(_ => sizeChanged++);

            list.DataContext = Enumerable.Range(0, 1000).ToList();
            Settle();

            Assert.Equal(Enumerable.Range(0, 10), Indices(list));
            // Assumes each prefab view is 40 tall, so item 3 has its centre 3 * 40 + 20 = 140
            // below the top.
            Assert.All(Indices(list), i => Assert.Equal(-(i * 40 + 20), Position(list, i).y));
            // Ten measured items at 40 plus 990 unmeasured items at the default 100 give 99400,
            // which must show up both on the content and on the layout element's minimum height.
            Assert.Equal(10 * 40 + 990 * 100, ((RectTransform)_content.transform).sizeDelta.y);
            Assert.Equal(10 * 40 + 990 * 100, list.LayoutElement.minHeight);
            Assert.True(sizeChanged > 0);
        }

        [Fact]
        public void ScrollingTheVerticalListMovesTheWindowOfViews()
        {
            var list = VerticalList();
            list.DataContext = Enumerable.Range(0, 1000).ToList();
            Settle();

            for (int top = 0; top < 4000; top += 100)
            {
                // The last step puts the content at 4000, and 4000 / 40 puts item 100 at the top
                // of the 400-high view, so items 100 to 109 must exist; the ranges allow one spare
                // item at either end.
                _scrollRect.content.anchoredPosition = new Vector2(0, top + 100);
                EngineLoop.RunFrame();
            }
            Settle();

            var indices = Indices(list);
            Assert.Subset(indices.ToHashSet(), Enumerable.Range(100, 10).ToHashSet());
            Assert.InRange(indices.First(), 90, 100);
            Assert.InRange(indices.Last(), 109, 110);
            Assert.All(indices, i => Assert.Equal(-(i * 40 + 20), Position(list, i).y));
        }

        [Fact]
        public void OverscrollPastTheTopKeepsTheViewsAndAGrownViewportFillsBothEnds()
        {
            var list = VerticalList();
            list.DataContext = Enumerable.Range(0, 1000).ToList();
            Settle();

            // Negative positions pull the content below its top, and the window must stay at items
            // 0 to 9.
            for (int top = -200; top <= -100; top += 50)
            {
                _scrollRect.content.anchoredPosition = new Vector2(0, top);
                EngineLoop.RunFrame();
            }
            Assert.Equal(Enumerable.Range(0, 10), Indices(list));

            for (int top = 100; top <= 4000; top += 100)
            {
                _scrollRect.content.anchoredPosition = new Vector2(0, top);
                EngineLoop.RunFrame();
            }
            ((RectTransform)_scrollRect.viewport).sizeDelta = new Vector2(300, 800);
            _scrollRect.content.anchoredPosition = new Vector2(0, 3800);
            Settle();
            var indices = Indices(list);
            Assert.Equal(Enumerable.Range(indices.First(), indices.Length), indices);
            Assert.InRange(indices.First(), 85, 95);
            Assert.InRange(indices.Last(), 114, 116);
        }

        [Fact]
        public void TheMarginAddsItemsBeyondTheView()
        {
            // An 80 margin at 40 per item adds two items past the bottom of the view, giving items
            // 0 to 11.
            var list = VerticalList(margin: 80);

            list.DataContext = Enumerable.Range(0, 1000).ToList();
            Settle();

            Assert.Equal(Enumerable.Range(0, 12), Indices(list));
        }

        [Fact]
        public void AShortListShowsAllItemsAndAnEmptyOneNone()
        {
            var list = VerticalList();

            list.DataContext = Enumerable.Range(0, 3).ToList();
            Settle();
            Assert.Equal(new[] { 0, 1, 2 }, Indices(list));

            // Rebinding to an empty list must remove every realized view.
            list.DataContext = Enumerable.Range(0, 0).ToList();
            Settle();
            Assert.Empty(list.Items);
        }

        VirtualizingGridListView Grid(Orientation orientation, GridLayoutGroup.Constraint constraint, int constraintCount, float width, float height, bool started = true)
        {
            var grid = List<VirtualizingGridListView, UniformGridLayoutGroup>(width, height, started);
            SetField(grid, "_orientation", orientation);
            grid.Layout.constraint = constraint;
            grid.Layout.constraintCount = constraintCount;
            return grid;
        }

        [Theory]
        [InlineData(GridLayoutGroup.Constraint.FixedColumnCount)]
        [InlineData(GridLayoutGroup.Constraint.Flexible)]
        public void VerticalGridShowsTheRowsInViewPlusTheMarginAndPlacesEachCell(GridLayoutGroup.Constraint constraint)
        {
            var grid = Grid(Orientation.Vertical, constraint, 3, 300, 400);

            grid.DataContext = Enumerable.Range(0, 100).ToList();
            Settle();

            // Four visible rows plus three margin rows on each side make ten rows; at the top the
            // expected window is still ten rows, starting at row 0.
            Assert.Equal(Enumerable.Range(0, 3 * (4 + 2 * 3)), Indices(grid));
            // Cells are 100 square, filled row by row: item 5 is column 2, row 1, centred at (250,
            // -150).
            Assert.All(Indices(grid), i => Assert.Equal(new Vector2(i % 3 * 100 + 50, -(i / 3 * 100 + 50)), Position(grid, i)));
            // 100 items in three columns need 34 rows, so the content is 3400 high.
            Assert.Equal(new Vector2(300, 34 * 100), grid.ItemsContainerTransform.sizeDelta);

            _scrollRect.content.anchoredPosition = new Vector2(0, 1000);
            Settle();
            // At 1000 row 10 is at the top, so rows 7 to 16 are three margin rows, visible rows 10
            // to 13, then three more rows.
            Assert.Equal(Enumerable.Range(3 * 7, 3 * 10), Indices(grid));
            // Item 50 is column 2, row 16, which is the last row of that window.
            Assert.Equal(new Vector2(250, -1650), Position(grid, 50));
        }

        [Fact]
        public void AGridBoundBeforeItsFirstFrameShowsItsFirstRows()
        {
            var grid = Grid(Orientation.Vertical, GridLayoutGroup.Constraint.FixedColumnCount, 3, 300, 400, started: false);

            grid.DataContext = Enumerable.Range(0, 100).ToList();
            Settle();

            Assert.Equal(Enumerable.Range(0, 3 * (4 + 2 * 3)), Indices(grid));
        }

        [Fact]
        public void HorizontalGridShowsTheColumnsInViewPlusTheMargin()
        {
            var grid = Grid(Orientation.Horizontal, GridLayoutGroup.Constraint.FixedRowCount, 2, 300, 200);
            // Uses one margin column on each side instead of the three rows the vertical grid
            // tests expect.
            SetField(grid, "MarginCount", 1);

            grid.DataContext = Enumerable.Range(0, 100).ToList();
            Settle();

            // Three visible columns plus one margin column on each side give five columns of two
            // cells; 100 items fill 50 columns, which is 5000 wide.
            Assert.Equal(Enumerable.Range(0, 2 * (3 + 2)), Indices(grid));
            Assert.Equal(new Vector2(50 * 100, 200), grid.ItemsContainerTransform.sizeDelta);
            // Cells fill column by column: item 3 is column 1, row 1, centred at (150, -150).
            Assert.Equal(new Vector2(150, -150), Position(grid, 3));

            _scrollRect.content.anchoredPosition = new Vector2(-1000, 0);
            Settle();
            // At -1000 column 10 is at the left edge, so the window is columns 9 to 13, which
            // holds items 18 to 27.
            Assert.Equal(Enumerable.Range(2 * 9, 2 * 5), Indices(grid));
        }
    }
}
