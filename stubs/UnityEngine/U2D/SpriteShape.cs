// Stand-in for Unity's 2D SpriteShape package (UnityEngine.U2D): not Unity's code; the controller holds its spline,
// the renderer its color. Nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.U2D
{
    public enum ShapeTangentMode { Linear, Continuous, Broken }

    // Control points with tangents that are offsets from their point.
    public class Spline
    {
        private class Point
        {
            public Vector3 position, leftTangent, rightTangent;
            public ShapeTangentMode mode;
            public float height = 1f;
        }

        private readonly List<Point> m_points = new List<Point>();

        public int GetPointCount() => m_points.Count;
        public void Clear() => m_points.Clear();
        /// <summary>
        /// Any position is accepted here. The SpriteShape package's spline rejects a point placed
        /// too close to a neighbour.
        /// </summary>
        public void InsertPointAt(int index, Vector3 point) => m_points.Insert(index, new Point { position = point });
        public void RemovePointAt(int index) => m_points.RemoveAt(index);
        public Vector3 GetPosition(int index) => m_points[index].position;
        public void SetPosition(int index, Vector3 point) => m_points[index].position = point;
        public Vector3 GetLeftTangent(int index) => m_points[index].leftTangent;
        public void SetLeftTangent(int index, Vector3 tangent) => m_points[index].leftTangent = tangent;
        public Vector3 GetRightTangent(int index) => m_points[index].rightTangent;
        public void SetRightTangent(int index, Vector3 tangent) => m_points[index].rightTangent = tangent;
        public ShapeTangentMode GetTangentMode(int index) => m_points[index].mode;
        public void SetTangentMode(int index, ShapeTangentMode mode) => m_points[index].mode = mode;
        public float GetHeight(int index) => m_points[index].height;
        public void SetHeight(int index, float value) => m_points[index].height = value;
    }

    public class SpriteShapeController : MonoBehaviour
    {
        public Spline spline { get; } = new Spline();
    }

    public class SpriteShapeRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
    }
}
