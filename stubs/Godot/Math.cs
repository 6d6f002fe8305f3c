// Stand-in for the Godot 3 engine's C# math types (no engine here): plain, real math.
using System;
using System.Globalization;

namespace Godot
{
    public static class Mathf
    {
        public const float Pi = 3.14159265358979323846f;

        public static float Abs(float s) { return Math.Abs(s); }
        public static int Abs(int s) { return Math.Abs(s); }
        /// <summary>
        /// NaN gives 0 here, whereas Godot's Mathf.Sign throws ArithmeticException for NaN, as
        /// Math.Sign does.
        /// </summary>
        public static int Sign(float s) { return s < 0 ? -1 : (s > 0 ? 1 : 0); }
        public static float Sin(float s) { return (float)Math.Sin(s); }
        public static float Cos(float s) { return (float)Math.Cos(s); }
        public static float Atan(float s) { return (float)Math.Atan(s); }
        public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
        public static float Sqrt(float s) { return (float)Math.Sqrt(s); }
        public static float Min(float a, float b) { return a < b ? a : b; }
        public static int Min(int a, int b) { return a < b ? a : b; }
        public static float Max(float a, float b) { return a > b ? a : b; }
        public static int Max(int a, int b) { return a > b ? a : b; }
        public static float Clamp(float value, float min, float max) { return value < min ? min : (value > max ? max : value); }
        public static int Clamp(int value, int min, int max) { return value < min ? min : (value > max ? max : value); }
        public static float Lerp(float from, float to, float weight) { return from + (to - from) * weight; }
        public static float MoveToward(float from, float to, float delta)
        {
            return Abs(to - from) <= delta ? to : from + Sign(to - from) * delta;
        }
        internal static string Str(float f) { return f.ToString(CultureInfo.InvariantCulture); }
    }

    public struct Vector2 : IEquatable<Vector2>
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 Zero { get { return new Vector2(0, 0); } }
        public static Vector2 One { get { return new Vector2(1, 1); } }

        public float Length() { return Mathf.Sqrt(x * x + y * y); }

        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
        public static Vector2 operator -(Vector2 v) { return new Vector2(-v.x, -v.y); }
        public static Vector2 operator *(Vector2 a, Vector2 b) { return new Vector2(a.x * b.x, a.y * b.y); }
        public static Vector2 operator *(Vector2 v, float s) { return new Vector2(v.x * s, v.y * s); }
        public static Vector2 operator *(float s, Vector2 v) { return new Vector2(v.x * s, v.y * s); }
        public static Vector2 operator /(Vector2 v, float s) { return new Vector2(v.x / s, v.y / s); }
        public static Vector2 operator /(Vector2 a, Vector2 b) { return new Vector2(a.x / b.x, a.y / b.y); }
        public static bool operator ==(Vector2 a, Vector2 b) { return a.Equals(b); }
        public static bool operator !=(Vector2 a, Vector2 b) { return !a.Equals(b); }

