// Stand-in for Unity's Input, Touch and TouchPhase: the host sets the touches and the mouse before each frame, and the
// frame loop moves each touch on to its next phase at the frame's end.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
    }

    public static class Input
    {
        static readonly List<Touch> touches = new List<Touch>();
        static bool mouseDown, mouseWasDown;

        public static int touchCount => touches.Count;

        public static Vector3 mousePosition { get; private set; }

        public static Touch GetTouch(int index) => touches[index];

        /// <summary>
        /// Only the left button (0) is tracked here, so any other button number always gives false,
        /// unlike Unity, which also reports the right and middle buttons.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown && !mouseWasDown;

        public static void SetTouch(int fingerId, Vector2 position, TouchPhase phase)
        {
            int index = touches.FindIndex(t => t.fingerId == fingerId);
            if (index < 0)
            {
                touches.Add(new Touch { fingerId = fingerId, position = position, phase = TouchPhase.Began });
                return;
            }
            Touch touch = touches[index];
            touch.deltaPosition += position - touch.position;
            touch.position = position;
            if (touch.phase != TouchPhase.Began || phase == TouchPhase.Ended)
            {
                touch.phase = phase;
            }
            touches[index] = touch;
        }

        public static void SetMouse(Vector3 position, bool down)
        {
            mousePosition = position;
            mouseDown = down;
        }

        internal static void EndFrame()
        {
            touches.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
            for (int i = 0; i < touches.Count; i++)
            {
                Touch touch = touches[i];
                touch.phase = TouchPhase.Stationary;
                touch.deltaPosition = Vector2.zero;
                touches[i] = touch;
            }
            mouseWasDown = mouseDown;
        }

        internal static void Reset()
        {
            touches.Clear();
            mousePosition = Vector3.zero;
            mouseDown = mouseWasDown = false;
        }
    }
}
