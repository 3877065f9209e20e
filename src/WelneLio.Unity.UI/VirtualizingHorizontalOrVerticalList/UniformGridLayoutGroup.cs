/*
 * A GridLayoutGroup that, in play mode, places only the cells registered through AddUpdateCells,
 * using each cell's Row and Column instead of its child order. In the Windows or macOS editor
 * outside play mode it behaves exactly like GridLayoutGroup. Cells registered in the same frame
 * are merged, while the first registration in a new frame replaces the set. SetDirty then makes
 * Unity run the horizontal pass (anchors and size) and the vertical pass (positions on both axes)
 * for them.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace WelneLio.UI.Controls {
    public class UniformGridLayoutGroup : GridLayoutGroup {
        /// <summary>
        /// True only inside the Windows or macOS editor when play mode is not running.
        /// </summary>
        private static bool IsEditing => (Application.platform == RuntimePlatform.WindowsEditor ||
                                          Application.platform == RuntimePlatform.OSXEditor) &&
                                         !Application.isPlaying;

        private IGridCell[] _cells;
        /// <summary>
        /// Frame of the last accepted registration, compared with Time.frameCount to decide between
        /// merging and replacing.
        /// </summary>
        private int _lastUpdateFrameCount = -1;

        internal void AddUpdateCells(IGridCell[] cells) {
            // An empty array keeps the previous cells and does not mark the layout dirty.
            if (cells.Length == 0)
                return;

            var frameCount = Time.frameCount;
            // Example: calls with A,B and then B,C in frame 10 leave A,B,C, with Distinct dropping
            // the repeated B. A call with D in frame 11 leaves only D.
            IGridCell[] contentCell = _lastUpdateFrameCount == frameCount
                                          ? _cells.Concat(cells)
                                                  .Distinct()
                                                  .ToArray()
                                          : cells;
            if (contentCell.Length == 0)
                return;

            _cells = contentCell;
            SetDirty();
            _lastUpdateFrameCount = frameCount;
        }

        /// <summary>
        /// In play mode the input passes are skipped, so children are neither collected nor
        /// measured; only the registered cells are laid out.
        /// </summary>
        public override void CalculateLayoutInputHorizontal() {
            if (IsEditing)
                base.CalculateLayoutInputHorizontal();
        }

        public override void CalculateLayoutInputVertical() {
            if (IsEditing)
                base.CalculateLayoutInputVertical();
        }

        public override void SetLayoutHorizontal() {
            if (IsEditing)
                base.SetLayoutHorizontal();
            else
                SetCellsAlongAxis(0);
        }

        public override void SetLayoutVertical() {
            if (IsEditing)
                base.SetLayoutVertical();
            else
                SetCellsAlongAxis(1);
        }

        /// <summary>
        /// Axis 0 only fixes anchors and size. Axis 1, which Unity runs after axis 0, computes the
        /// grid shape and places every cell on both axes.
        /// </summary>
        private void SetCellsAlongAxis(int axis) {
            IGridCell[] contents = _cells;
            if (contents == null || contents.Length == 0)
                return;

            var contentCount = contents.Length;
            if (axis == 0) {
                for (var i = 0; i < contentCount; i++) {
                    RectTransform cellRect = contents[i].RectTransform;
                    if (cellRect == null)
                        continue;

                    // The tracker marks these properties as driven, so they cannot be edited in
                    // the inspector and are released when the group is disabled.
                    m_Tracker.Add(this,
                                  cellRect,
                                  DrivenTransformProperties.Anchors |
                                  DrivenTransformProperties.AnchoredPosition |
                                  DrivenTransformProperties.SizeDelta);
                    // Vector2.up anchors each cell at the parent's top-left corner.
                    cellRect.anchorMin = Vector2.up;
                    cellRect.anchorMax = Vector2.up;
                    cellRect.sizeDelta = cellSize;
                }
            }
            else {
                // The counts mirror GridLayoutGroup's, but they are based on the number of
                // registered cells, not on all children.
                float _width = rectTransform.rect.size.x;
                float _height = rectTransform.rect.size.y;
                var cellCountX = 1;
                var cellCountY = 1;
                if (m_Constraint == Constraint.FixedColumnCount) {
                    cellCountX = m_ConstraintCount;
                    // Subtracting 0.001 keeps exact divisions from rounding up: 6 cells in 3
                    // columns give ceil(1.999) = 2 rows, and 7 cells give ceil(2.332) = 3.
                    cellCountY = Mathf.CeilToInt(contentCount / (float) cellCountX - 0.001f);
                }
                else if (m_Constraint == Constraint.FixedRowCount) {
                    cellCountY = m_ConstraintCount;
                    cellCountX = Mathf.CeilToInt(contentCount / (float) cellCountY - 0.001f);
                }
                else {
                    // Flexible counts how many cells fit. Width 500, horizontal padding 20,
                    // spacing 10 and cell width 100 give floor(490.001 / 110) = 4 columns, never
                    // fewer than 1.
                    cellCountX = Mathf.Max(1,
                                           Mathf.FloorToInt((_width - padding.horizontal + spacing.x + 0.001f) /
                                                            (cellSize.x + spacing.x)));
                    cellCountY = Mathf.Max(1,
                                           Mathf.FloorToInt((_height - padding.vertical + spacing.y + 0.001f) /
                                                            (cellSize.y + spacing.y)));
                }

                int cellsPerMainAxis;
                int actualCellCountX;
                int actualCellCountY;
                // The start axis fills first, so its count is capped at the cell count and the
                // other axis at the lines those cells need. For example, 4 per row and 6 cells
                // allow at most 2 rows.
                if (startAxis == Axis.Horizontal) {
                    cellsPerMainAxis = cellCountX;
                    actualCellCountX = Mathf.Clamp(cellCountX, 1, contentCount);
                    actualCellCountY = Mathf.Clamp(cellCountY,
                                                   1,
                                                   Mathf.CeilToInt(contentCount / (float) cellsPerMainAxis));
                }
                else {
                    cellsPerMainAxis = cellCountY;
                    actualCellCountY = Mathf.Clamp(cellCountY, 1, contentCount);
                    actualCellCountX = Mathf.Clamp(cellCountX,
                                                   1,
                                                   Mathf.CeilToInt(contentCount / (float) cellsPerMainAxis));
                }

                // With the numbers above, 4 columns need 4 * 100 + 3 * 10 = 430. GetStartOffset
                // turns that width into an offset that honours padding and childAlignment.
                var requiredSpace = new Vector2(actualCellCountX * cellSize.x + (actualCellCountX - 1) * spacing.x,
                                                actualCellCountY * cellSize.y + (actualCellCountY - 1) * spacing.y);
                var startOffset = new Vector2(GetStartOffset(0, requiredSpace.x), GetStartOffset(1, requiredSpace.y));
                foreach (IGridCell cell in contents) {
                    RectTransform cellRect = cell.RectTransform;
                    if (cellRect == null) {
                        continue;
                    }

                    // Position comes from the cell's own Column and Row, so a cell in column 2
                    // sits at startOffset.x + 2 * (100 + 10) wherever it is in the array.
                    SetChildAlongAxis(cellRect, 0, startOffset.x + (cellSize[0] + spacing[0]) * cell.Column, cellSize[0]);
                    SetChildAlongAxis(cellRect, 1, startOffset.y + (cellSize[1] + spacing[1]) * cell.Row, cellSize[1]);
                }
            }
        }
    }
}
