/*
 * Tests for framework element behavior: data-bag lookup up the parent chain, the submittable input
 * field's handling of queued key events, interval updates driven by the engine loop, and the
 * reporting of exceptions thrown by lifecycle overrides. Ticker and Faulty are small components
 * built for these tests. The timing tests poll with WaitFor and step frames by hand with
 * EngineLoop.RunFrame.
 */
using System;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using WelneLio.Timer;
using WelneLio.UI.Controls;
using Xunit;

namespace WelneLio.UI.Tests
{
    /// <summary>
    /// Counts ticks from interval updates and records the thread of the last tick, so tests can
    /// check that updates ran on the thread stepping frames.
    /// </summary>
    public class Ticker : TypedMonoBehaviour
    {
        public int Count;
        public Thread LastThread;
        public void Every(TimeSpan interval, bool throws = false) => AddIntervalUpdate(() =>
        {
            LastThread = Thread.CurrentThread;
            // Interlocked keeps the count exact if ticks and the test's reads happen on different
            // threads.
            Interlocked.Increment(ref Count);
            if (throws)
                throw new InvalidOperationException("tick failed");
        }, interval);
        /// <summary>
        /// The update returns Stop once the incremented count reaches stopAt. With stopAt 3, ticks
        /// 1 and 2 continue and tick 3 stops, so Count stays at 3.
        /// </summary>
        public void Until(int stopAt, TimeSpan interval) => SetInterval(() => Interlocked.Increment(ref Count) >= stopAt ? IntervalUpdateOptions.Stop : IntervalUpdateOptions.Continue, interval);
    }

    /// <summary>
    /// Each lifecycle override throws, so a test can check that all three failures reach the log.
    /// </summary>
    public class Faulty : FrameworkElement
    {
        protected override void AwakeInternal() => throw new InvalidOperationException("awake failed");
        protected override void StartInternal() => throw new InvalidOperationException("start failed");
        protected override void OnDestroyInternal() => throw new InvalidOperationException("destroy failed");
    }

    public class ElementTests : SceneTest
    {
        static readonly TimeSpan Interval = TimeSpan.FromMilliseconds(10);

        [Fact]
        public void DataBagValuesAreFoundFromBelowTheNearestFirstAndThroughTheRoot()
        {
            // Root is never parented to the others, so the "root" value must be found through the
            // root and not through the transform chain.
            IComposite root = new GameObject("Root").AddComponent<FrameworkRootElement>();
            var outer = new GameObject("Outer").AddComponent<FrameworkElement>();
            var inner = new GameObject("Inner").AddComponent<FrameworkElement>();
            IComposite child = new GameObject("Child").AddComponent<FrameworkElement>();
            // The chain built here is Outer, then Inner, then Child.
            inner.transform.SetParent(outer.transform, false);
            ((Component)child).transform.SetParent(inner.transform, false);

            ((IComposite)outer).SetDataBagValue("key", "outer");
            // The returned registration removes the inner value when it is disposed.
            var registration = ((IComposite)inner).SetDataBagValue("key", "inner");
            root.SetDataBagValue("root", "root");

            // The nearest ancestor's value wins over the outer one.
            Assert.Equal("inner", child.GetDataBagValue<string>("key"));
            Assert.Equal("root", child.GetDataBagValue<string>("root"));

            registration.Dispose();
            // With the inner value gone, lookup continues up to the outer element.
            Assert.Equal("outer", child.GetDataBagValue<string>("key"));
        }

        [Fact]
        public void SubmittableInputFieldTypesTheQueuedKeysAndSubmitsOnReturn()
        {
            var field = new GameObject("Field").AddComponent<SubmittableInputField>();
            int submitted = 0;
            field.Submitted.Subscribe(_ => submitted++);
            field.ActivateInputField();

            // All keys are queued before a single OnUpdateSelected call processes them in order.
            Event.Enqueue(new Event { type = EventType.KeyDown, character = 'a' });
            Event.Enqueue(new Event { type = EventType.KeyDown, character = 'b' });
            Event.Enqueue(new Event { type = EventType.KeyDown, keyCode = KeyCode.Return });
            Event.Enqueue(new Event { type = EventType.KeyDown, character = 'c' });
            field.OnUpdateSelected(new BaseEventData());

            // Return submits once and ends editing, so the 'c' queued after it is not typed and
            // the field has lost focus.
            Assert.Equal(("ab", 1, false), (field.text, submitted, field.isFocused));
        }

