// Stand-in for UniRx's triggers (UniRx.Triggers), which no package registry serves.
// Written from this project's callers: a trigger component on the object turns pointer events into a stream.
using System;
using System.Reactive.Subjects;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UniRx.Triggers
{
    /// <summary>
    /// UniRx's trigger completes its stream when its object is destroyed. This stub never sends
    /// OnCompleted, so Destroy does not end subscriptions.
    /// </summary>
    public class ObservablePointerDownTrigger : MonoBehaviour, IPointerDownHandler
    {
        readonly Subject<PointerEventData> m_OnPointerDown = new Subject<PointerEventData>();

        public void OnPointerDown(PointerEventData eventData) => m_OnPointerDown.OnNext(eventData);

        public IObservable<PointerEventData> OnPointerDownAsObservable() => m_OnPointerDown;
    }

    public class ObservablePointerUpTrigger : MonoBehaviour, IPointerUpHandler
    {
        readonly Subject<PointerEventData> m_OnPointerUp = new Subject<PointerEventData>();

        public void OnPointerUp(PointerEventData eventData) => m_OnPointerUp.OnNext(eventData);

        public IObservable<PointerEventData> OnPointerUpAsObservable() => m_OnPointerUp;
    }

    public static class ObservableTriggerExtensions
    {
        public static IObservable<PointerEventData> OnPointerDownAsObservable(this Component component)
            => GetOrAdd<ObservablePointerDownTrigger>(component).OnPointerDownAsObservable();

        public static IObservable<PointerEventData> OnPointerUpAsObservable(this Component component)
            => GetOrAdd<ObservablePointerUpTrigger>(component).OnPointerUpAsObservable();

        static T GetOrAdd<T>(Component component) where T : Component
            => component.GetComponent<T>() ?? component.gameObject.AddComponent<T>();
    }
}
