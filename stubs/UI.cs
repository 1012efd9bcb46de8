// Stand-in for Unity's UI: events, graphics, controls, the grid layout and the EventSystem's
// raycasts, taps and drags on an overlay canvas.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
    }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => calls.Add(call);

        public void Invoke()
        {
            foreach (var call in calls.ToList())
            {
                call();
            }
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => calls.Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (var call in calls.ToList())
            {
                call(arg0);
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public bool raycastTarget = true;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public class ButtonClickedEvent : UnityEvent
        {
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Only the button's own interactable flag is checked, unlike Unity, where a button
            // also stays silent when it is inactive or when a parent CanvasGroup turns
            // interactable off.
            if (interactable)
            {
                onClick.Invoke();
            }
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [SerializeField]
        bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public class ToggleEvent : UnityEvent<bool>
        {
        }

        // A change fires onValueChanged; setting the same value does not.
        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn != value)
                {
                    m_IsOn = value;
                    onValueChanged.Invoke(value);
                }
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (interactable)
            {
                isOn = !isOn;
            }
        }
    }

    public class Slider : Selectable
    {
        [SerializeField]
        float m_Value;
        public SliderEvent onValueChanged = new SliderEvent();

        public class SliderEvent : UnityEvent<float>
        {
        }

        public float value
        {
            get => m_Value;
            set
            {
                // This clamps to a fixed 0..1, unlike Unity's Slider, which clamps to its minValue
                // and maxValue (0 and 1 by default).
                value = Math.Clamp(value, 0, 1);
                if (m_Value != value)
                {
                    m_Value = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }

    public class InputField : Selectable
    {
        public string text = "";
    }

    // Places the active children in rows, top row first, as many to a row as its width holds.
    public class GridLayoutGroup : MonoBehaviour
    {
        public Vector2 cellSize = new Vector2(100, 100);

        internal void Layout()
        {
            var size = ((RectTransform)transform).sizeDelta;
            var perRow = Math.Max(1, (int)((size.x + 0.01f) / cellSize.x));
            var cells = transform.children.Where(c => c.gameObject.activeSelf).ToList();
            var columns = Math.Min(perRow, cells.Count);
            for (var i = 0; i < cells.Count; i++)
            {
                // Columns are centred on the parent's middle, so 3 cells of width 100 sit at x =
                // -100, 0 and 100. Unity's grid starts from the upper-left corner by default, and
                // this stub ignores spacing and padding.
                var x = (i % perRow - (columns - 1) / 2f) * cellSize.x;
                var y = size.y / 2 - cellSize.y / 2 - i / perRow * cellSize.y;
                cells[i].localPosition = new Vector3(x, y, 0);
                ((RectTransform)cells[i]).sizeDelta = cellSize;
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem)
        {
        }

        public Vector2 position { get; set; }
        public Camera enterEventCamera => null;
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class EventSystem : MonoBehaviour
    {
        const float DragThreshold = 10;
        public static EventSystem current { get; private set; }
        PointerEventData data;
        GameObject pressed;
        Vector2 pressPosition;
        bool dragging;

        void Awake()
        {
            current = this;
        }

        // Every active raycast-target graphic whose rect holds the position, topmost first.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (var root in Engine.roots.ToList())
            {
                Hit(root.transform, eventData.position, raycastResults);
            }
            raycastResults.Reverse();
        }

        static void Hit(Transform t, Vector2 position, List<RaycastResult> results)
        {
            var go = t.gameObject;
            if (!go.activeSelf || go.GetComponent<CanvasGroup>()?.blocksRaycasts == false)
            {
                return;
            }
            if (t is RectTransform rt && go.components.OfType<UI.Graphic>().Any(g => g.raycastTarget))
            {
                var (c, half) = Engine.Rect(rt);
                if (Math.Abs(position.x - c.x) <= half.x && Math.Abs(position.y - c.y) <= half.y)
                {
                    results.Add(new RaycastResult { gameObject = go });
                }
            }
            foreach (var child in t.children.ToList())
            {
                Hit(child, position, results);
            }
        }

        // A press that moves past the threshold is a drag; one that doesn't is a tap.
        internal void Pointer(Vector2 position, TouchPhase? phase)
        {
            if (phase == TouchPhase.Began)
            {
                data = new PointerEventData(this) { position = position };
                var hits = new List<RaycastResult>();
                RaycastAll(data, hits);
                pressed = hits.Count > 0 ? hits[0].gameObject : null;
                pressPosition = position;
                dragging = false;
                return;
            }
            if (!pressed || phase == null || phase == TouchPhase.Stationary)
            {
                return;
            }
            data.position = position;
            if (phase == TouchPhase.Moved)
            {
                // A press that moves more than 10 units becomes a drag even when nothing up the
                // hierarchy handles drags, so its release sends no click. In Unity, a press with
                // no drag handler starts no drag and can still click.
                if (!dragging && (position - pressPosition).magnitude > DragThreshold)
                {
                    dragging = true;
                    Send<IBeginDragHandler>(h => h.OnBeginDrag(data));
                }
                if (dragging)
                {
                    Send<IDragHandler>(h => h.OnDrag(data));
                }
                return;
            }
            if (dragging)
            {
                Send<IEndDragHandler>(h => h.OnEndDrag(data));
            }
            else
            {
                Send<IPointerClickHandler>(h => h.OnPointerClick(data));
            }
            pressed = null;
        }

        // The first handler from the pressed object up through its parents gets the event.
        void Send<T>(Action<T> send)
        {
            for (var t = pressed.transform; t != null; t = t.parent)
            {
                var handler = t.gameObject.GetComponent<T>();
                if (handler != null)
                {
                    send(handler);
                    return;
                }
            }
        }
    }
}