        public bool Equals(Vector2 o) { return x == o.x && y == o.y; }
        public override bool Equals(object obj) { return obj is Vector2 o && Equals(o); }
        public override int GetHashCode() { return HashCode.Combine(x, y); }
        public override string ToString() { return "(" + Mathf.Str(x) + ", " + Mathf.Str(y) + ")"; }
    }

    public struct Vector3 : IEquatable<Vector3>
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 Zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 One { get { return new Vector3(1, 1, 1); } }
        public static Vector3 Up { get { return new Vector3(0, 1, 0); } }
        public static Vector3 Down { get { return new Vector3(0, -1, 0); } }
        public static Vector3 Left { get { return new Vector3(-1, 0, 0); } }
        public static Vector3 Right { get { return new Vector3(1, 0, 0); } }
        public static Vector3 Forward { get { return new Vector3(0, 0, -1); } }
        public static Vector3 Back { get { return new Vector3(0, 0, 1); } }

        public float Length() { return Mathf.Sqrt(x * x + y * y + z * z); }
        public Vector3 Normalized()
        {
            float l = Length();
            return l == 0 ? Zero : new Vector3(x / l, y / l, z / l);
        }
        public float Dot(Vector3 b) { return x * b.x + y * b.y + z * b.z; }
        public Vector3 Cross(Vector3 b) { return new Vector3(y * b.z - z * b.y, z * b.x - x * b.z, x * b.y - y * b.x); }
        public Vector3 Rotated(Vector3 axis, float phi) { return new Basis(axis, phi).Xform(this); }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator -(Vector3 v) { return new Vector3(-v.x, -v.y, -v.z); }
        public static Vector3 operator *(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
        public static Vector3 operator *(Vector3 v, float s) { return new Vector3(v.x * s, v.y * s, v.z * s); }
        public static Vector3 operator *(float s, Vector3 v) { return new Vector3(v.x * s, v.y * s, v.z * s); }
        public static Vector3 operator /(Vector3 v, float s) { return new Vector3(v.x / s, v.y / s, v.z / s); }
        public static Vector3 operator /(Vector3 a, Vector3 b) { return new Vector3(a.x / b.x, a.y / b.y, a.z / b.z); }
        public static bool operator ==(Vector3 a, Vector3 b) { return a.Equals(b); }
        public static bool operator !=(Vector3 a, Vector3 b) { return !a.Equals(b); }

        public bool Equals(Vector3 o) { return x == o.x && y == o.y && z == o.z; }
        public override bool Equals(object obj) { return obj is Vector3 o && Equals(o); }
        public override int GetHashCode() { return HashCode.Combine(x, y, z); }
        public override string ToString() { return "(" + Mathf.Str(x) + ", " + Mathf.Str(y) + ", " + Mathf.Str(z) + ")"; }
    }

    // Column-major: x, y, z are the columns (the basis axes). Element (row r, column c) = column c's component r.
    public struct Basis : IEquatable<Basis>
    {
        public Vector3 x, y, z;

        public Basis(Vector3 column0, Vector3 column1, Vector3 column2) { x = column0; y = column1; z = column2; }

        // Rows given as numbers: r0 = (xx, yx, zx) etc.
        private static Basis FromRows(float xx, float yx, float zx, float xy, float yy, float zy, float xz, float yz, float zz)
        {
            return new Basis(new Vector3(xx, xy, xz), new Vector3(yx, yy, yz), new Vector3(zx, zy, zz));
        }

        // Euler angles in radians, YXZ order: the rotation is Y * X * Z.
        public Basis(Vector3 euler)
        {
            float c = Mathf.Cos(euler.x), s = Mathf.Sin(euler.x);
            Basis xm = FromRows(1, 0, 0, 0, c, -s, 0, s, c);
            c = Mathf.Cos(euler.y); s = Mathf.Sin(euler.y);
            Basis ym = FromRows(c, 0, s, 0, 1, 0, -s, 0, c);
            c = Mathf.Cos(euler.z); s = Mathf.Sin(euler.z);
            Basis zm = FromRows(c, -s, 0, s, c, 0, 0, 0, 1);
            this = ym * xm * zm;
        }

        // Right-handed rotation of phi radians about a normalized axis.
        public Basis(Vector3 axis, float phi)
        {
            Vector3 sq = axis * axis;
            float cos = Mathf.Cos(phi), sin = Mathf.Sin(phi), t = 1 - cos;
            float xx = sq.x + cos * (1 - sq.x), yy = sq.y + cos * (1 - sq.y), zz = sq.z + cos * (1 - sq.z);
            float xyt = axis.x * axis.y * t, xzt = axis.x * axis.z * t, yzt = axis.y * axis.z * t;
            this = FromRows(
                xx, xyt - axis.z * sin, xzt + axis.y * sin,
                xyt + axis.z * sin, yy, yzt - axis.x * sin,
                xzt - axis.y * sin, yzt + axis.x * sin, zz);
        }

        public static Basis Identity { get { return new Basis(Vector3.Right, Vector3.Up, Vector3.Back); } }

        public Vector3 this[int column]
        {
            get { switch (column) { case 0: return x; case 1: return y; case 2: return z; default: throw new IndexOutOfRangeException(); } }
            set { switch (column) { case 0: x = value; break; case 1: y = value; break; case 2: z = value; break; default: throw new IndexOutOfRangeException(); } }
        }

        public Vector3 Row0 { get { return new Vector3(x.x, y.x, z.x); } }
        public Vector3 Row1 { get { return new Vector3(x.y, y.y, z.y); } }
        public Vector3 Row2 { get { return new Vector3(x.z, y.z, z.z); } }

        public Vector3 Xform(Vector3 v) { return x * v.x + y * v.y + z * v.z; }

        public static Basis operator *(Basis a, Basis b) { return new Basis(a.Xform(b.x), a.Xform(b.y), a.Xform(b.z)); }
        public static bool operator ==(Basis a, Basis b) { return a.Equals(b); }
        public static bool operator !=(Basis a, Basis b) { return !a.Equals(b); }

        public float Determinant() { return x.Dot(y.Cross(z)); }
        public Basis Transposed() { return new Basis(Row0, Row1, Row2); }
        public Basis Inverse()
        {
            float det = Determinant();
            if (det == 0) throw new InvalidOperationException("Basis is singular");
            // Rows of the inverse are the cross products of the columns, over det.
            Vector3 r0 = y.Cross(z) / det, r1 = z.Cross(x) / det, r2 = x.Cross(y) / det;
            return new Basis(r0, r1, r2).Transposed();
        }
        public Basis Orthonormalized()
        {
            Vector3 nx = x.Normalized();
            Vector3 ny = (y - nx * nx.Dot(y)).Normalized();
            Vector3 nz = (z - nx * nx.Dot(z) - ny * ny.Dot(z)).Normalized();
            return new Basis(nx, ny, nz);
        }

        // YXZ Euler angles (as Godot 3's get_euler_yxz); m[r][c] is row r, column c.
        public Vector3 GetEuler()
        {
            Basis m = Orthonormalized();
            float m12 = m.z.y;
            if (m12 < 1)
            {
                if (m12 > -1)
                {
                    if (m.x.y == 0 && m.y.x == 0 && m.z.x == 0 && m.x.z == 0 && m.x.x == 1)
                        return new Vector3(Mathf.Atan2(-m12, m.y.y), 0, 0); // pure X rotation
                    return new Vector3((float)Math.Asin(-m12), Mathf.Atan2(m.z.x, m.z.z), Mathf.Atan2(m.x.y, m.y.y));
                }
                return new Vector3(Mathf.Pi * 0.5f, Mathf.Atan2(m.y.x, m.x.x), 0);
            }
            return new Vector3(-Mathf.Pi * 0.5f, -Mathf.Atan2(m.y.x, m.x.x), 0);
        }

        public bool Equals(Basis o) { return x == o.x && y == o.y && z == o.z; }
        public override bool Equals(object obj) { return obj is Basis o && Equals(o); }
        public override int GetHashCode() { return HashCode.Combine(x, y, z); }
        public override string ToString() { return "(" + x + ", " + y + ", " + z + ")"; }
    }

    public struct Transform : IEquatable<Transform>
    {
        public Basis basis;
        public Vector3 origin;

        public Transform(Basis basis, Vector3 origin) { this.basis = basis; this.origin = origin; }

        public static Transform Identity { get { return new Transform(Basis.Identity, Vector3.Zero); } }

        public Vector3 Xform(Vector3 v) { return basis.Xform(v) + origin; }

        public static Transform operator *(Transform a, Transform b)
        {
            return new Transform(a.basis * b.basis, a.Xform(b.origin));
        }
        public static bool operator ==(Transform a, Transform b) { return a.Equals(b); }
        public static bool operator !=(Transform a, Transform b) { return !a.Equals(b); }

        public Transform AffineInverse()
        {
            Basis inv = basis.Inverse();
            return new Transform(inv, inv.Xform(-origin));
        }
        // Rotation about the parent's origin (rotates origin too).
        public Transform Rotated(Vector3 axis, float phi) { return new Transform(new Basis(axis, phi), Vector3.Zero) * this; }
        // Godot 3: translation in the local frame.
        public Transform Translated(Vector3 offset) { return new Transform(basis, origin + basis.Xform(offset)); }

        public bool Equals(Transform o) { return basis == o.basis && origin == o.origin; }
        public override bool Equals(object obj) { return obj is Transform o && Equals(o); }
        public override int GetHashCode() { return HashCode.Combine(basis, origin); }
        public override string ToString() { return basis + " - " + origin; }
    }

    public struct Color : IEquatable<Color>
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }

        // "rrggbb" (a = 1) or "aarrggbb" (ARGB, as Godot 3), optional leading '#'.
        public Color(string html)
        {
            if (html == null) throw new ArgumentNullException(nameof(html));
            string h = html.StartsWith("#") ? html.Substring(1) : html;
            if (h.Length != 6 && h.Length != 8) throw new ArgumentException("Invalid color code: " + html);
            int i = 0;
            a = 1f;
            if (h.Length == 8) { a = Hex8(h, 0); i = 2; }
            r = Hex8(h, i); g = Hex8(h, i + 2); b = Hex8(h, i + 4);
        }

        private static float Hex8(string s, int at)
        {
            return int.Parse(s.Substring(at, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture) / 255f;
        }

        public static bool operator ==(Color a, Color b) { return a.Equals(b); }
        public static bool operator !=(Color a, Color b) { return !a.Equals(b); }

        public bool Equals(Color o) { return r == o.r && g == o.g && b == o.b && a == o.a; }
        public override bool Equals(object obj) { return obj is Color o && Equals(o); }
        public override int GetHashCode() { return HashCode.Combine(r, g, b, a); }
        public override string ToString()
        {
            return "(" + Mathf.Str(r) + ", " + Mathf.Str(g) + ", " + Mathf.Str(b) + ", " + Mathf.Str(a) + ")";
        }
    }
}
