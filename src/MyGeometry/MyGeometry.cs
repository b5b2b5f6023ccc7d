using UnityEngine;

namespace MyGeometry
{
    /// <summary>
    /// A 2D line through a base point along a unit direction. start and end mark a segment on it:
    /// at first the two points it was made from, then whatever SetPoints puts there.
    /// </summary>
    public class Line2
    {
        public Vector2 start;
        public Vector2 end;
        Vector2 origin;
        Vector2 direction;

        /// <summary>
        /// The line through p1 and p2, based at p1 and directed towards p2. Equal points give a
        /// zero direction, and every distance is then measured to p1.
        /// </summary>
        public Line2(Vector2 p1, Vector2 p2)
        {
            origin = p1;
            direction = (p2 - p1).normalized;
            start = p1;
            end = p2;
        }

        public Line2(Line2 line)
        {
            origin = line.origin;
            direction = line.direction;
            start = line.start;
            end = line.end;
        }

        /// <summary>
        /// Perpendicular distance from p to the infinite line.
        /// </summary>
        public float DistanceToLine(Vector2 p)
        {
            Vector2 d = p - origin;
            return Mathf.Abs(d.x * direction.y - d.y * direction.x);
        }

        /// <summary>
        /// Where p projects onto the line, as the signed distance from the base point along the
        /// direction. E.g. the line through (0,0) and (2,0) gives 3 for (3,5).
        /// </summary>
        public float ComputeT(Vector2 p)
        {
            return Vector2.Dot(p - origin, direction);
        }

        /// <summary>
        /// Puts start and end at the points of parameters tMin and tMax (see ComputeT).
        /// </summary>
        public void SetPoints(float tMin, float tMax)
        {
            start = origin + direction * tMin;
            end = origin + direction * tMax;
        }
    }

    /// <summary>
    /// A 3D line through a point along a unit direction, with a segment start..end on it that
    /// begins as point..point + direction.
    /// </summary>
    public class Line3
    {
        public Vector3 start;
        public Vector3 end;
        Vector3 origin;
        Vector3 direction;

        /// <summary>
        /// The direction is normalized again, so distances and parameters are in the points' units
        /// even if it was not quite unit.
        /// </summary>
        public Line3(Vector3 point, Vector3 unitDirection)
        {
            origin = point;
            direction = unitDirection.normalized;
            start = point;
            end = point + direction;
        }

        public Line3 Copy()
        {
            Line3 line = new Line3(origin, direction);
            line.start = start;
            line.end = end;
            return line;
        }

        /// <summary>
        /// Perpendicular distance from p to the infinite line.
        /// </summary>
        public float DistanceToLine(Vector3 p)
        {
            return Vector3.Cross(p - origin, direction).magnitude;
        }

        /// <summary>
        /// Signed distance from the base point to p's projection, along the direction.
        /// </summary>
        public float ComputeT(Vector3 p)
        {
            return Vector3.Dot(p - origin, direction);
        }

        /// <summary>
        /// Puts start and end at the points of parameters tMin and tMax (see ComputeT).
        /// </summary>
        public void SetPoints(float tMin, float tMax)
        {
            start = origin + direction * tMin;
            end = origin + direction * tMax;
        }
    }

    public static class Utility
    {
        /// <summary>
        /// True if any component is NaN.
        /// </summary>
        public static bool IsNull(Vector3 v)
        {
            return float.IsNaN(v.x) || float.IsNaN(v.y) || float.IsNaN(v.z);
        }
    }
}
