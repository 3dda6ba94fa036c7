// A stand-in for the Unity engine, not Unity: vectors, rotations about z, Mathf and Random.
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    // Only turns about z, the one axis a 2D game turns on.
    public struct Quaternion
    {
        float _degrees;

        public static Quaternion identity => default;

        /// <summary>
        /// Only the z angle is kept and x and y are dropped, unlike Unity's Euler, which turns
        /// about all three axes.
        /// </summary>
        public static Quaternion Euler(float x, float y, float z) => new Quaternion { _degrees = z };
        public static Quaternion Inverse(Quaternion q) => Euler(0, 0, -q._degrees);
        public static Quaternion operator *(Quaternion a, Quaternion b) => Euler(0, 0, a._degrees + b._degrees);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            // Rounded so that quarter turns land exactly on whole numbers.
            double radians = q._degrees * Math.PI / 180;
            float cos = (float)Math.Round(Math.Cos(radians), 6), sin = (float)Math.Round(Math.Sin(radians), 6);
            return new Vector3(cos * v.x - sin * v.y, sin * v.x + cos * v.y, v.z);
        }
    }

    public static class Mathf
    {
        public static float Round(float f) => (float)Math.Round(f);
        public static float Floor(float f) => (float)Math.Floor(f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0, 1);
    }

    public static class Random
    {
        static readonly System.Random _random = new System.Random();

        /// <summary>
        /// Only the int overload; Unity also has a float Range, which can return the max.
        /// </summary>
        public static int Range(int minInclusive, int maxExclusive) => _random.Next(minInclusive, maxExclusive);

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 v;
                do
                {
                    v = new Vector3(Next(), Next(), Next());
                } while (v.x * v.x + v.y * v.y + v.z * v.z > 1);
                return v;
            }
        }

        static float Next() => (float)_random.NextDouble() * 2 - 1;
    }
}
