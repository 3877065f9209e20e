// Stand-in for Unity's uGUI controls (UnityEngine.UI), which no package registry serves.
// Written from this project's callers: Button, Scrollbar, ScrollRect positions and InputField keys.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>The host clicks it with onClick.Invoke().</summary>
    public class Button : MonoBehaviour
    {
        public UnityEvent onClick { get; } = new UnityEvent();
    }

    public class Scrollbar : MonoBehaviour
    {
        [SerializeField]
        float m_Size = 1;

        public float size { get => m_Size; set => m_Size = value; }
    }

    public class ScrollRect : MonoBehaviour
    {
        [SerializeField]
        RectTransform m_Content;
        [SerializeField]
        RectTransform m_Viewport;
        [SerializeField]
        Scrollbar m_VerticalScrollbar;
        Vector2 m_PrevPosition;
        Vector2 m_PrevSize;

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public Scrollbar verticalScrollbar { get => m_VerticalScrollbar; set => m_VerticalScrollbar = value; }
        public UnityEvent<Vector2> onValueChanged { get; } = new UnityEvent<Vector2>();
        public Vector2 velocity { get; set; }

        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set
            {
                horizontalNormalizedPosition = value.x;
                verticalNormalizedPosition = value.y;
            }
        }

        /// <summary>The content is moved left by x times the room that its width less the viewport's leaves.</summary>
        public float horizontalNormalizedPosition
        {
            get => Room.x > 0 ? -content.anchoredPosition.x / Room.x : 0;
            set => content.anchoredPosition = new Vector2(-value * Room.x, content.anchoredPosition.y);
        }

        /// <summary>The content is moved up by (1 - y) times the room that its height less the viewport's leaves.</summary>
        public float verticalNormalizedPosition
        {
            get => Room.y > 0 ? 1 - content.anchoredPosition.y / Room.y : 1;
            set => content.anchoredPosition = new Vector2(content.anchoredPosition.x, (1 - value) * Room.y);
        }

        Vector2 Room
        {
            get
            {
                var view = (viewport != null ? viewport : (RectTransform)transform).rect.size;
                var size = content.rect.size;
                return new Vector2(System.Math.Max(0, size.x - view.x), System.Math.Max(0, size.y - view.y));
            }
        }

        public void StopMovement() => velocity = Vector2.zero;

        /// <summary>Raises onValueChanged when the content's position or size changed since the frame before.</summary>
        void LateUpdate()
        {
            if (content == null)
                return;
            var position = content.anchoredPosition;
            var size = content.rect.size;
            if (position == m_PrevPosition && size == m_PrevSize)
                return;
            m_PrevPosition = position;
            m_PrevSize = size;
            onValueChanged.Invoke(normalizedPosition);
        }
    }

    public class InputField : MonoBehaviour
    {
        protected enum EditState
        {
            Continue,
            Finish,
        }

        public string text { get; set; } = "";
        public bool isFocused { get; private set; }

        public void ActivateInputField() => isFocused = true;

        public void DeactivateInputField() => isFocused = false;

        public virtual void OnUpdateSelected(BaseEventData eventData)
        {
        }

        /// <summary>Return or KeypadEnter finishes, Backspace deletes, another key appends its character.</summary>
        protected EditState KeyPressed(Event evt)
        {
            switch (evt.keyCode)
            {
                case KeyCode.Return:
                case KeyCode.KeypadEnter:
                    return EditState.Finish;
                case KeyCode.Backspace:
                    if (text.Length > 0)
                        text = text.Substring(0, text.Length - 1);
                    return EditState.Continue;
            }
            if (evt.character != '\0')
                text += evt.character;
            return EditState.Continue;
        }

        /// <summary>Draws the text; no renderer here.</summary>
        protected void UpdateLabel()
        {
        }

        protected void SelectAll()
        {
        }
    }
}
