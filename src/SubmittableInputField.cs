/*
 * Extends a UnityEngine.UI InputField so that, while focused, it drains the queued IMGUI events
 * itself, passes key-down events to the base KeyPressed editing logic and publishes Submitted when
 * editing finishes on Return or keypad Enter. OnUpdateSelected runs Handle on each
 * selected-update, redraws the label only when Handle reports a change, and marks the event data
 * as used. Handle copies the pending events into a reusable pool. On platforms other than Android
 * and iPhone, it processes only part of the key-downs when a mouse-down arrives with an even
 * number of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class SubmittableInputField : InputField
    {
        /// <summary>
        /// Reusable Event objects filled by Event.PopEvent; it grows to the largest event count
        /// seen in one call and is never shrunk.
        /// </summary>
        private List<Event> _eventsPool = new List<Event>();
        private Subject<Null> _submitted = new Subject<Null>();

        /// <summary>
        /// Only occurs when the 'return' or 'enter' key is pressed
        /// </summary>
        public IObservable<Null> Submitted => _submitted;

        public override void OnUpdateSelected(BaseEventData eventData)
        {
            // An unfocused field returns before handling anything and leaves eventData unused.
            if(!isFocused)
                return;

            bool consumedEvent = Handle();
            if (consumedEvent)
                UpdateLabel();

            // The event data is marked used even when no key changed the text.
            eventData.Use();
        }

        bool Handle()
        {
            bool change = false;

            int count = Event.GetEventCount();
            if (count == 0)
                return change;
            
            // The pool only grows: with 3 pooled events and a count of 5, poolDiff is -2, so two
            // new Event objects are added and indices 0..count-1 are valid below.
            int poolDiff = this._eventsPool.Count - count;
            if (poolDiff < 0)
            {
                poolDiff = -poolDiff;
                for (int i = 0; i < poolDiff; i++)
                    this._eventsPool.Add(new Event());
            }
            
            bool hasUnprocessedInputCheckEvent = false;
            int keyDownEventCount = 0;
            for (int i = 0; i < count; i++)
            {
                Event pooledEvent = this._eventsPool[i];
                // PopEvent fills the pooled object in place rather than returning a new Event.
                bool exists = Event.PopEvent(pooledEvent);

                if (exists == false)
                    continue;

                // A mouse-down in the same batch is one of the conditions that enable the key-down
                // trimming below.
                hasUnprocessedInputCheckEvent |= (pooledEvent.rawType == EventType.MouseDown);
                if (pooledEvent.rawType == EventType.KeyDown)
                    keyDownEventCount++;
            }

            // IMEの変換モードで入力を確定するキー操作を行った場合、確定動作は行われるが、意図しない改行が入る現象が発生してしまうことが確認されました。
            // 端末毎の挙動を確認した結果、キー操作イベントが２つ発生しており、うち一方がダミーイベントであるため、
            // KeyDown の半数を除くということを行っている（原因は不明）
            int startIndex = 0;
            int itemCount = count;
            var runtimePlatform = Application.platform;
            if (hasUnprocessedInputCheckEvent && 
                (runtimePlatform != RuntimePlatform.Android &&
                 runtimePlatform != RuntimePlatform.IPhonePlayer) &&
                (keyDownEventCount >= 2 && keyDownEventCount % 2 == 0)
            )
            {
                // Example: events [MouseDown, KeyDown, KeyDown] give keyDownEventCount 2,
                // startIndex 1 (the events before the first KeyDown) and itemCount 2, so only the
                // first KeyDown is processed.
                startIndex = this._eventsPool.TakeWhile(x => x.rawType != EventType.KeyDown).Count();
                itemCount = startIndex + (keyDownEventCount / 2);
            }

            for (int i = startIndex; i < itemCount; i++)
            {
                Event pooledEvent = this._eventsPool[i];
                if (pooledEvent.rawType == EventType.KeyDown)
                {
                    change = true;
                    // KeyPressed applies the key to the text; on Finish the field is deactivated
                    // and the break drops every later event in this batch.
                    var editState = KeyPressed(pooledEvent);
                    if (editState == EditState.Finish)
                    {
                        DeactivateInputField();
                        // Only Return or keypad Enter raise Submitted; any other key that finishes
                        // editing just deactivates the field.
                        if (pooledEvent.keyCode == KeyCode.Return ||
                            pooledEvent.keyCode == KeyCode.KeypadEnter)
                        {
                            if (_submitted.HasObservers)
                                _submitted.OnNext(null);
                        }

                        break;
                    }
                }

                // Special handling on OSX which produces more events which need to be cleaned up.
                switch (pooledEvent.type)
                {
                    case EventType.ExecuteCommand:
                    case EventType.ValidateCommand:
                        switch (pooledEvent.commandName)
                        {
                            // A SelectAll command selects the whole text and counts as a change so
                            // the label is redrawn.
                            case "SelectAll":
                                SelectAll();
                                change = true;
                                break;
                        }

                        break;
                }
            }

            return change;
        }
    }
}
