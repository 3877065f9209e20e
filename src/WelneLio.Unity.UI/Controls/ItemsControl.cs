/*
 * Shows one view per element of an IList data context and keeps those views in step with the list.
 * Setting the list detaches from the previous one, rebuilds every view, and then subscribes to the
 * new list's change notifications and, if it has them, selection changes. Change events are posted
 * through the synchronization context and turned into add, remove, replace or rebuild calls on
 * ItemViewHolder, which creates views through CreateViewInternal. The prefab for each item is
 * chosen by its runtime type. The recycling mode decides after each change whether unused views
 * are trimmed.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive.Subjects;
using SystemAsync;
using WelneLio.Support.Unity;
using UnityEngine;
using UniRx.Triggers;
using WelneLio.Inventories;

namespace WelneLio.UI.Controls
{
    public class ItemsControl : CommonPanel, IContentFactory, IEditorContentFactory, IReusableView
    {
        [SerializeField]
        protected GameObject _itemsContainer = null;
        [SerializeField]
        protected GameObject _itemPrefab = null;
        [SerializeField]
        protected GameObject[] _itemPrefabs = null;
        /// <summary>
        /// Read by CanClearItems after every source change and collection event to decide whether
        /// TrimExcess runs.
        /// </summary>
        [SerializeField]
        ItemRecyclingMode _itemRecyclingMode = ItemRecyclingMode.Recycling;
        /// <summary>
        /// Only affects how a Reset collection event is handled.
        /// </summary>
        [SerializeField]
        CollectionResetMode _collectionResetMode = CollectionResetMode.ResetAll;

        /// <summary>
        /// Fires once for each full rebuild in OnItemsChanged, not for incremental add or remove
        /// events.
        /// </summary>
        Subject<Null> _itemsSourceChanged = new Subject<Null>();

        /// <summary>
        /// Sets up the serialized fields from code; the reset mode keeps its default, ResetAll.
        /// </summary>
        public static ItemsControl AddComponent(UnityEngine.GameObject target, GameObject itemsContainer, UnityEngine.GameObject itemPrefab = null, GameObject[] itemPrefabs = null, ItemRecyclingMode itemRecyclingMode = ItemRecyclingMode.Recycling)
        {
            var control = target.AddComponent<ItemsControl>();
            control._itemsContainer = itemsContainer;
            control._itemPrefab = itemPrefab;
            control._itemPrefabs = itemPrefabs;
            control._itemRecyclingMode = itemRecyclingMode;
            return control;
        }

        public GameObject ItemsContainer
        {
            set => _itemsContainer = value;
            get => _itemsContainer;
        }
        public GameObject ContentPrefab => _itemPrefab;
        public GameObject[] ContentPrefabs => _itemPrefabs;

        public IObservable<Null> ItemsSourceChanged => _itemsSourceChanged;

        void IEditorContentFactory.AddPrefab(GameObject prefab)
        {
            if (_itemPrefab == null)
                _itemPrefab = prefab;
            else
                _itemPrefabs = (_itemPrefabs ?? Array.Empty<GameObject>()).Concat(new[] { prefab }).ToArray();
        }

        /// <summary>
        /// Drops the cached table so the next lookup rebuilds it from the new prefabs. Views
        /// already created are not rebuilt here.
        /// </summary>
        public void ReplacePrefabs(GameObject prefab = null, GameObject[] prefabs = null)
        {
            _itemPrefab = prefab;
            _itemPrefabs = prefabs;
            _prefabTable = null;
        }

        Dictionary<string, GameObject> _prefabTable;
        Dictionary<string, GameObject> PrefabTable => _prefabTable ?? (_prefabTable = this.CreatePrefabTables());

        ItemViewHolder _viewHolder;
        /// <summary>
        /// Created on first use with CreateViewInternal as its factory, so every new item view goes
        /// through the prefab lookup below.
        /// </summary>
        protected ItemViewHolder ViewHolder => _viewHolder ?? (_viewHolder = new ItemViewHolder(CreateViewInternal));

        // Visual State から、Source で設定したものは IView の集合として見える
        public IEnumerable<GameObject> Items => ViewHolder.Views;

        // Reactive かどうか判断できるので、こちらは public にする
        System.Collections.IList _itemsSource;
        public System.Collections.IList ItemsSource => _itemsSource;

        IDisposable _selectionChangedSubscription;
        System.Collections.Specialized.INotifyCollectionChanged _itemsSourceAsNotifyCollectionChanged;
        /// <summary>
        /// Re-assigning the same reference rebuilds the views directly through
        /// SetItemsSourceInternal, while a different value goes to the base setter. A non-null
        /// value that is not an IList makes the cast throw InvalidCastException.
        /// </summary>
        public override object DataContext
        {
            get { return base.DataContext; }
            set
            {
                if (DataContext == value)
                    SetItemsSourceInternal((System.Collections.IList)value);
                else
                    base.DataContext = value;
            }
        }

        /// <summary>
        /// Non-list data throws InvalidCastException at the cast.
        /// </summary>
        protected override void SetData(object data) => SetItemsSourceInternal((System.Collections.IList)data);
        /// <summary>
        /// The old collection is unhooked before the field is replaced, so its late events cannot
        /// touch the new views. Views are rebuilt before the new collection is hooked, so no change
        /// event runs against a half-built list.
        /// </summary>
        void SetItemsSourceInternal(System.Collections.IList value)
        {
            // Old
            if (_itemsSourceAsNotifyCollectionChanged != null)
            {
                _itemsSourceAsNotifyCollectionChanged.CollectionChanged -= Items_CollectionChanged;
            }

            // SelectionChanged
            _selectionChangedSubscription?.Dispose();

            // Body
            _itemsSource = value;

            // 描画
            OnItemsChanged();

            // New
            _itemsSourceAsNotifyCollectionChanged = value as INotifyCollectionChanged;
            if (_itemsSourceAsNotifyCollectionChanged != null)
            {
                _itemsSourceAsNotifyCollectionChanged.CollectionChanged += Items_CollectionChanged;
            }

            if (_itemsSource is ISelectableCollection sc)
            {
                _selectionChangedSubscription = sc.SelectionChanged.Subscribe(x => OnSelectionChanged(sc, x));
            }

            // In Clear mode, or in ClearWhenEmpty mode with a null or empty list, spare pooled
            // views are trimmed after the rebuild.
            if (CanClearItems)
            {
                ViewHolder.TrimExcess();
            }
        }

        /// <summary>
        /// CollectionChanged can come from any thread, so the view work is routed through
        /// SynchronizationContext.PostIfNotCurrent.
        /// </summary>
        void Items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            SynchronizationContext.PostIfNotCurrent(() => OnItems_CollectionChanged(e));
        }

        void OnItems_CollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                    {
                        this.AddItemViews(e.NewItems);
                    }
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    if (e.OldItems != null)
                    {
                        this.RemoveItemViews(e.OldItems);
                    }
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    // An in-place replace happens only when the first new item is IIdentifiable.
                    // ReplaceItemViews then casts every new item to IIdentifiable, so all of them
                    // must implement it.
                    if (e.NewItems != null && e.NewItems.Count > 0 && e.NewItems[0] is IIdentifiable)
                    {
                        this.ReplaceItemViews(e.NewItems);
                    }
                    else
                    {
                        // Falls back to clearing and recreating views for the whole source, not
                        // just the replaced items.
                        this.ClearItemViews();
                        AddItemViews(_itemsSource);
                    }
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    switch(_collectionResetMode)
                    {
                        case CollectionResetMode.ResetAll:
                            this.ClearItemViews();
                            AddItemViews(_itemsSource);
                            break;
                        // Lets the view holder keep views whose data is unchanged. OnItemsUpdated
                        // is called here because AddItemViews, which normally calls it, is
                        // skipped.
                        case CollectionResetMode.ResetIfDataContextChanged:
                            // ItemsView は再利用したい
                            ViewHolder.ResetIfDataContextChanged(_itemsSource);
                            OnItemsUpdated();
                            break;
                    }
                    break;
                // Moves are not applied in place; every view is recreated in the new order.
                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                    this.ClearItemViews();
                    AddItemViews(_itemsSource);
                    break;
            }

            if (CanClearItems)
            {
                ViewHolder.TrimExcess();
            }
        }

        /// <summary>
        /// Matches each view's DataContext against SelectedItem by reference; the index argument is
        /// not used. A view that should be on is switched on during the loop. Switching off waits
        /// until after the loop, and if several views are wrongly on, only the last one found is
        /// switched off.
        /// </summary>
        void OnSelectionChanged(ISelectableCollection selectableCollection, int? selectedIndex)
        {
            IToggleContent toChange = null;

            foreach (var item in Items)
            {
                var content = item.GetComponent<IToggleContent>();
                if (content != null)
                {
                    var itemSrc = item.GetComponent<IBindingTarget>();
                    var isOn = selectableCollection.SelectedItem == itemSrc.DataContext;
                    if (isOn != content.IsOn)
                    {
                        if (isOn)
                            content.IsOn = true;
                        else
                            toChange = content;
                    }
                }
            }

            // IsOn is read again because switching the other toggle on may already have changed
            // it.
            if (toChange != null && toChange.IsOn)
            {
                toChange.IsOn = false;
            }
        }

        /// <summary>
        /// Clear always trims, and ClearWhenEmpty trims only for a null or empty list. Recycling
        /// and any unknown value never trim.
        /// </summary>
        bool CanClearItems
        {
            get
            {
                switch (_itemRecyclingMode)
                {
                    case ItemRecyclingMode.Clear:
                        return true;
                    case ItemRecyclingMode.ClearWhenEmpty:
                        return (_itemsSource == null || _itemsSource.Count == 0);
                    case ItemRecyclingMode.Recycling:
                        return false;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// A full rebuild. Views are cleared even when the new source is null, so a null list
        /// leaves no views, and the event fires in both cases.
        /// </summary>
        protected virtual void OnItemsChanged()
        {
            ClearItemViews();
            if (_itemsSource != null)
            {
                AddItemViews(_itemsSource);
            }

            _itemsSourceChanged.OnNext(null);
        }

        /// <summary>
        /// OnItemsUpdated runs once per batch rather than once per item.
        /// </summary>
        void AddItemViews(System.Collections.IList items)
        {
            foreach (var item in items)
            {
                this.OnItemAdded(item);
            }
            OnItemsUpdated();
        }
        void RemoveItemViews(System.Collections.IList items)
        {
            foreach (var item in items)
            {
                this.OnItemRemoved(item);
            }
            OnItemsUpdated();
        }
        void ReplaceItemViews(System.Collections.IList items)
        {
            foreach (var item in items.Cast<IIdentifiable>())
            {
                this.OnItemReplaced(item);
            }
            OnItemsUpdated();
        }
        /// <summary>
        /// Null data gives no view. The new view is placed at the container's origin with unit
        /// scale, then its toggle is set from the current selection. This way a view created after
        /// a selection change still shows the right state.
        /// </summary>
        protected virtual GameObject CreateViewInternal(object dataContext)
        {
            if (dataContext == null)
                return null;
            var prefab = FindPrefab(dataContext.GetType()) ?? ContentPrefab;

            var obj = prefab.Create(ItemsContainer);
            var transform = obj.transform;
            transform.localPosition = UnityEngine.Vector3.zero;
            transform.localScale = UnityEngine.Vector3.one;

            OnViewCreated(obj);

            if (_itemsSource is ISelectableCollection sc)
            {
                var toggle = obj.GetComponent<IToggleContent>();
                if (toggle != null)
                {
                    toggle.IsOn = sc.SelectedItem == dataContext;
                }
            }

            return obj;
        }

        /// <summary>
        /// Given a table entry "Base" and an item of class Derived : Base, the lookup of "Derived"
        /// misses and the method recurses with Base, which hits. Value types, and classes deriving
        /// straight from object, stop after a single lookup.
        /// </summary>
        GameObject FindPrefab(Type dcType)
        {
            if (PrefabTable == null)
                return null;

            var typeName = dcType.Name;
            GameObject prefab = null;
            if (PrefabTable.TryGetValue(typeName, out prefab))
                return prefab;

            if (dcType.IsValueType)
                return null;

            var baseType = dcType.BaseType;
            if (baseType == typeof(object))
                return null;

            return FindPrefab(baseType);
        }

        protected virtual void OnViewCreated(GameObject view)
        {
        }
        protected virtual void OnItemsUpdated()
        {
        }
        /// <summary>
        /// The default hooks forward to the view holder; overrides that skip base leave the holder
        /// out of step with the list.
        /// </summary>
        protected virtual void OnItemAdded(object item)
        {
            ViewHolder.Enable(item);
        }
        protected virtual void OnItemRemoved(object item)
        {
            ViewHolder.Disable(item);
        }
        protected virtual void OnItemReplaced(IIdentifiable item)
        {
            ViewHolder.Replace(item);
        }
        protected virtual void ClearItemViews()
        {
            ViewHolder.Clear();
        }
        /// <summary>
        /// When DataContext is already null, the setter calls SetItemsSourceInternal(null), which
        /// unhooks collection and selection listeners and clears the views before base teardown.
        /// </summary>
        protected override void OnDestroyInternal()
        {
            DataContext = null;

            base.OnDestroyInternal();
        }
        /// <summary>
        /// Forwards Reset to each item view that implements IReusableView; item views without it
        /// are skipped.
        /// </summary>
        public void Reset()
        {
            foreach (var x in Items.Select(x => x.GetComponent<IReusableView>()).Where(x => x != null))
            {
                x.Reset();
            }
        }
    }
}
