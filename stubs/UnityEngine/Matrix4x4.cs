// Stand-in for the Unity engine: 4x4 matrices. Written for DomeShift from its callers; not Unity's code.
using System;

namespace UnityEngine;

public struct Matrix4x4 {
    public float m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33;

    public static Matrix4x4 zero => new Matrix4x4();
    public static Matrix4x4 identity => new Matrix4x4 { m00 = 1f, m11 = 1f, m22 = 1f, m33 = 1f };

    public static Matrix4x4 Scale(Vector3 s) => new Matrix4x4 { m00 = s.x, m11 = s.y, m22 = s.z, m33 = 1f };

    // Row-major copies of the 16 values.
    float[] ToArray() => new[] { m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33 };
    static Matrix4x4 FromArray(float[] a) => new Matrix4x4 {
        m00 = a[0], m01 = a[1], m02 = a[2], m03 = a[3], m10 = a[4], m11 = a[5], m12 = a[6], m13 = a[7],
        m20 = a[8], m21 = a[9], m22 = a[10], m23 = a[11], m30 = a[12], m31 = a[13], m32 = a[14], m33 = a[15]
    };

    public Matrix4x4 inverse {
        get {
            float[] m = ToArray();
            double[,] a = new double[4, 8];
            for (int r = 0; r < 4; r++) {
                for (int c = 0; c < 4; c++) a[r, c] = m[r * 4 + c];
                a[r, r + 4] = 1.0;
            }
            for (int c = 0; c < 4; c++) {
                int p = c;
                for (int r = c + 1; r < 4; r++) if (Math.Abs(a[r, c]) > Math.Abs(a[p, c])) p = r;
                if (Math.Abs(a[p, c]) < 1e-30) return zero;
                for (int k = 0; k < 8; k++) (a[c, k], a[p, k]) = (a[p, k], a[c, k]);
                double d = a[c, c];
                for (int k = 0; k < 8; k++) a[c, k] /= d;
                for (int r = 0; r < 4; r++) {
                    double f = a[r, c];
                    if (r != c && f != 0.0) for (int k = 0; k < 8; k++) a[r, k] -= f * a[c, k];
                }
            }
            for (int i = 0; i < 16; i++) m[i] = (float)a[i / 4, i % 4 + 4];
            return FromArray(m);
        }
    }

    public Vector3 MultiplyPoint3x4(Vector3 p) => MultiplyVector(p) + new Vector3(m03, m13, m23);
    public Vector3 MultiplyVector(Vector3 v) => new Vector3(
        m00 * v.x + m01 * v.y + m02 * v.z,
        m10 * v.x + m11 * v.y + m12 * v.z,
        m20 * v.x + m21 * v.y + m22 * v.z);

    // Approximate, as Unity's: each column's squared distance below 1e-10.
    public static bool operator ==(Matrix4x4 lhs, Matrix4x4 rhs) {
        float[] a = lhs.ToArray(), b = rhs.ToArray();
        for (int c = 0; c < 4; c++) {
            float s = 0f;
            for (int r = 0; r < 16; r += 4) s += (a[r + c] - b[r + c]) * (a[r + c] - b[r + c]);
            if (!(s < 1e-10f)) return false;
        }
        return true;
    }
    public static bool operator !=(Matrix4x4 lhs, Matrix4x4 rhs) => !(lhs == rhs);

    public override bool Equals(object other) =>
        other is Matrix4x4 m && ((ReadOnlySpan<float>)ToArray()).SequenceEqual(m.ToArray());
    public override int GetHashCode() {
        var h = new HashCode();
        foreach (float f in ToArray()) h.Add(f);
        return h.ToHashCode();
    }
}
