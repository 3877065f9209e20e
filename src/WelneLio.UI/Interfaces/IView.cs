/*
 * Describes a view with enabled and visible flags and observable streams for press, click,
 * short-click and hold events.
 */
using System;

namespace WelneLio.UI.Controls
{
    public interface IView
    {
        bool IsEnabled { get; set; }
        bool IsVisible { get; set; }

        IObservable<PressEventPattern> Press { get; }
        IObservable<ViewEventPattern> Click { get; }
        IObservable<ViewEventPattern> ShortClick { get; }
        IObservable<ViewEventPattern> Hold { get; }
    }
}
