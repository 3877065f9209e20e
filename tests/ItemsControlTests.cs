/*
 * Tests for ItemsControl, which shows one view per item of a list bound through DataContext. The
 * constructor makes a control that places views under _container from a single ItemView prefab,
 * then steps one frame. Views and DataContexts read the control's current views. The tests cover
 * prefab choice by item type, collection change events, the two reset modes, the recycling modes,
 * selection and prefab-table errors.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using UnityEngine;
using WelneLio.UI.Controls;
using Xunit;

namespace WelneLio.UI.Tests
{
    public class ItemsControlTests : SceneTest
    {
        readonly GameObject _container = new GameObject("Items");
        readonly GameObject _prefab;
        readonly ItemsControl _control;

        public ItemsControlTests()
        {
            _prefab = Prefab<ItemView>();
            _control = ItemsControl.AddComponent(new GameObject("List"), _container, _prefab);
            EngineLoop.RunFrame();
        }

        /// <summary>
        /// Each read takes the control's current items, so an array saved earlier can be compared
        /// with a later one to see whether the views were kept.
        /// </summary>
        ItemView[] Views => _control.Items.Select(x => x.GetComponent<ItemView>()).ToArray();
        object[] DataContexts => Views.Select(x => x.DataContext).ToArray();

        /// <summary>
        /// Replaces the whole contents and raises one Reset event, so the control sees a new set of
        /// items at once.
        /// </summary>
        class ResettableList<T> : ObservableCollection<T>
        {
            public void ResetTo(params T[] items)
            {
                // Items is the inner list and changes to it raise no events, so only the Reset
                // below reaches the control.
                Items.Clear();
                foreach (var item in items)
                    Items.Add(item);
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        [Fact]
        public void ShowsOneViewPerItemOfTheBoundList()
        {
            var items = new List<string> { "a", "b", "c" };
            int changed = 0;
            _control.ItemsSourceChanged.Subscribe(_ => changed++);

            // Assigning a list raises ItemsSourceChanged once.
            _control.DataContext = items;

            Assert.Equal(items, DataContexts);
            Assert.All(_control.Items, x => Assert.Same(_container.transform, x.transform.parent));
            Assert.Equal(1, changed);

            items.Add("d");
            // List<T> raises no change events, so reassigning the same instance is how the control
            // sees "d". It still counts as a source change and rebuilds the list to four views.
            _control.DataContext = items;
            Assert.Equal(items, DataContexts);
            Assert.Equal(2, changed);
        }

        [Fact]
        public void TakesThePrefabOfTheItemTypeOrOfABaseTypeElseContentPrefab()
        {
            // The second argument holds prefabs matched by the data type their view declares
            // through IDataContextType; the first prefab serves any other item.
            _control.ReplacePrefabs(_prefab, new[] { Prefab<ItemViewOfItem>() });

            _control.DataContext = new List<object> { new Item("a"), new SpecialItem("b"), "c" };

            // SpecialItem gets the Item prefab through its base type, and the string falls back to
            // the content prefab.
            Assert.Equal(new[] { typeof(ItemViewOfItem), typeof(ItemViewOfItem), typeof(ItemView) }, Views.Select(x => x.GetType()));
        }

        [Fact]
        public void AnEditorAddsPrefabsAfterTheFirstToAControlWithoutPrefabs()
        {
            ((IEditorContentFactory)_control).AddPrefab(Prefab<ItemViewOfItem>());

            _control.DataContext = new List<object> { new Item("a"), "b" };

            Assert.Equal(new[] { typeof(ItemViewOfItem), typeof(ItemView) }, Views.Select(x => x.GetType()));
        }

        [Fact]
        public void FollowsAddAndRemoveOfTheSource()
        {
            var items = new ObservableCollection<string> { "a", "b" };
            _control.DataContext = items;

            items.Add("c");
            items.Remove("a");

            // Add and Remove events update the views in place.
            Assert.Equal(new[] { "b", "c" }, DataContexts);
        }

        [Fact]
        public void ReplaceOfAnIdentifiableItemRebindsOnlyItsView()
        {
            var items = new ObservableCollection<Entry> { new Entry("1"), new Entry("2") };
            _control.DataContext = items;
            var views = Views;

            // The new Entry has the same Id as the old one, so the same view objects stay. Only
            // the second view is rebound, which gives Rebinds of 1 and 2.
            items[1] = new Entry("2");

            Assert.Equal(views, Views);
            Assert.Same(items[1], views[1].DataContext);
            Assert.Equal(new[] { 1, 2 }, views.Select(x => x.Rebinds));
        }

        [Fact]
        public void OtherReplaceAndMoveRebuildAllViews()
        {
            var items = new ObservableCollection<string> { "a", "b", "c" };
            _control.DataContext = items;

            // Replacing a string item rebinds every view, not only the replaced one.
            items[1] = "x";
            Assert.Equal(new[] { "a", "x", "c" }, DataContexts);
            Assert.All(Views, x => Assert.True(x.Rebinds >= 3));

            // Move also rebuilds the views, giving x, c, a.
            items.Move(0, 2);
            Assert.Equal(new[] { "x", "c", "a" }, DataContexts);
        }

        [Fact]
        public void ResetRebuildsUnderResetAll()
        {
            var items = new ResettableList<string> { "a", "b" };
            _control.DataContext = items;

            items.ResetTo("a", "x", "y");

            Assert.Equal(new[] { "a", "x", "y" }, DataContexts);
            // Under the default reset mode, the view showing "a" reports three binds even though
            // its item did not change.
            Assert.Equal(3, Views.First(x => (string)x.DataContext == "a").Rebinds);
        }

        [Fact]
        public void ResetKeepsTheViewsAndRebindsOnlyTheChangedUnderResetIfDataContextChanged()
        {
            // Sets the serialized field as the scene loader would, switching the reset mode before
            // any data is bound.
            SetField(_control, "_collectionResetMode", CollectionResetMode.ResetIfDataContextChanged);
            var items = new ResettableList<string> { "a", "b", "c" };
            _control.DataContext = items;
            var views = Views;

            // The view for "a" keeps its binding and the second view rebinds from "b" to "x". The
            // third view, left without an item, is rebound and hidden, which gives 1, 2, 2.
            items.ResetTo("a", "x");

            Assert.Equal(new[] { "a", "x" }, DataContexts);
            Assert.Equal(views.Take(2), Views);
            Assert.Equal(new[] { 1, 2, 2 }, views.Select(x => x.Rebinds));
            Assert.False(views[2].gameObject.activeSelf);

            // Growing the list again after shrinking brings it back to three items.
            items.ResetTo("a", "x", "y");
            Assert.Equal(new[] { "a", "x", "y" }, DataContexts);
        }

        [Fact]
        public void ResetIfDataContextChangedGivesANullItemNoViewAndKeepsTheOthersInPlace()
        {
            SetField(_control, "_collectionResetMode", CollectionResetMode.ResetIfDataContextChanged);
            var items = new ResettableList<string> { "a" };
            _control.DataContext = items;

            // The null item gets no view, and the later items keep theirs; resetting again to the
            // same items rebinds nothing.
            items.ResetTo("a", null, "b");
            var views = Views;
            items.ResetTo("a", null, "b");

            Assert.Equal(new[] { "a", "b" }, DataContexts);
            Assert.Equal(views, Views);
            Assert.Equal(new[] { 1, 1 }, views.Select(x => x.Rebinds));
        }

        class PlaceholderItemsControl : ItemsControl
        {
            /// <summary>
            /// Giving null items an empty-string data context makes the base class create a view
            /// for them too.
            /// </summary>
            protected override GameObject CreateViewInternal(object dataContext) => base.CreateViewInternal(dataContext ?? "");
        }

        [Fact]
        public void AViewMadeForANullItemIsHiddenAndKeptLikeAnyOther()
        {
            var control = new GameObject("Placeholders").AddComponent<PlaceholderItemsControl>();
            // These fields are set directly because this control is made with AddComponent rather
            // than with the factory used in the constructor.
            SetField(control, "_itemsContainer", _container);
            SetField(control, "_itemPrefab", _prefab);
            control.DataContext = new List<string> { "a", null };
            var views = control.Items.ToArray();
            Assert.Equal(2, views.Length);

            // Binding an empty list empties Items, but under the default recycling mode the views
            // stay, inactive.
            control.DataContext = new List<string>();

            Assert.Empty(control.Items);
            Assert.All(views, x => Assert.False(x.activeSelf));
        }

        [Theory]
        [InlineData(ItemRecyclingMode.Recycling, false, false)]
        [InlineData(ItemRecyclingMode.ClearWhenEmpty, false, true)]
        [InlineData(ItemRecyclingMode.Clear, true, true)]
        public void RecyclingModeDecidesWhenTheHiddenViewsAreDestroyed(ItemRecyclingMode mode, bool destroyedWhenFewer, bool destroyedWhenEmpty)
        {
            // Going from three items to one leaves two views unused, and an empty list then leaves
            // all of them unused. Recycling keeps them hidden, ClearWhenEmpty destroys them only
            // once the list is empty, and Clear destroys them as soon as fewer are needed.
            SetField(_control, "_itemRecyclingMode", mode);
            _control.DataContext = new List<string> { "a", "b", "c" };
            var views = _control.Items.ToArray();

            _control.DataContext = new List<string> { "x" };
            Assert.Equal(views.Take(1), _control.Items);
            // A destroyed Unity object compares equal to null.
            Assert.Equal(destroyedWhenFewer, views[2] == null);
            if (!destroyedWhenFewer)
                Assert.False(views[2].activeSelf);

            _control.DataContext = new List<string>();
            Assert.Equal(destroyedWhenEmpty, views[0] == null);
        }

        [Fact]
        public void ReplacedPrefabsMakeTheNextViews()
        {
            _control.DataContext = new List<string> { "a" };

            // Replacing the prefabs leaves the existing view for "a" as it was; only views made
            // afterwards use OtherView.
            _control.ReplacePrefabs(Prefab<OtherView>());
            _control.DataContext = new List<string> { "a", "b", "c" };

            Assert.Equal(new[] { typeof(ItemView), typeof(OtherView), typeof(OtherView) }, Views.Select(x => x.GetType()));
        }

        [Fact]
        public void ResetResetsEachReusableItemView()
        {
            _control.DataContext = new List<string> { "a", "b" };

            // Reset calls Reset on each view that implements IReusableView.
            _control.Reset();

            Assert.All(Views, x => Assert.Equal(1, x.ResetCount));
        }

        [Fact]
        public void ToggleViewsFollowTheSelectedItem()
        {
            var items = new SelectableCollection<string>(new[] { "a", "b", "c" });
            _control.DataContext = items;
            // SelectableCollection selects its first item when created, so the first toggle view
            // starts on.
            Assert.Equal(new[] { true, false, false }, Views.Select(x => x.IsOn));

            // Changing SelectedIndex updates IsOn on each view that implements IToggleContent.
            items.SelectedIndex = 2;

            Assert.Equal(new[] { false, false, true }, Views.Select(x => x.IsOn));
        }

        [Fact]
        public void PrefabTablesRejectANullPrefabAndAPrefabWithoutDataContextType()
        {
            _control.ReplacePrefabs(_prefab, new GameObject[] { null });
            // The table error appears when a view is needed, at the DataContext assignment, and
            // not at ReplacePrefabs.
            Assert.Throws<InvalidOperationException>(() => _control.DataContext = new List<string> { "a" });

            // OtherView does not implement IDataContextType, so the table cannot tell which data
            // type it serves.
            _control.ReplacePrefabs(_prefab, new[] { Prefab<OtherView>() });
            var e = Assert.Throws<InvalidOperationException>(() => _control.DataContext = new List<string> { "b" });
            Assert.Contains("IDataContextType", e.Message);
        }
    }
}
