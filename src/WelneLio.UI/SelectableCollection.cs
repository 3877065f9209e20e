/*
 * Wraps a snapshot array of items with an optional selected index and publishes each change of
 * that index through an Rx subject. The index is the only selection state: SelectedItem reads
 * through it, and the untyped SelectedItem setter maps an object back to an index by equality. The
 * non-generic list interfaces expose the array at a fixed size, so the indexer can replace
 * elements but adding, inserting, removing or clearing throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;

namespace WelneLio.UI
{
  public class SelectableCollection<T> : IEnumerable<T>, IEnumerable, ISelectableCollection, IList, ICollection
  {
    public SelectableCollection(IEnumerable<T> items, bool initialSelected = true)
    {
      // The items are copied into an array, so later changes to the source sequence do not show
      // here.
      _items = items.ToArray();
      // An empty source starts with no selection.
      if (initialSelected && items.Any())
        SelectedIndex = 0;
    }

    private T[] _items;

    private int? _selectedIndex;

    public int? SelectedIndex
    {
      get { return _selectedIndex; }
      set
      {
        // Setting the current value again emits nothing; setting 2 twice sends one notification.
        if (_selectedIndex == value) return;

        _selectedIndex = value;
        _selectionChanged.OnNext(value);
      }
    }

    object ISelectableCollection.SelectedItem
    {
      get { return SelectedItem; }
      set
      {
        // An unmatched value gives -1, which becomes null and clears the selection.
        var index = Array.FindIndex(_items, x => x.Equals((T)value));
        SelectedIndex = index < 0 ? (int?)null : index;
      }
    }

    private Subject<int?> _selectionChanged = new Subject<int?>();

    public IObservable<int?> SelectionChanged => _selectionChanged;

    /// <summary>
    /// Returns default(T) when nothing is selected.
    /// </summary>
    public T SelectedItem => SelectedIndex == null ? default(T) : _items[SelectedIndex.Value];

    public int IndexOf(Func<T, bool> predicator)
    {
      // Returns -1 when no item matches.
      return Array.FindIndex(_items, x => predicator(x));
    }

    #region 実装

    IEnumerator<T> IEnumerable<T>.GetEnumerator() => ((IEnumerable<T>)_items).GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => ((IEnumerable<T>)_items).GetEnumerator();


    bool IList.IsReadOnly => false;

    bool IList.IsFixedSize => true;

    int ICollection.Count => _items.Length;

    object ICollection.SyncRoot => ((ICollection)_items).SyncRoot;

    bool ICollection.IsSynchronized => false;

    object IList.this[int index]
    {
      get
      {
        return _items[index];
      }

      set
      {
        // Replacing the element at the selected index changes SelectedItem without a
        // SelectionChanged notification.
        _items[index] = (T)value;
      }
    }

    int IList.Add(object value)
    {
      throw new NotSupportedException();
    }

    bool IList.Contains(object value) => _items.Any(x => x.Equals(value));

    void IList.Clear()
    {
      throw new NotSupportedException();
    }

    public int IndexOf(object value) => Array.FindIndex(_items, x => x.Equals(value));

    void IList.Insert(int index, object value)
    {
      throw new NotSupportedException();
    }

    void IList.Remove(object value)
    {
      throw new NotSupportedException();
    }

    void IList.RemoveAt(int index)
    {
      throw new NotSupportedException();
    }

    void ICollection.CopyTo(Array array, int index) => _items.CopyTo(array, index);

    #endregion
  }
}
