// Stand-in for the Unity engine (which these machines cannot run): vectors, rotations, matrices and math helpers.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 down => new Vector3(0, -1, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public static Vector3 back => new Vector3(0, 0, -1);
        public static Vector3 left => new Vector3(-1, 0, 0);
        public static Vector3 right => new Vector3(1, 0, 0);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).magnitude < 1e-5f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

        public override bool Equals(object other) => other is Vector3 v && x == v.x && y == v.y && z == v.z;
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);

        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);

        public Vector3 normalized
        {
            get
            {
                float m = magnitude;
                return m > 1e-5f ? this / m : zero;
            }
        }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Mathf.Clamp(t, 0, 1);
            return a + (b - a) * t;
        }

        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

        public static float Angle(Vector3 from, Vector3 to)
        {
            double denom = (double)from.magnitude * to.magnitude;
            if (denom < 1e-15)
            {
                return 0;
            }
            double cos = Math.Clamp(Dot(from, to) / denom, -1.0, 1.0);
            return (float)(Math.Acos(cos) * 180.0 / Math.PI);
        }

        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            Vector3 d = target - current;
            float dist = d.magnitude;
            if (dist <= maxDistanceDelta || dist == 0)
            {
                return target;
            }
            return current + d / dist * maxDistanceDelta;
        }

        public static Vector3 Cross(Vector3 a, Vector3 b) =>
            new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        public static Quaternion LookRotation(Vector3 forward)
        {
            Vector3 f = forward.normalized;
            // A zero forward vector gives identity here without a word, while the engine also logs
            // a message that the look rotation viewing vector is zero.
            if (f.magnitude == 0)
            {
                return identity;
            }
            Vector3 r = Vector3.Cross(Vector3.up, f);
            // Looking straight up or down: keep world right as the right axis.
            r = r.magnitude < 1e-6f ? Vector3.right : r.normalized;
            Vector3 u = Vector3.Cross(f, r);
            // Rows of a System.Numerics (row-vector) matrix are the images of the x, y and z axes.
            var m = new System.Numerics.Matrix4x4(r.x, r.y, r.z, 0, u.x, u.y, u.z, 0, f.x, f.y, f.z, 0, 0, 0, 0, 1);
            var q = System.Numerics.Quaternion.Normalize(System.Numerics.Quaternion.CreateFromRotationMatrix(m));
            return new Quaternion(q.X, q.Y, q.Z, q.W);
        }

        public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
        {
            t = Mathf.Clamp(t, 0, 1);
            if (a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w < 0)
            {
                b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
            }
            var q = new System.Numerics.Quaternion(
                a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t, a.w + (b.w - a.w) * t);
            q = System.Numerics.Quaternion.Normalize(q);
            return new Quaternion(q.X, q.Y, q.Z, q.W);
        }

        public static Quaternion FromToRotation(Vector3 from, Vector3 to)
        {
            Vector3 a = from.normalized, b = to.normalized;
            if (a.magnitude == 0 || b.magnitude == 0)
            {
                return identity;
            }
            float d = Vector3.Dot(a, b);
            if (d < -1 + 1e-6f)
            {
                // Opposite directions: turn half way round any axis perpendicular to from.
                Vector3 axis = Vector3.Cross(a, Vector3.right);
                if (axis.magnitude < 1e-3f)
                {
                    axis = Vector3.Cross(a, Vector3.up);
                }
                axis = axis.normalized;
                return new Quaternion(axis.x, axis.y, axis.z, 0);
            }
            Vector3 c = Vector3.Cross(a, b);
            var q = System.Numerics.Quaternion.Normalize(new System.Numerics.Quaternion(c.x, c.y, c.z, 1 + d));
            return new Quaternion(q.X, q.Y, q.Z, q.W);
        }

        public static Quaternion Euler(float x, float y, float z)
        {
            const float h = MathF.PI / 360f;
            var qx = new Quaternion(MathF.Sin(x * h), 0, 0, MathF.Cos(x * h));
            var qy = new Quaternion(0, MathF.Sin(y * h), 0, MathF.Cos(y * h));
            var qz = new Quaternion(0, 0, MathF.Sin(z * h), MathF.Cos(z * h));
            return qy * qx * qz;
        }

        public Vector3 eulerAngles
        {
            get
            {
                // Rotation matrix of R = Ry * Rx * Rz: m12 = -sin(x), m10/m11 give z, m02/m22 give y.
                double n = Math.Sqrt((double)x * x + (double)y * y + (double)z * z + (double)w * w);
                double qx = x / n, qy = y / n, qz = z / n, qw = w / n;
                double m12 = 2 * (qy * qz - qw * qx);
                double ax = Math.Asin(Math.Clamp(-m12, -1.0, 1.0)), ay, az;
                if (Math.Abs(m12) < 1 - 1e-12)
                {
                    ay = Math.Atan2(2 * (qx * qz + qw * qy), 1 - 2 * (qx * qx + qy * qy));
                    az = Math.Atan2(2 * (qx * qy + qw * qz), 1 - 2 * (qx * qx + qz * qz));
                }
                else
                {
                    ay = Math.Atan2(-2 * (qx * qz - qw * qy), 1 - 2 * (qy * qy + qz * qz));
                    az = 0;
                }
                return new Vector3(Wrap(ax), Wrap(ay), Wrap(az));
            }
            set
            {
                this = Euler(value.x, value.y, value.z);
            }
        }

        private static float Wrap(double radians)
        {
            double d = radians * 180.0 / Math.PI % 360.0;
            float f = (float)(d < 0 ? d + 360.0 : d);
            return f >= 360f || f == 0f ? 0f : f; // also turns -0 into 0
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var u = new Vector3(q.x, q.y, q.z);
            Vector3 t = 2 * Vector3.Cross(u, v);
            return v + q.w * t + Vector3.Cross(u, t);
        }

        /// <summary>
        /// The absolute value of the dot product makes q and -q, which describe the same rotation,
        /// compare equal here, while the engine tests the plain dot product and calls them unequal.
        /// </summary>
        public static bool operator ==(Quaternion a, Quaternion b) =>
            MathF.Abs(a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w) > 1 - 1e-6f;
        public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);

        public override bool Equals(object other) => other is Quaternion q && x == q.x && y == q.y && z == q.z && w == q.w;
        public override int GetHashCode() => HashCode.Combine(x, y, z, w);
    }

    public struct Matrix4x4
    {
        // Stored in column-vector convention (point p maps to m * p), so products compose like the engine's.
        private System.Numerics.Matrix4x4 m;

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            Vector3 c0 = q * Vector3.right * s.x, c1 = q * Vector3.up * s.y, c2 = q * Vector3.forward * s.z;
            return new Matrix4x4
            {
                m = new System.Numerics.Matrix4x4(
                    c0.x, c1.x, c2.x, pos.x,
                    c0.y, c1.y, c2.y, pos.y,
                    c0.z, c1.z, c2.z, pos.z,
                    0, 0, 0, 1)
            };
        }

        public Vector3 MultiplyPoint(Vector3 p)
        {
            float w = m.M41 * p.x + m.M42 * p.y + m.M43 * p.z + m.M44;
            return new Vector3(
                m.M11 * p.x + m.M12 * p.y + m.M13 * p.z + m.M14,
                m.M21 * p.x + m.M22 * p.y + m.M23 * p.z + m.M24,
                m.M31 * p.x + m.M32 * p.y + m.M33 * p.z + m.M34) / w;
        }

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) => new Matrix4x4 { m = a.m * b.m };
    }

    public static class Mathf
    {
        public static float Abs(float f) => MathF.Abs(f);
        public static float Max(float a, float b) => MathF.Max(a, b);
        public static float Sign(float f) => f >= 0 ? 1f : -1f;

        public static float Clamp(float value, float min, float max)
        {
            if (value < min)
            {
                return min;
            }
            return value > max ? max : value;
        }

        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0, 1);
    }

    public static class Random
    {
        private static readonly System.Random rng = new System.Random();

        public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);

        // Next(0, int.MaxValue) tops out at int.MaxValue - 1, so dividing by that reaches 1 inclusive.
        public static float Range(float min, float max) =>
            min + (float)(rng.Next(0, int.MaxValue) / (double)(int.MaxValue - 1)) * (max - min);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b)
            : this(r, g, b, 1f)
        {
        }

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }
}
