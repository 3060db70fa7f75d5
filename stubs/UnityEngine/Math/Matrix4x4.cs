// Stand-in for UnityEngine (maths): Matrix4x4 (mRC = row R, column C; points are columns, M * p), for Transform and Camera maths.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Matrix4x4
    {
        public float m00, m10, m20, m30, m01, m11, m21, m31, m02, m12, m22, m32, m03, m13, m23, m33;

        public Matrix4x4(Vector4 column0, Vector4 column1, Vector4 column2, Vector4 column3)
        {
            m00 = column0.x; m10 = column0.y; m20 = column0.z; m30 = column0.w;
            m01 = column1.x; m11 = column1.y; m21 = column1.z; m31 = column1.w;
            m02 = column2.x; m12 = column2.y; m22 = column2.z; m32 = column2.w;
            m03 = column3.x; m13 = column3.y; m23 = column3.z; m33 = column3.w;
        }

        public static Matrix4x4 zero { get { return new Matrix4x4(); } }
        public static Matrix4x4 identity { get { Matrix4x4 m = new Matrix4x4(); m.m00 = m.m11 = m.m22 = m.m33 = 1f; return m; } }

        public float this[int row, int column]
        {
            get { return this[row + column * 4]; }
            set { this[row + column * 4] = value; }
        }

        // Column-major index, as Unity's.
        public float this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return m00; case 1: return m10; case 2: return m20; case 3: return m30;
                    case 4: return m01; case 5: return m11; case 6: return m21; case 7: return m31;
                    case 8: return m02; case 9: return m12; case 10: return m22; case 11: return m32;
                    case 12: return m03; case 13: return m13; case 14: return m23; case 15: return m33;
                    default: throw new IndexOutOfRangeException("Invalid matrix index!");
                }
            }
            set
            {
                switch (index)
                {
                    case 0: m00 = value; break; case 1: m10 = value; break; case 2: m20 = value; break; case 3: m30 = value; break;
                    case 4: m01 = value; break; case 5: m11 = value; break; case 6: m21 = value; break; case 7: m31 = value; break;
                    case 8: m02 = value; break; case 9: m12 = value; break; case 10: m22 = value; break; case 11: m32 = value; break;
                    case 12: m03 = value; break; case 13: m13 = value; break; case 14: m23 = value; break; case 15: m33 = value; break;
                    default: throw new IndexOutOfRangeException("Invalid matrix index!");
                }
            }
        }

        public Vector4 GetRow(int index) { return new Vector4(this[index, 0], this[index, 1], this[index, 2], this[index, 3]); }

        // Translation * Rotation * Scale.
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            Vector3 c0 = q * new Vector3(s.x, 0f, 0f), c1 = q * new Vector3(0f, s.y, 0f), c2 = q * new Vector3(0f, 0f, s.z);
            return new Matrix4x4(new Vector4(c0.x, c0.y, c0.z, 0f), new Vector4(c1.x, c1.y, c1.z, 0f),
                new Vector4(c2.x, c2.y, c2.z, 0f), new Vector4(pos.x, pos.y, pos.z, 1f));
        }


        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            Matrix4x4 r = new Matrix4x4();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    r[i, j] = a[i, 0] * b[0, j] + a[i, 1] * b[1, j] + a[i, 2] * b[2, j] + a[i, 3] * b[3, j];
            return r;
        }

        public static Vector4 operator *(Matrix4x4 m, Vector4 v)
        {
            return new Vector4(
                m.m00 * v.x + m.m01 * v.y + m.m02 * v.z + m.m03 * v.w,
                m.m10 * v.x + m.m11 * v.y + m.m12 * v.z + m.m13 * v.w,
                m.m20 * v.x + m.m21 * v.y + m.m22 * v.z + m.m23 * v.w,
                m.m30 * v.x + m.m31 * v.y + m.m32 * v.z + m.m33 * v.w);
        }

        // Full transform of a point, with the divide by w (for projections).
        public Vector3 MultiplyPoint(Vector3 p)
        {
            Vector4 r = this * new Vector4(p.x, p.y, p.z, 1f);
            // A w of 0 leaves x, y and z undivided here, whereas Unity's MultiplyPoint takes 1/w
            // without a check, so the same input there gives infinite or NaN components.
            float w = r.w == 0f ? 1f : 1f / r.w;
            return new Vector3(r.x * w, r.y * w, r.z * w);
        }

        // Affine transform of a point (bottom row ignored).
        public Vector3 MultiplyPoint3x4(Vector3 p)
        {
            return new Vector3(
                m00 * p.x + m01 * p.y + m02 * p.z + m03,
                m10 * p.x + m11 * p.y + m12 * p.z + m13,
                m20 * p.x + m21 * p.y + m22 * p.z + m23);
        }

        public Vector3 MultiplyVector(Vector3 v)
        {
            return new Vector3(
                m00 * v.x + m01 * v.y + m02 * v.z,
                m10 * v.x + m11 * v.y + m12 * v.z,
                m20 * v.x + m21 * v.y + m22 * v.z);
        }


        // Inverse by Gauss-Jordan elimination in double; a singular matrix gives Matrix4x4.zero.
        public Matrix4x4 inverse
        {
            get
            {
                double[,] a = ToArray(), inv = new double[4, 4];
                for (int i = 0; i < 4; i++) inv[i, i] = 1;
                for (int c = 0; c < 4; c++)
                {
                    int p = Pivot(a, c);
                    if (Math.Abs(a[p, c]) < 1e-30) return zero;
                    Swap(a, p, c); Swap(inv, p, c);
                    double d = a[c, c];
                    for (int k = 0; k < 4; k++) { a[c, k] /= d; inv[c, k] /= d; }
                    for (int r = 0; r < 4; r++)
                    {
                        if (r == c || a[r, c] == 0) continue;
                        double f = a[r, c];
                        for (int k = 0; k < 4; k++) { a[r, k] -= f * a[c, k]; inv[r, k] -= f * inv[c, k]; }
                    }
                }
                Matrix4x4 m = new Matrix4x4();
                for (int r = 0; r < 4; r++) for (int k = 0; k < 4; k++) m[r, k] = (float)inv[r, k];
                return m;
            }
        }

        // Rotation part of an affine matrix, taken from its Z and Y axes (any mirroring is left to lossyScale.x).
        public Quaternion rotation
        {
            get
            {
                Vector3 z = new Vector3(m02, m12, m22), y = new Vector3(m01, m11, m21);
                if (z.sqrMagnitude == 0f || y.sqrMagnitude == 0f) return Quaternion.identity;
                return Quaternion.LookRotation(z, y);
            }
        }

        // Scale along the axes of `rotation`: y and z are the column lengths, x carries the sign of the determinant.
        public Vector3 lossyScale
        {
            get
            {
                Vector3 c0 = new Vector3(m00, m10, m20), c1 = new Vector3(m01, m11, m21), c2 = new Vector3(m02, m12, m22);
                float sx = Vector3.Dot(Vector3.Cross(c1, c2), c0) < 0f ? -c0.magnitude : c0.magnitude;
                return new Vector3(sx, c1.magnitude, c2.magnitude);
            }
        }

        double[,] ToArray()
        {
            double[,] a = new double[4, 4];
            for (int r = 0; r < 4; r++) for (int c = 0; c < 4; c++) a[r, c] = this[r, c];
            return a;
        }

        static int Pivot(double[,] a, int c)
        {
            int p = c;
            for (int r = c + 1; r < 4; r++) if (Math.Abs(a[r, c]) > Math.Abs(a[p, c])) p = r;
            return p;
        }

        static void Swap(double[,] a, int r1, int r2)
        {
            if (r1 == r2) return;
            for (int k = 0; k < 4; k++) { double t = a[r1, k]; a[r1, k] = a[r2, k]; a[r2, k] = t; }
        }

        public override string ToString()
        {
            string s = "";
            for (int r = 0; r < 4; r++)
                s += Mathf.Format(this[r, 0], "F5") + "\t" + Mathf.Format(this[r, 1], "F5") + "\t" + Mathf.Format(this[r, 2], "F5") + "\t" + Mathf.Format(this[r, 3], "F5") + "\n";
            return s;
        }
    }
}
