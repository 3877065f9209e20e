/*
 * Pairs a list item with a flag saying whether it goes above the next visible item (true) or below
 * the previous one (false or null).
 */
namespace WelneLio.UI.Controls {
    public readonly struct VirtualizingItemInfo {
        public readonly VirtualizingListItem Item;
        public readonly bool? IsFrontIndex;

        public VirtualizingItemInfo(VirtualizingListItem item, bool? isFrontIndex = null) {
            this.Item = item;
            this.IsFrontIndex = isFrontIndex;
        }
    }
}
