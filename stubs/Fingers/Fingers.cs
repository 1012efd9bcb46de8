// Stands in for the Fingers gesture library's missing types (GestureTouch, GestureRecognizer,
// SwipeGestureRecognizer, FingersScript); the enums and delegates stay in src/DigitalRubyShared.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DigitalRubyShared
{
    /// <summary>
    /// A touch as gestures see it, in screen units (y grows upward).
    /// </summary>
    public class GestureTouch
    {
        public int Id { get; }
        public float X { get; }
        public float Y { get; }
        public TouchPhase TouchPhase { get; }

        public GestureTouch(int id, float x, float y, TouchPhase touchPhase)
        {
            Id = id;
            X = x;
            Y = y;
            TouchPhase = touchPhase;
        }
    }

    /// <summary>
    /// Base of all gestures; FingersScript feeds it the touches each frame.
    /// </summary>
    public abstract class GestureRecognizer
    {
        private GestureRecognizerState _state = GestureRecognizerState.Possible;

        public GestureRecognizerStateUpdatedDelegate StateUpdated;

        // Setting the state tells the listener.
        public GestureRecognizerState State
        {
            get
            {
                return _state;
            }
            protected set
            {
                _state = value;
                StateUpdated?.Invoke(this);
            }
        }

        public float StartFocusX { get; protected set; }
        public float StartFocusY { get; protected set; }
        public float FocusX { get; protected set; }
        public float FocusY { get; protected set; }

        // Back to Possible without telling the listener.
        protected void ResetState()
        {
            _state = GestureRecognizerState.Possible;
        }

        // Called once a frame with this frame's touches (possibly none).
        protected internal abstract void ProcessTouches(ICollection<GestureTouch> touches);
    }

    /// <summary>
    /// Ends as soon as one touch has moved past a minimum distance from where it began.
    /// </summary>
    public class SwipeGestureRecognizer : GestureRecognizer
    {
        private const float MinimumDistance = 60f;

        // The touch being followed, and whether it already made a swipe.
        private int? _trackedId;
        private bool _swiped;

        public SwipeGestureRecognizerDirection EndDirection { get; private set; }

        protected internal override void ProcessTouches(ICollection<GestureTouch> touches)
        {
            GestureTouch tracked = null;
            foreach (GestureTouch touch in touches)
            {
                if (_trackedId == null && touch.TouchPhase == TouchPhase.Began)
                {
                    // A new touch: start following it.
                    _trackedId = touch.Id;
                    _swiped = false;
                    StartFocusX = touch.X;
                    StartFocusY = touch.Y;
                }
                if (_trackedId == touch.Id)
                {
                    tracked = touch;
                    break;
                }
            }

            if (tracked == null)
            {
                // The followed touch is gone without an end: forget it.
                _trackedId = null;
                return;
            }

            FocusX = tracked.X;
            FocusY = tracked.Y;

            if (!_swiped)
            {
                float dx = FocusX - StartFocusX;
                float dy = FocusY - StartFocusY;
                if (dx * dx + dy * dy >= MinimumDistance * MinimumDistance)
                {
                    _swiped = true;
                    if (Math.Abs(dx) >= Math.Abs(dy))
                    {
                        EndDirection = dx > 0 ? SwipeGestureRecognizerDirection.Right : SwipeGestureRecognizerDirection.Left;
                    }
                    else
                    {
                        EndDirection = dy > 0 ? SwipeGestureRecognizerDirection.Up : SwipeGestureRecognizerDirection.Down;
                    }
                    State = GestureRecognizerState.Ended;
                    ResetState();
                }
            }

            if (tracked.TouchPhase == TouchPhase.Ended || tracked.TouchPhase == TouchPhase.Cancelled)
            {
                _trackedId = null;
            }
        }
    }

    /// <summary>
    /// Reads the touches from Input each frame and feeds them to the gestures.
    /// </summary>
    public class FingersScript : MonoBehaviour
    {
        private static FingersScript _instance;

        // Made on first use (and again if the old one was destroyed), kept across scenes.
        public static FingersScript Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GameObject("FingersScript").AddComponent<FingersScript>();
                    DontDestroyOnLoad(_instance.gameObject);
                }
                return _instance;
            }
        }

        // A touch that begins over a UI object reaches the gestures only if that object is one
        // of these or inside one.
        public List<GameObject> PassThroughObjects = new List<GameObject>();

        private readonly List<GestureRecognizer> _gestures = new List<GestureRecognizer>();
        private readonly HashSet<int> _blockedTouches = new HashSet<int>();
        private readonly List<GestureTouch> _touches = new List<GestureTouch>();
        private readonly List<RaycastResult> _hits = new List<RaycastResult>();

        public void AddGesture(GestureRecognizer gesture)
        {
            if (gesture != null && !_gestures.Contains(gesture))
            {
                _gestures.Add(gesture);
            }
        }

        public void RemoveGesture(GestureRecognizer gesture)
        {
            _gestures.Remove(gesture);
        }

        private void Update()
        {
            _touches.Clear();
            for (int i = 0; i < Input.touchCount; i++)
            {
                Touch touch = Input.GetTouch(i);
                UnityEngine.TouchPhase phase = touch.phase;

                // Whether a touch is blocked is decided once, when it begins.
                if (phase == UnityEngine.TouchPhase.Began)
                {
                    if (IsOverBlockingUI(touch.position))
                    {
                        _blockedTouches.Add(touch.fingerId);
                    }
                    else
                    {
                        _blockedTouches.Remove(touch.fingerId);
                    }
                }
                bool blocked = _blockedTouches.Contains(touch.fingerId);
                if (phase == UnityEngine.TouchPhase.Ended || phase == UnityEngine.TouchPhase.Canceled)
                {
                    _blockedTouches.Remove(touch.fingerId);
                }
                if (!blocked)
                {
                    _touches.Add(new GestureTouch(touch.fingerId, touch.position.x, touch.position.y, ToGesturePhase(phase)));
                }
            }

            // A copy, since a listener may add or remove gestures.
            foreach (GestureRecognizer gesture in _gestures.ToArray())
            {
                if (_gestures.Contains(gesture))
                {
                    gesture.ProcessTouches(_touches);
                }
            }
        }

        // True if the topmost UI object under the point is not a pass-through one.
        private bool IsOverBlockingUI(Vector2 position)
        {
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null)
            {
                return false;
            }
            _hits.Clear();
            eventSystem.RaycastAll(new PointerEventData(eventSystem) { position = position }, _hits);
            if (_hits.Count == 0)
            {
                return false;
            }
            GameObject top = _hits[0].gameObject;
            if (top == null || PassThroughObjects == null)
            {
                return true;
            }
            for (Transform t = top.transform; t != null; t = t.parent)
            {
                if (PassThroughObjects.Contains(t.gameObject))
                {
                    return false;
                }
            }
            return true;
        }

        private static TouchPhase ToGesturePhase(UnityEngine.TouchPhase phase)
        {
            switch (phase)
            {
                case UnityEngine.TouchPhase.Began:
                    return TouchPhase.Began;
                case UnityEngine.TouchPhase.Moved:
                    return TouchPhase.Moved;
                case UnityEngine.TouchPhase.Stationary:
                    return TouchPhase.Stationary;
                case UnityEngine.TouchPhase.Ended:
                    return TouchPhase.Ended;
                case UnityEngine.TouchPhase.Canceled:
                    return TouchPhase.Cancelled;
                default:
                    return TouchPhase.Unknown;
            }
        }
    }
}
