// Stand-in for Unity's Camera and Screen: an orthographic view over a 768x1024 screen at 132 dpi;
// it maps points between world, viewport and screen. Nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        static readonly List<Camera> all = new List<Camera>();

        public bool orthographic = true;
        public float orthographicSize = 5;

        public static Camera main => all.Find(c => c.isActiveAndEnabled);

        public float aspect => (float)Screen.width / Screen.height;

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = transform.InverseTransformPoint(position);
            return new Vector3(0.5f + local.x / (2 * orthographicSize * aspect), 0.5f + local.y / (2 * orthographicSize), local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 viewport = WorldToViewportPoint(position);
            return new Vector3(viewport.x * Screen.width, viewport.y * Screen.height, viewport.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var local = new Vector3((position.x / Screen.width - 0.5f) * 2 * orthographicSize * aspect, (position.y / Screen.height - 0.5f) * 2 * orthographicSize, position.z);
            return transform.TransformPoint(local);
        }

        internal override void Attached() => all.Add(this);

        internal override void Detached() => all.Remove(this);
    }

    public static class Screen
    {
        public static int width = 768;
        public static int height = 1024;
        public static float dpi = 132;
    }
}