        [Theory]
        [InlineData(RuntimePlatform.LinuxPlayer, "x")]
        [InlineData(RuntimePlatform.Android, "xy")]
        public void AfterAMouseDownHalfOfAnEvenNumberOfKeyDownsAreDummiesButOnMobile(RuntimePlatform platform, string text)
        {
            var field = new GameObject("Field").AddComponent<SubmittableInputField>();
            field.ActivateInputField();
            // The platform is set for this test and restored in finally, because later tests
            // expect the default platform.
            Application.platform = platform;
            try
            {
                // After a mouse down, the desktop platform treats half of the two key downs as
                // dummies and types only "x"; Android types both.
                Event.Enqueue(new Event { type = EventType.MouseDown });
                Event.Enqueue(new Event { type = EventType.KeyDown, character = 'x' });
                Event.Enqueue(new Event { type = EventType.KeyDown, character = 'y' });
                field.OnUpdateSelected(new BaseEventData());
            }
            finally
            {
                Application.platform = RuntimePlatform.LinuxPlayer;
            }

            Assert.Equal(text, field.text);
        }

        [Fact]
        public void IntervalUpdatesRunAtOnceThenEachIntervalOnTheMainThreadUntilDestroyed()
        {
            var ticker = new GameObject("Ticker").AddComponent<Ticker>();

            // Starting the update under the main-thread context runs the first tick at once,
            // before any frame.
            OnMainThread(() => ticker.Every(Interval));
            Assert.Equal(1, ticker.Count);
            WaitFor(() =>
            {
                // Pending ticks run as frames are stepped, so the count grows while this loop
                // runs.
                EngineLoop.RunFrame();
                return ticker.Count >= 3;
            });
            // The ticks ran on the test thread, the one stepping frames.
            Assert.Same(Thread.CurrentThread, ticker.LastThread);
            UnityEngine.Object.Destroy(ticker.gameObject);
            int atDestroy = ticker.Count;
            // Ten intervals plus a frame would give a live update several more ticks, so an
            // unchanged count shows that destroying the object stopped it.
            Thread.Sleep(Interval * 10);
            EngineLoop.RunFrame();

            Assert.Equal(atDestroy, ticker.Count);
        }

        [Fact]
        public void SetIntervalStopsWhenTheUpdateSaysSo()
        {
            var ticker = new GameObject("Ticker").AddComponent<Ticker>();

            ticker.Until(3, Interval);
            WaitFor(() => ticker.Count >= 3);
            // After the third tick, ten more intervals would bring more ticks if Stop were
            // ignored.
            Thread.Sleep(Interval * 10);

            Assert.Equal(3, ticker.Count);
        }

        [Fact]
        public void AFailingIntervalUpdateIsReportedAndGoesOn()
        {
            var ticker = new GameObject("Ticker").AddComponent<Ticker>();

            var log = LoggedWhile(() =>
            {
                // Throwing ticks keep arriving until three have run, showing that a failure
                // neither stops the update nor escapes to the test.
                ticker.Every(Interval, throws: true);
                WaitFor(() => ticker.Count >= 3);
                // Destroying the object inside the logged action stops further ticks before the
                // error writer is restored.
                UnityEngine.Object.Destroy(ticker.gameObject);
            });

            Assert.Contains("tick failed", log);
        }

        [Fact]
        public void FrameworkElementReportsWhatItsOverridesThrow()
        {
            var log = LoggedWhile(() =>
            {
                // Awake runs on AddComponent, Start on the stepped frame and OnDestroy on Destroy,
                // and each throw must end up in the log.
                var faulty = new GameObject("Faulty").AddComponent<Faulty>();
                EngineLoop.RunFrame();
                UnityEngine.Object.Destroy(faulty.gameObject);
            });

            Assert.Contains("awake failed", log);
            Assert.Contains("start failed", log);
            Assert.Contains("destroy failed", log);
        }
    }
}
