/*
 * Defines two data source shapes. One is a paged item sequence with a settable page and a count.
 * The other is a list window with a position and a maximum count, moves and end checks for front
 * and back, and a reset for each end.
 */
using System.Collections;
using System.Collections.Generic;

namespace WelneLio.UI.Controls
{
    public interface IPagingDataSource<TItem>
    {
        IEnumerable<TItem> Items { get; }
        int Page { get; set; }

        int Count { get; }
    }

    public interface IRangeDataSource
    {
        IList Items { get; }
        int Position { get; }
        int MaxCount { get; }
        void MoveFront();
        bool IsFrontEnd { get; }
        void MoveBack();
        bool IsBackEnd { get; }

        void ResetFront();
        void ResetBack();
    }
}
