/*
 * Exposes the selected index and item of a collection, plus a stream of index changes.
 */
using System;

namespace WelneLio.UI
{
    public interface ISelectableCollection
    {
        int? SelectedIndex { get; set; }
        object SelectedItem { get; set; }

        IObservable<int?> SelectionChanged { get; }
    }
}
