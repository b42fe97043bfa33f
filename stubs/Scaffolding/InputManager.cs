// Stand-in for the studio's Scaffolding framework: InputManager turns UnityEngine.Input touches into press/drag/release events. Written for this project.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Scaffolding
{
    // One finger from press to release; the same object is handed to every event of that touch.
    public class InputTracker
    {
        public int fingerId;
        public Vector3 position;
        public Vector2 deltaPosition;

        public InputTracker(int fingerId, Vector3 position)
        {
            this.fingerId = fingerId;
            this.position = position;
        }

        internal void MoveTo(Vector3 newPosition)
        {
            deltaPosition = newPosition - position;
            position = newPosition;
        }
    }

    public class InputManager : MonoBehaviour
    {
        const int SimulatedFingerId = 99;

        public event Action<InputTracker> EventPressed;
        public event Action<InputTracker> EventDragged;
        public event Action<InputTracker> EventReleased;

        readonly Dictionary<int, InputTracker> _trackers = new Dictionary<int, InputTracker>();

        public int TouchCount()
        {
            return _trackers.Count;
        }

        void Update()
        {
            for (int i = 0; i < Input.touchCount; i++)
            {
                Touch touch = Input.GetTouch(i);
                Vector3 position = touch.position;
                InputTracker tracker;
                bool known = _trackers.TryGetValue(touch.fingerId, out tracker);

                if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
                {
                    if (known)
                    {
                        tracker.MoveTo(position);
                        Release(tracker);
                    }
                }
                else if (!known)
                {
                    Press(new InputTracker(touch.fingerId, position));
                }
                else if (touch.phase == TouchPhase.Moved && position != tracker.position)
                {
                    tracker.MoveTo(position);
                    EventDragged?.Invoke(tracker);
                }
                else
                {
                    tracker.deltaPosition = Vector2.zero;
                }
            }
        }

        // A tap at a screen point: pressed then released at once.
        public void SimulateTouch(Vector3 position)
        {
            InputTracker tracker = new InputTracker(SimulatedFingerId, position);
            Press(tracker);
            Release(tracker);
        }

        void Press(InputTracker tracker)
        {
            _trackers[tracker.fingerId] = tracker;
            EventPressed?.Invoke(tracker);
        }

        // The tracker is forgotten first, so TouchCount() no longer counts it when handlers run.
        void Release(InputTracker tracker)
        {
            _trackers.Remove(tracker.fingerId);
            EventReleased?.Invoke(tracker);
        }
    }
}
