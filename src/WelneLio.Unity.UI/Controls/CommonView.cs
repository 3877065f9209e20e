/*
 * Turns the Button on the same object into press, click, short-click and hold streams. Each press
 * change restarts a hold timer. When the timer fires, it marks the press as held and emits Hold. A
 * later click emits Click, and also emits ShortClick only if the press was not held. IsEnabled
 * gates every emission, but the held state is tracked even while disabled. The timer is cancelled
 * on release, on a new press and on destroy.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using UnityEngine;
using UnityEngine.UI;

namespace WelneLio.UI.Controls
{
    public class CommonView : FrameworkElement, IView
    {
        /// <summary>
        /// With the default 0.5, a press held 0.3 s gives Click and ShortClick. A press held 0.7 s
        /// gives Hold, then Click only.
        /// </summary>
        [SerializeField]
        float _holdSeconds = 0.5f;

        protected readonly Subject<ViewEventPattern> _click = new Subject<ViewEventPattern>();
        protected readonly Subject<PressEventPattern> _press = new Subject<PressEventPattern>();
        protected readonly Subject<ViewEventPattern> _hold = new Subject<ViewEventPattern>();
        protected readonly Subject<ViewEventPattern> _shortClick = new Subject<ViewEventPattern>();

        IDisposable _holdTimer;
        bool _isHeld;

        public bool IsEnabled { get; set; } = true;

        public bool IsVisible
        {
            get { return gameObject.activeSelf; }
            set { gameObject.SetActive(value); }
        }

        public IObservable<PressEventPattern> Press => _press;
        public IObservable<ViewEventPattern> Click => _click;
        public IObservable<ViewEventPattern> ShortClick => _shortClick;
        public IObservable<ViewEventPattern> Hold => _hold;

        protected override void AwakeInternal()
        {
            base.AwakeInternal();

            var button = GetComponent<Button>();
            // Without a Button nothing feeds the subjects here, so the streams stay silent.
            if (button == null)
                return;

            button.onClick.AddListener(OnButtonClick);
            Disposables.Add(button.OnPressAsObservable().Subscribe(OnButtonPress));
        }

        void OnButtonPress(bool isPressed)
        {
            // Releasing before the hold time cancels the pending Hold, and a new press starts a
            // fresh timer.
            _holdTimer?.Dispose();
            if (isPressed)
            {
                // This resets the flag so that an earlier long press cannot suppress this press's
                // ShortClick.
                _isHeld = false;
                // The timer fires on a scheduler thread. The post moves the flag change and Hold
                // onto the view's context, where the click handler also runs.
                _holdTimer = Observable.Timer(TimeSpan.FromSeconds(_holdSeconds)).Subscribe(_ => SynchronizationContext.PostIfNotCurrent(() =>
                {
                    _isHeld = true;
                    if (IsEnabled)
                        _hold.OnNext(this);
                }));
            }

            if (IsEnabled)
                _press.OnNext(this, isPressed);
        }

        void OnButtonClick()
        {
            if (!IsEnabled)
                return;

            _click.OnNext(this);
            if (!_isHeld)
                _shortClick.OnNext(this);
        }

        protected override void OnDestroyInternal()
        {
            // Cancels a pending timer so that Hold cannot fire after the view is destroyed.
            _holdTimer?.Dispose();
            base.OnDestroyInternal();
        }
    }
}
