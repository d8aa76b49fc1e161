// Stand-in for UnityEngine.Camera (Unity engine): settings kept, nothing rendered; the point conversions use real perspective/orthographic math.
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public int cullingMask { get; set; } = -1;
        public RenderTexture targetTexture { get; set; }

        // The first enabled camera tagged MainCamera, else the first enabled camera.
        public static Camera main
        {
            get
            {
                var all = FindObjectsOfType<Camera>();
                return Array.Find(all, c => c.enabled && c.CompareTag("MainCamera")) ?? Array.Find(all, c => c.enabled);
            }
        }

        public void Render() { }

        int PixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        int PixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        float Aspect => PixelHeight > 0 ? (float)PixelWidth / PixelHeight : 1f;
        // Half the view's height at distance z (perspective) or the fixed half height (orthographic).
        float HalfHeight(float z) => orthographic ? orthographicSize : z * (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0);

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var d = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = HalfHeight(d.z);
            if (h == 0f) return new Vector3(0.5f, 0.5f, d.z);
            return new Vector3(0.5f + d.x / (2f * h * Aspect), 0.5f + d.y / (2f * h), d.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float h = HalfHeight(position.z);
            var d = new Vector3((position.x - 0.5f) * 2f * h * Aspect, (position.y - 0.5f) * 2f * h, position.z);
            return transform.position + transform.rotation * d;
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * PixelWidth, v.y * PixelHeight, v.z);
        }
        public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / PixelWidth, position.y / PixelHeight, position.z);
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

        // From the point on the near plane, away from the camera (perspective) or straight ahead (orthographic).
        public Ray ScreenPointToRay(Vector3 pos)
        {
            var origin = ScreenToWorldPoint(new Vector3(pos.x, pos.y, nearClipPlane));
            return new Ray(origin, orthographic ? transform.forward : origin - transform.position);
        }
    }
}
