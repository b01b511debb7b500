// Stand-in for the Unity engine (Camera): not Unity's code; maps between screen, viewport and world for an
// orthographic camera from its transform, orthographicSize and pixel rect (the whole Screen unless set). Nothing is drawn.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private Rect? m_pixelRect;

        // The first enabled camera tagged MainCamera.
        public static Camera main
        {
            get
            {
                foreach (Camera l_camera in FindObjectsByType<Camera>(FindObjectsSortMode.InstanceID))
                {
                    if (l_camera != null && l_camera.isActiveAndEnabled && l_camera.CompareTag("MainCamera")) return l_camera;
                }
                return null;
            }
        }

        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public RenderTexture targetTexture { get; set; }

        public Rect pixelRect
        {
            get
            {
                if (m_pixelRect.HasValue) return m_pixelRect.Value;
                if (targetTexture != null) return new Rect(0f, 0f, targetTexture.width, targetTexture.height);
                return new Rect(0f, 0f, Screen.width, Screen.height);
            }
            set => m_pixelRect = value;
        }

        public int pixelWidth => (int)pixelRect.width;
        public int pixelHeight => (int)pixelRect.height;
        public float aspect => pixelRect.height > 0f ? pixelRect.width / pixelRect.height : 1f;

        public void Render() { }

        // Viewport (0..1 across the pixel rect, z = distance along the view) to world.
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float l_halfHeight = orthographicSize, l_halfWidth = orthographicSize * aspect;
            Vector3 l_local = new Vector3((position.x - 0.5f) * 2f * l_halfWidth, (position.y - 0.5f) * 2f * l_halfHeight, position.z);
            return transform.position + transform.rotation * l_local;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 l_local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float l_halfHeight = orthographicSize, l_halfWidth = orthographicSize * aspect;
            return new Vector3(l_local.x / (2f * l_halfWidth) + 0.5f, l_local.y / (2f * l_halfHeight) + 0.5f, l_local.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect l_rect = pixelRect;
            return new Vector3((position.x - l_rect.x) / l_rect.width, (position.y - l_rect.y) / l_rect.height, position.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect l_rect = pixelRect;
            return new Vector3(l_rect.x + position.x * l_rect.width, l_rect.y + position.y * l_rect.height, position.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));
        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));

        // An orthographic ray starts on the camera's plane and looks along its forward axis.
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 l_origin = ScreenToWorldPoint(new Vector3(position.x, position.y, 0f));
            return new Ray(l_origin, transform.rotation * Vector3.forward);
        }
    }
}
