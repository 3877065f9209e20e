using System;
using System.Reactive.Subjects;
using System.Threading;

namespace WelneLio.UI.Controls
{
    public class BindingTarget : TypedMonoBehaviour, IBindingTarget, IBindingTargetInternal
    {
        object _dataContext;
        readonly Subject<object> _dataContextChanged = new Subject<object>();

        /// <summary>
        /// The context this view was made on
        /// </summary>
        protected SynchronizationContext SynchronizationContext { get; } = SynchronizationContext.Current;

        public IObservable<object> DataContextChanged => _dataContextChanged;

        public virtual object DataContext
        {
            get { return _dataContext; }
            set
            {
                if (Equals(_dataContext, value))
                    return;

                _dataContext = value;
                SetData(value);
                _dataContextChanged.OnNext(value);
            }
        }

        protected virtual void SetData(object data)
        {
        }

        /// <summary>
        /// Called before the view is bound to another DataContext
        /// </summary>
        public virtual void OnDataContextChanging()
        {
        }
    }

    public static class SynchronizationContextExtensions
    {
        /// <summary>
        /// Runs the action now on the context, else posts it there
        /// </summary>
        public static void PostIfNotCurrent(this SynchronizationContext context, Action action)
        {
            if (context == null || context == SynchronizationContext.Current)
                action();
            else
                context.Post(_ => action(), null);
        }
    }
}
