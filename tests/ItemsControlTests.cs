using System;
using System.Collections.Generic;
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

        static object[] DataContexts(IEnumerable<GameObject> views) => views.Select(x => x.GetComponent<ItemView>().DataContext).ToArray();

        [Fact]
        public void ShowsOneViewPerItemOfTheBoundList()
        {
            var items = new List<string> { "a", "b", "c" };
            int changed = 0;
            _control.ItemsSourceChanged.Subscribe(_ => changed++);

            _control.DataContext = items;

            Assert.Equal(items, DataContexts(_control.Items));
            Assert.All(_control.Items, x => Assert.Same(_container.transform, x.transform.parent));
            Assert.Equal(1, changed);
        }
    }
}
