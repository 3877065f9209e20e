/*
 * Keeps the views of the items on display in display order, together with views hidden for reuse,
 * which are keyed by the runtime type of the item they last showed. Enable takes the most recently
 * hidden view of a matching type, or else asks the factory for one. Disable and Clear move entries
 * from shown to hidden. Replace and Rebind put a new item on an existing view in place.
 * ResetIfDataContextChanged reconciles the shown list with a new item list by position, and
 * TrimExcess destroys the hidden views.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using WelneLio.Inventories;

namespace WelneLio.UI.Controls
{
    /// <summary>
    /// 表示中のアイテムの View と、再利用のために隠した View を保持する
    /// </summary>
    public class ItemViewHolder
    {
        readonly Func<object, GameObject> _createView;
        /// <summary>
        /// The index in this list is the position that ResetIfDataContextChanged compares against.
        /// With duplicate items, Disable and lookup act on the first match.
        /// </summary>
        readonly List<(object Item, GameObject View)> _shown = new List<(object Item, GameObject View)>();
        readonly List<(Type ItemType, GameObject View)> _hidden = new List<(Type ItemType, GameObject View)>();

        public ItemViewHolder(Func<object, GameObject> createView)
        {
            _createView = createView;
        }

        public IEnumerable<GameObject> Views => _shown.Select(x => x.View);

        public GameObject Enable(object item)
        {
            // A null item never reuses a view, because hidden views of null items have a null
            // type. The View != null check skips views destroyed elsewhere, but those entries stay
            // in the hidden list until TrimExcess.
            var index = item == null ? -1 : _hidden.FindLastIndex(x => x.ItemType == item.GetType() && x.View != null);
            GameObject view;
            if (index >= 0)
            {
                view = _hidden[index].View;
                _hidden.RemoveAt(index);
            }
            else
            {
                view = _createView(item);
                // When the factory gives no view, nothing is recorded, and the caller gets null.
                if (view == null)
                    return null;
            }

            _shown.Add((item, view));
            view.Enable(item);
            return view;
        }

        public void Disable(object item)
        {
            var index = _shown.FindIndex(x => Equals(x.Item, item));
            if (index >= 0)
                DisableAt(index);
        }

        void DisableAt(int index)
        {
            var shown = _shown[index];
            _shown.RemoveAt(index);
            shown.View.Disable();
            _hidden.Add((shown.Item?.GetType(), shown.View));
        }

        public void Replace(IIdentifiable item)
        {
            // The first shown item with the same Id gets the new item. The argument itself must
            // not be null, since its Id is read.
            var index = _shown.FindIndex(x => x.Item is IIdentifiable identifiable && identifiable.Id == item.Id);
            if (index >= 0)
                Rebind(index, item);
        }

        void Rebind(int index, object item)
        {
            var view = _shown[index].View;
            _shown[index] = (item, view);
            view.Enable(item);
        }

        public void Clear()
        {
            while (_shown.Count > 0)
            {
                // Removing from the end keeps the remaining indices valid.
                DisableAt(_shown.Count - 1);
            }
        }

        /// <summary>
        /// 再利用のために隠した View を破棄する
        /// </summary>
        public void TrimExcess()
        {
            foreach (var hidden in _hidden)
            {
                UnityEngine.Object.Destroy(hidden.View);
            }
            _hidden.Clear();
        }

        /// <summary>
        /// View は再利用し、その位置のアイテムと DataContext が違うものだけ設定し直す
        /// createView が View を返さないアイテムは位置に数えず、null には (Enable と同じく) 表示中の View を引き継がせない
        /// </summary>
        public void ResetIfDataContextChanged(IList items)
        {
            // Here index walks the shown list while i walks items. Take shown [A,B,C] and items
            // [A,X,null,C]. A matches, so index becomes 1. B's view is rebound to X, so index
            // becomes 2. Null is skipped. C matches the shown entry at 2, so index becomes 3, and
            // nothing is trimmed.
            var index = 0;
            for (var i = 0; i < items.Count; i++)
            {
                if (index >= _shown.Count)
                {
                    if (Enable(items[i]) != null)
                        index++;
                }
                else if (Equals(_shown[index].Item, items[i]))
                {
                    index++;
                }
                else if (items[i] != null)
                {
                    Rebind(index++, items[i]);
                }
            }

            // Shown entries past the last matched position are hidden, last first.
            while (_shown.Count > index)
            {
                DisableAt(_shown.Count - 1);
            }
        }

        public GameObject GetViewByViewModel(object item)
        {
            // When no entry matches, the default tuple's View is null.
            return _shown.FirstOrDefault(x => Equals(x.Item, item)).View;
        }
    }
}
