/*
 * Tests for SelectableCollection, a read-only list that holds a selected index and item and
 * reports selection changes through SelectionChanged. It selects its first item unless asked not
 * to or unless it is empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Xunit;

namespace WelneLio.UI.Tests
{
    public class SelectableCollectionTests
    {
        [Fact]
        public void SelectsTheFirstItemAndSendsOnlyChanges()
        {
            var items = new SelectableCollection<string>(new[] { "a", "b", "c" });
            var changes = new List<int?>();
            items.SelectionChanged.Subscribe(changes.Add);
            Assert.Equal((0, "a"), (items.SelectedIndex, items.SelectedItem));

            // Only real changes are sent: index 2 set twice is sent once, and the initial
            // selection of 0 is never sent.
            items.SelectedIndex = 2;
            items.SelectedIndex = 2;
            ((ISelectableCollection)items).SelectedItem = "b";

            Assert.Equal(new int?[] { 2, 1 }, changes);
            Assert.Equal("b", items.SelectedItem);

            ((ISelectableCollection)items).SelectedItem = "z";
            Assert.Equal((null, null), (items.SelectedIndex, items.SelectedItem));
        }

        [Fact]
        public void NothingIsSelectedWhenAskedOrEmpty()
        {
            Assert.Null(new SelectableCollection<string>(new[] { "a" }, initialSelected: false).SelectedIndex);
            // An empty list has nothing to select, so SelectedIndex is null.
            Assert.Null(new SelectableCollection<string>(new string[0]).SelectedIndex);
        }

        [Fact]
        public void IsAReadOnlyList()
        {
            IList items = new SelectableCollection<string>(new[] { "a", "b" });

            Assert.Equal((2, "b", 1, true), (items.Count, items[1], items.IndexOf("b"), items.Contains("a")));
            Assert.Equal(-1, items.IndexOf("z"));
            // Every IList mutator throws NotSupportedException.
            Assert.Throws<NotSupportedException>(() => items.Add("c"));
            Assert.Throws<NotSupportedException>(() => items.Insert(0, "c"));
            Assert.Throws<NotSupportedException>(() => items.Remove("a"));
            Assert.Throws<NotSupportedException>(() => items.RemoveAt(0));
            Assert.Throws<NotSupportedException>(() => items.Clear());
        }
    }
}
