/*
 * Merges the button's pointer-down and pointer-up events, keeping only the left mouse button, into
 * one stream that yields true on press and false on release.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UniRx.Triggers;

namespace WelneLio.UI.Controls
{
    public static class ButtonExtensions
    {
        public static IObservable<bool> OnPressAsObservable(this Button button) => button.OnPointerDownAsObservable().Where(x => x.button == PointerEventData.InputButton.Left).Select(x => true).Merge(button.OnPointerUpAsObservable().Where(x => x.button == PointerEventData.InputButton.Left).Select(x => false));
    }
}
