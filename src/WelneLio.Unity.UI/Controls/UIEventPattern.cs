/*
 * Defines the event payloads used by the controls, all built on Rx EventPattern with an object
 * sender. It also adds helpers that push these payloads into subjects or unwrap them when
 * subscribing. ViewEventWrapper relays a CommonView's four interaction streams to callbacks until
 * it is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using UnityEngine;

namespace WelneLio.UI.Controls
{
    public static class ObservableUIExtensions
    {
        /// <summary>
        /// Casts each event's Item to T, so an item of another type makes the cast throw inside the
        /// pipeline.
        /// </summary>
        public static IDisposable Subscribe<T>(this IObservable<ItemEventPattern> source, Action<T> onNext) => source.Select(x => (T)x.EventArgs.Item).Subscribe(onNext);
        /// <summary>
        /// Unwraps the event to its pressed flag: true on press, false on release.
        /// </summary>
        public static IDisposable Subscribe(this IObservable<PressEventPattern> source, Action<bool> onNext) => source.Select(x => x.EventArgs.IsPressed).Subscribe(onNext);
        /// <summary>
        /// Wraps the sender in a ViewEventPattern with no payload before pushing it.
        /// </summary>
        public static void OnNext(this Subject<ViewEventPattern> subject, object sender)
        {
            subject.OnNext(new ViewEventPattern(sender));
        }
        public static void OnNext(this Subject<PressEventPattern> subject, object sender, bool press)
        {
            subject.OnNext(new PressEventPattern(sender, press));
        }
    }

    /// <summary>
    /// Holds the four subscriptions in one CompositeDisposable, so a single Dispose stops every
    /// relay. ContentControl disposes it before replacing its view.
    /// </summary>
    class ViewEventWrapper : IDisposable
    {
        System.Reactive.Disposables.CompositeDisposable _disposables;

        public ViewEventWrapper(CommonView view, Action<ViewEventPattern> click, Action<PressEventPattern> press, Action<ViewEventPattern> hold, Action<ViewEventPattern> shortClick)
        {
            _disposables = new System.Reactive.Disposables.CompositeDisposable
            {
                view.Click.Subscribe(x => click(x)),
                view.Press.Subscribe(x => press(x)),
                view.Hold.Subscribe(x => hold(x)),
                view.ShortClick.Subscribe(x => shortClick(x))
            };
        }

        public void Dispose()
        {
            _disposables.Dispose();
        }
    }
    /// <summary>
    /// Carries the data item an item-level event refers to.
    /// </summary>
    public class ItemEventArgs : EventArgs
    {
        public ItemEventArgs(object item)
        {
            Item = item;
        }

        public object Item { get; }
    }
    public class ItemEventPattern : ViewEventPattern<ItemEventArgs>
    {
        public ItemEventPattern(object sender, ItemEventArgs args) : base(sender, args)
        {
        }

        public ItemEventPattern(object sender, object item) : base(sender, new ItemEventArgs(item))
        {
        }
    }
    public class ViewCreatedEventArgs : EventArgs
    {
        public GameObject View { get; }

        public ViewCreatedEventArgs(GameObject view)
        {
            View = view;
        }
    }
    public class ViewCreatedEventPattern : ViewEventPattern<ViewCreatedEventArgs>
    {
        public ViewCreatedEventPattern(object source, ViewCreatedEventArgs args) : base(source, args)
        {
        }

        public ViewCreatedEventPattern(object source, GameObject view) : base(source, new ViewCreatedEventArgs(view))
        {
        }
    }
    /// <summary>
    /// Used for events with no payload; the event args are always null, typed as Null.
    /// </summary>
    public class ViewEventPattern : ViewEventPattern<Null>
    {
        public ViewEventPattern(object sender) : base(sender, null)
        {
        }
    }
    /// <summary>
    /// Fixes the sender type to object so every view event shares one base shape.
    /// </summary>
    public class ViewEventPattern<TEventArgs> : EventPattern<object, TEventArgs>
    {
        public ViewEventPattern(object sender, TEventArgs e) : base(sender, e)
        {
        }
    }
    /// <summary>
    /// Carries whether the pointer went down (true) or up (false).
    /// </summary>
    public class PressEventArgs : EventArgs
    {
        public PressEventArgs(bool isPressed)
        {
            IsPressed = isPressed;
        }

        public bool IsPressed { get; }
    }
    public class PressEventPattern : ViewEventPattern<PressEventArgs>
    {
        public PressEventPattern(object sender, PressEventArgs args) : base(sender, args)
        {
        }

        public PressEventPattern(object sender, bool isPressed) : base(sender, new PressEventArgs(isPressed))
        {
        }
    }
    /// <summary>
    /// Carries the items that entered and left the selection as plain sequences, stored exactly as
    /// passed in.
    /// </summary>
    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(System.Collections.IEnumerable addedItems, System.Collections.IEnumerable removedItems)
        {
            AddedItems = addedItems;
            RemovedItems = removedItems;
        }

        public System.Collections.IEnumerable AddedItems { get; }
        public System.Collections.IEnumerable RemovedItems { get; }
    }
    public class SelectionChangedEventPattern : ViewEventPattern<SelectionChangedEventArgs>
    {
        public SelectionChangedEventPattern(object sender, SelectionChangedEventArgs args) : base(sender, args)
        {
        }

        public SelectionChangedEventPattern(object sender, System.Collections.IEnumerable addedItems, System.Collections.IEnumerable removedItems) : base(sender, new SelectionChangedEventArgs(addedItems, removedItems))
        {
        }
    }
}
