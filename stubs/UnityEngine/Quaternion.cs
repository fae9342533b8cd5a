// Stand-in for Unity's math types (the engine is not rebuilt): UnityEngine.Quaternion.
using System;

namespace UnityEngine
{
    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

        // Degrees; as Unity: rotate about z, then x, then y.
        public static Quaternion Euler(float x, float y, float z)
        {
            return Axis(0f, 1f, 0f, y) * Axis(1f, 0f, 0f, x) * Axis(0f, 0f, 1f, z);
        }

        public static Quaternion Euler(Vector3 euler)
        {
            return Euler(euler.x, euler.y, euler.z);
        }

        public Vector3 eulerAngles
        {
            get
            {
                // Rotation matrix m = Ry * Rx * Rz; m12 = -sin(x).
                double m12 = 2.0 * ((double)y * z - (double)x * w);
                double ex, ey, ez;
                if (Math.Abs(m12) < 0.999999)
                {
                    ex = Math.Asin(-m12);
                    ey = Math.Atan2(2.0 * ((double)x * z + (double)y * w), 1.0 - 2.0 * ((double)x * x + (double)y * y));
                    ez = Math.Atan2(2.0 * ((double)x * y + (double)z * w), 1.0 - 2.0 * ((double)x * x + (double)z * z));
                }
                else
                {
                    ex = m12 < 0.0 ? Math.PI / 2.0 : -Math.PI / 2.0;
                    ey = Math.Atan2(-2.0 * ((double)x * z - (double)y * w), 1.0 - 2.0 * ((double)y * y + (double)z * z));
                    ez = 0.0;
                }
                return new Vector3(MakePositive(ex), MakePositive(ey), MakePositive(ez));
            }
            set
            {
                this = Euler(value);
            }
        }

        public static Quaternion Inverse(Quaternion rotation)
        {
            return new Quaternion(-rotation.x, -rotation.y, -rotation.z, rotation.w);
        }

        // As Unity: z along forward, x = up x z; when up is parallel to forward, the shortest turn from (0, 0, 1).
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            float mag = forward.magnitude;
            if (mag < 0.00001f)
            {
                // A zero-length forward gives identity here with nothing logged; Unity also
                // returns identity but logs a "Look rotation viewing vector is zero" message.
                return identity;
            }
            Vector3 fz = forward / mag;
            Vector3 fx = Vector3.Cross(upwards, fz);
            float xmag = fx.magnitude;
            if (xmag < 0.00001f)
            {
                if (fz.z < -0.999999f)
                {
                    return new Quaternion(1f, 0f, 0f, 0f);
                }
                return Normalize(new Quaternion(-fz.y, fz.x, 0f, 1f + fz.z));
            }
            fx = fx / xmag;
            return FromBasis(fx, Vector3.Cross(fz, fx), fz);
        }

        public static Quaternion operator *(Quaternion lhs, Quaternion rhs)
        {
            return new Quaternion(
                lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
                lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
                lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
                lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);
        }

        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            float x2 = rotation.x * 2f;
            float y2 = rotation.y * 2f;
            float z2 = rotation.z * 2f;
            float xx = rotation.x * x2;
            float yy = rotation.y * y2;
            float zz = rotation.z * z2;
            float xy = rotation.x * y2;
            float xz = rotation.x * z2;
            float yz = rotation.y * z2;
            float wx = rotation.w * x2;
            float wy = rotation.w * y2;
            float wz = rotation.w * z2;
            return new Vector3(
                (1f - (yy + zz)) * point.x + (xy - wz) * point.y + (xz + wy) * point.z,
                (xy + wz) * point.x + (1f - (xx + zz)) * point.y + (yz - wx) * point.z,
                (xz - wy) * point.x + (yz + wx) * point.y + (1f - (xx + yy)) * point.z);
        }

        static Quaternion Axis(float ax, float ay, float az, float degrees)
        {
            double half = degrees * Math.PI / 360.0;
            float s = (float)Math.Sin(half);
            return new Quaternion(ax * s, ay * s, az * s, (float)Math.Cos(half));
        }

        // Unity's Internal_MakePositive: into [0, 360), leaving values within 0.0001 rad of 0 / 360 near 0.
        static float MakePositive(double radians)
        {
            float degrees = (float)(radians * 180.0 / Math.PI);
            float negativeFlip = -0.0001f * Mathf.Rad2Deg;
            if (degrees < negativeFlip)
            {
                degrees += 360f;
            }
            else if (degrees > 360f + negativeFlip)
            {
                degrees -= 360f;
            }
            return degrees;
        }

        static Quaternion Normalize(Quaternion q)
        {
            float mag = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return new Quaternion(q.x / mag, q.y / mag, q.z / mag, q.w / mag);
        }

        // The rotation whose matrix has the columns ax, ay, az.
        static Quaternion FromBasis(Vector3 ax, Vector3 ay, Vector3 az)
        {
            float trace = ax.x + ay.y + az.z;
            float s;
            if (trace > 0f)
            {
                s = (float)Math.Sqrt(trace + 1f) * 2f;
                return new Quaternion((ay.z - az.y) / s, (az.x - ax.z) / s, (ax.y - ay.x) / s, 0.25f * s);
            }
            if (ax.x > ay.y && ax.x > az.z)
            {
                s = (float)Math.Sqrt(1f + ax.x - ay.y - az.z) * 2f;
                return new Quaternion(0.25f * s, (ay.x + ax.y) / s, (az.x + ax.z) / s, (ay.z - az.y) / s);
            }
            if (ay.y > az.z)
            {
                s = (float)Math.Sqrt(1f + ay.y - ax.x - az.z) * 2f;
                return new Quaternion((ay.x + ax.y) / s, 0.25f * s, (az.y + ay.z) / s, (az.x - ax.z) / s);
            }
            s = (float)Math.Sqrt(1f + az.z - ax.x - ay.y) * 2f;
            return new Quaternion((az.x + ax.z) / s, (az.y + ay.z) / s, 0.25f * s, (ax.y - ay.x) / s);
        }
    }
}
