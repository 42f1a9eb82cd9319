/*
 * Small static 2D helpers: Rotate turns a vector clockwise by radians, DeltaAngle returns the
 * signed radian angle between two vectors in that same convention, and Ratio gives x's unclamped
 * position between a and b.
 */
using UnityEngine;
using System;


namespace UnityEngine
{
    class ZMathUtils
    {
        static private Vector2 half = new Vector2(0.5f, 0.5f);
        static public Vector2 Half { get { return ZMathUtils.half; } }

        /// <summary>
        /// Example: v = (1, 0), rad = π/2 gives (0, −1).
        /// </summary>
        static public Vector2 Rotate(Vector2 v, float rad)
        {
            float fCos = Mathf.Cos(rad);
            float fSin = Mathf.Sin(rad);

            float fX = v.x * fCos + v.y * fSin;
            float fY = -v.x * fSin + v.y * fCos;

            return new Vector2(fX, fY);
        }

        static public float DeltaAngle(Vector2 from, Vector2 to)
        {
            float fAngle = Vector2.Angle(from, to) * Mathf.Deg2Rad;

            Vector3 v0 = new Vector3(from.x, from.y, 0);
            Vector3 v1 = new Vector3(to.x, to.y, 0);

            float z = Vector3.Cross(v0, v1).z;

            // Counterclockwise turns come out negative, so Rotate(from, result) points along to.
            return (z > 0) ? -fAngle : fAngle;
        }

        /// <summary>
        /// Example: a = 2, b = 6, x = 4 gives 0.5.
        /// </summary>
        static public double Ratio(double x, double a, double b)
        {
            return (x - a) / (b - a);
        }

        static public float Ratio(float x, float a, float b)
        {
            return (x - a) / (b - a);
        }
    }
}
