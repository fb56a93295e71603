/*
 * Maps an angle in degrees and a radius to a point on a circle around a center, in the XZ plane,
 * the XY plane or 2D. It also measures signed angles on those planes using the same convention: 0
 * lies on the second axis (Z or Y) and angles increase toward +X.
 */
using UnityEngine;

namespace AlvoLio.Tools
{
    public static class LANRIRIA_CircularTools
    {
        public static Vector3 GetPointOnCircleXZ(float angle, float radius, Vector3 center)
        {
            float angleConverted = angle * Mathf.Deg2Rad;
            // At 0 degrees this is (0,0,1) and at 90 it is (1,0,0), so the angle starts on +Z and
            // turns toward +X.
            Vector3 newPoint = new Vector3(Mathf.Sin(angleConverted), 0, Mathf.Cos(angleConverted));
            return center + newPoint * radius;
        }

        public static Vector3 GetRandomPointOnCircleXZ(float radius, Vector3 center)
        {
            // With int arguments Random.Range excludes the maximum, so the angle is a whole degree
            // from 0 to 359.
            return GetPointOnCircleXZ(Random.Range(0, 360), radius, center);
        }

        public static Vector3 GetPointOnCircleXY(float angle, float radius, Vector3 center)
        {
            float angleConverted = angle * Mathf.Deg2Rad;
            Vector3 newPoint = new Vector3(Mathf.Sin(angleConverted), Mathf.Cos(angleConverted), 0);
            return center + newPoint * radius;
        }

        public static Vector3 GetRandomPointOnCircleXY(float radius, Vector3 center)
        {
            return GetPointOnCircleXY(Random.Range(0, 360), radius, center);
        }

        // 2D
        public static Vector2 GetPointOnCircle2D(float angle, float radius, Vector2 center)
        {
            float angleConverted = angle * Mathf.Deg2Rad;
            Vector3 newPoint = new Vector2(Mathf.Sin(angleConverted), Mathf.Cos(angleConverted));
            return center + (Vector2)newPoint * radius;
        }

        public static float GetAngleBetweenVectorsOnPlaneXZ(Vector3 first, Vector3 second)
        {
            // SignedAngle is positive counterclockwise, so negating it matches the circle
            // functions. Example: first (0,0,1) and second (1,0,0) give -(-90) = 90, the angle
            // GetPointOnCircleXZ maps to +X. Y is ignored.
            return -Vector2.SignedAngle(new Vector2(first.x, first.z), new Vector2(second.x, second.z));
        }

        public static float GetAngleBetweenVectorsOnPlaneXY(Vector3 first, Vector3 second)
        {
            return -Vector2.SignedAngle(new Vector2(first.x, first.y), new Vector2(second.x, second.y));
        }
    }
}
