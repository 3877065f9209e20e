/*
 * Immutable pair of an item and its index, both set once by the constructor.
 */
namespace GeneratedCommon.Common
{
    public readonly struct IndexedItem<T>
    {
        public IndexedItem(T item, int index)
        {
            Item = item;
            Index = index;
        }

        public T Item { get; }
        public int Index { get; }
    }
}
