/*
 * Describes an object with a settable data context and a stream of its changes, plus an internal
 * OnDataContextChanging hook.
 */
using System;

namespace WelneLio.UI.Controls
{
    public interface IBindingTarget: IBindingMarker
    {
        object DataContext { get; set; }

        IObservable<object> DataContextChanged { get; }
    }

    internal interface IBindingTargetInternal
    {
        void OnDataContextChanging();
    }
}
