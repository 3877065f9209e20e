/*
 * Base MonoBehaviour that ties interval updates to the component's lifetime. Each update started
 * through IntervalUpdater is added to one lazily created CompositeDisposable, and OnDestroy
 * disposes that container, ending all the updates together. Subclasses override the virtual Unity
 * message methods.
 */
using System;
using System.Reactive.Disposables;
using WelneLio.Timer;
using UnityEngine;


namespace WelneLio.UI.Controls {
    public abstract class TypedMonoBehaviour : MonoBehaviour {
        private CompositeDisposable _disposables;

        /// <summary>
        /// Created on first access, so a component that never starts an update allocates nothing.
        /// After OnDestroy nulls the field, a later access creates a fresh container that has not
        /// been disposed.
        /// </summary>
        protected CompositeDisposable Disposables => this._disposables ??= new CompositeDisposable();

        /// <summary>
        /// Same registration as SetInterval, but with a plain Action and the fourth argument fixed
        /// to true.
        /// </summary>
        protected void AddIntervalUpdate(Action update, TimeSpan interval) {
            var disposable = IntervalUpdater.Start(update,
                                                   interval,
                                                   ErrorHandlingMethod.Logging,
                                                   true);
            this.Disposables.Add(disposable);
        }

        /// <summary>
        /// 更新用Action　によるインターバル更新
        /// </summary>
        protected void SetInterval(Func<IntervalUpdateOptions> update, TimeSpan interval, bool isUpdatingFirst = true) {
            var disposable = IntervalUpdater.Start(update,
                                                   interval,
                                                   ErrorHandlingMethod.Logging,
                                                   isUpdatingFirst);
            Disposables.Add(disposable);
        }

        protected void ReportError(Exception ex) =>
            GeneratedCommon.ApplicationModel.Application.Current.ReportUnhandledException(ex);
        protected virtual void Awake() { }
        /// <summary>
        /// This is the only hook here with behaviour, so an override must call base or the
        /// registered updates keep running.
        /// </summary>
        protected virtual void OnDestroy() {
            this._disposables?.Dispose();
            this._disposables = null;
        }
        protected virtual void Start() { }
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
    }
}
