/*
 * Tests for ContentControl, CommonView's button events, and the subscription and binding helpers.
 * Pointer calls the down or up handlers on a target object directly. NewContentControl builds a
 * content control from serialized fields set as the scene loader sets them, with ItemView as the
 * default prefab and ItemViewOfItem for Item data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using WelneLio.UI.Controls;
using Xunit;

namespace WelneLio.UI.Tests
{
    public class ViewTests : SceneTest
    {
        /// <summary>
        /// Each pointer handler on the object is called with the same event data. Down and up are
        /// separate calls, so a test can hold between them.
        /// </summary>
        static void Pointer(GameObject target, bool down, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            var data = new PointerEventData { button = button };
            if (down)
                foreach (var handler in target.GetComponents<IPointerDownHandler>())
                    handler.OnPointerDown(data);
            else
                foreach (var handler in target.GetComponents<IPointerUpHandler>())
                    handler.OnPointerUp(data);
        }

        /// <summary>
        /// The typed table holds one prefab, so Item data shows in ItemViewOfItem and anything else
        /// shows in ItemView.
        /// </summary>
        ContentControl NewContentControl(GameObject container)
        {
            var control = new GameObject("Content").AddComponent<ContentControl>();
            SetField(control, "_contentContainer", container);
            SetField(control, "_contentPrefab", Prefab<ItemView>());
            SetField(control, "_contentPrefabs", new[] { Prefab<ItemViewOfItem>() });
            return control;
        }

        [Fact]
        public void ContentControlShowsItsDataContextAndSendsTheContentsEvents()
        {
            var container = new GameObject("Container");
            var control = NewContentControl(container);
            var clicks = new List<object>();
            control.Click.Subscribe(x => clicks.Add(x.Sender));

            var item = new Item("a");
            control.DataContext = item;
            var first = control.Content;
            // The content is made from the typed prefab and placed under the container.
            Assert.Same(item, first.GetComponent<ItemViewOfItem>().DataContext);
            Assert.Same(container.transform, first.transform.parent);

            control.DataContext = "b";
            // Switching to data of another type destroys the old content and makes a new one.
            Assert.True(first == null);
            Assert.Equal("b", control.Content.GetComponent<ItemView>().DataContext);

            // Invoking onClick acts as a click, and the control's Click event carries the
            // content's ItemView as sender.
            control.Content.GetComponent<Button>().onClick.Invoke();
            Assert.Equal(new object[] { control.Content.GetComponent<ItemView>() }, clicks);

            // Null data leaves no content and no children in the container.
            control.DataContext = null;
            Assert.Null(control.Content);
            Assert.Equal(0, container.transform.childCount);
        }

        [Fact]
        public void AnEditorAddsPrefabsAfterTheFirstToAContentControlWithoutPrefabs()
        {
            var control = new GameObject("Content").AddComponent<ContentControl>();
            SetField(control, "_contentContainer", new GameObject("Container"));
            ((IEditorContentFactory)control).AddPrefab(Prefab<ItemView>());
            ((IEditorContentFactory)control).AddPrefab(Prefab<ItemViewOfItem>());

            control.DataContext = new Item("a");

            Assert.NotNull(control.Content.GetComponent<ItemViewOfItem>());
        }

        [Fact]
        public void TrySetDatacontextSetsOnlyWhenTheComparerSaysItDiffers()
        {
            var control = NewContentControl(new GameObject("Container"));
            control.DataContext = "abc";

            // The comparer finds "ABC" equal to "abc", so nothing is set and false is returned.
            Assert.False(control.TrySetDatacontext("ABC", StringComparer.OrdinalIgnoreCase));
            Assert.Equal("abc", control.DataContext);
            Assert.True(control.TrySetDatacontext("xyz", StringComparer.OrdinalIgnoreCase));
            Assert.Equal("xyz", control.DataContext);
        }

        [Fact]
        public void CommonViewSendsTheEventsOfItsButton()
        {
            var go = new GameObject("View");
            go.AddComponent<Button>();
            var view = go.AddComponent<ItemView>();
            var events = new List<string>();
            view.Press.Subscribe(pressed => events.Add(pressed ? "down" : "up"));
            view.Click.Subscribe(_ => events.Add("click"));
            view.ShortClick.Subscribe(_ => events.Add("short"));

            Pointer(go, true);
            // A right-button down is ignored, so only one down is recorded.
            Pointer(go, true, PointerEventData.InputButton.Right);
            Pointer(go, false);
            go.GetComponent<Button>().onClick.Invoke();

            // Press sends true on down and false on up; onClick then sends both Click and
            // ShortClick.
            Assert.Equal(new[] { "down", "up", "click", "short" }, events);

            // A disabled view sends none of these events.
            view.IsEnabled = false;
            Pointer(go, true);
            Pointer(go, false);
            go.GetComponent<Button>().onClick.Invoke();
            Assert.Equal(4, events.Count);

            // Setting IsVisible to false deactivates the GameObject.
            view.IsVisible = false;
            Assert.False(go.activeSelf);
        }

        [Fact]
        public void ALongPressIsAHoldOnTheMainThreadAndItsClickNoShortClick()
        {
            var go = new GameObject("View");
            go.AddComponent<Button>();
            ItemView view = null;
            // The view is added under the main-thread context, so its hold is reported on the
            // thread stepping frames.
            OnMainThread(() => view = go.AddComponent<ItemView>());
            // A short hold time lets the hold fire within a few stepped frames.
            SetField(view, "_holdSeconds", 0.05f);
            int holds = 0, clicks = 0, shortClicks = 0;
            Thread holdThread = null;
            view.Hold.Subscribe(_ =>
            {
                holdThread = Thread.CurrentThread;
                holds++;
            });
            view.Click.Subscribe(_ => clicks++);
            view.ShortClick.Subscribe(_ => shortClicks++);

            Pointer(go, true);
            WaitFor(() =>
            {
                EngineLoop.RunFrame();
                return holds > 0;
            });
            Pointer(go, false);
            go.GetComponent<Button>().onClick.Invoke();

            // Once a hold has fired, the following click still sends Click but no ShortClick.
            Assert.Equal((1, 1, 0), (holds, clicks, shortClicks));
            Assert.Same(Thread.CurrentThread, holdThread);
        }

        [Fact]
        public void SubscribeHelpersHandOnTheItem()
        {
            var source = new Subject<ItemEventPattern>();
            var items = new List<string>();
            // The typed overload hands each pattern's item, cast to string, to the action.
            source.Subscribe<string>(items.Add);

            source.OnNext(new ItemEventPattern(this, "a"));

            Assert.Equal(new[] { "a" }, items);
        }

        [Fact]
        public void BindingHelpersBindShowAndClearViews()
        {
            var views = new List<ItemView>();
            // CreateListView makes one view per item from the factory and binds each view to its
            // item.
            views.CreateListView(new[] { "a", "b" }, () => new GameObject("V").AddComponent<ItemView>());
            Assert.Equal(new[] { "a", "b" }, views.Select(x => x.DataContext));

            var view = views[0];
            // Disable hides the view and clears its DataContext; Rebinds then reads 1, and 2 after
            // Enable.
            view.gameObject.Disable();
            Assert.Equal((false, null, 1), (view.IsVisible, view.DataContext, view.Rebinds));

            // Enable shows the view and binds it to the given value.
            view.gameObject.Enable("c");
            Assert.Equal((true, "c", 2), (view.IsVisible, view.DataContext, view.Rebinds));

            var child = new GameObject("Child");
            child.transform.SetParent(view.transform, false);
            child.SetActive(false);
            child.AddComponent<ItemView>().DataContext = "d";
            // The recursive clear also reaches the inactive child.
            view.gameObject.ClearDataContextRecursive();
            Assert.Null(view.DataContext);
            Assert.Null(child.GetComponent<ItemView>().DataContext);
        }
    }
}
