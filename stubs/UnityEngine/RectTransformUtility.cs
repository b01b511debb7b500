// Stand-in for the Unity engine (RectTransformUtility): not Unity's code; screen/rect conversions over the Camera stand-in's mapping.
// With no camera (a screen-space overlay canvas) world units are screen pixels.
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
            => cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);

        // The screen point's ray meets the rect's plane; the meeting point in the rect's local space. False if the ray runs along the plane.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 l_world)) return false;
            localPoint = rect.InverseTransformPoint(l_world);
            return true;
        }

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            Ray l_ray = cam == null
                ? new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), Vector3.forward)
                : cam.ScreenPointToRay(screenPoint);
            Vector3 l_normal = rect.rotation * Vector3.forward;
            float l_along = Vector3.Dot(l_ray.direction, l_normal);
            worldPoint = Vector3.zero;
            if (Mathf.Abs(l_along) < 1e-6f) return false;
            worldPoint = l_ray.GetPoint(Vector3.Dot(rect.position - l_ray.origin, l_normal) / l_along);
            return true;
        }
    }
}
