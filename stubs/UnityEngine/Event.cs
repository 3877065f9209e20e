// Stand-in for the Unity engine (UnityEngine), which no package registry serves.
// Written from this project's callers: the queue of input events that the host fills.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Both enums count from 0, unlike Unity's values, so int casts differ.
    /// </summary>
    public enum EventType
    {
        MouseDown,
        KeyDown,
        ValidateCommand,
        ExecuteCommand,
    }

    public enum KeyCode
    {
        None,
        Backspace,
        Return,
        KeypadEnter,
    }

    public class Event
    {
        static readonly Queue<Event> s_Queue = new Queue<Event>();

        public EventType type { get; set; }
        public EventType rawType => type;
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        public string commandName { get; set; }

        /// <summary>The host's part: puts an input event in the queue. Not Unity's API.</summary>
        public static void Enqueue(Event e) => s_Queue.Enqueue(e);

        public static int GetEventCount() => s_Queue.Count;

        public static bool PopEvent(Event outEvent)
        {
            if (s_Queue.Count == 0)
                return false;
            var next = s_Queue.Dequeue();
            outEvent.type = next.type;
            outEvent.keyCode = next.keyCode;
            outEvent.character = next.character;
            outEvent.commandName = next.commandName;
            return true;
        }
    }
}
