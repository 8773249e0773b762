// Stand-in for AutoCAD's .NET geometry API (Autodesk.AutoCAD.Geometry): only the members that the
// plug-ins in this repository call, plus what the stand-in host needs. Not Autodesk's code.
using System;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point2d
    {
        public Point2d(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
    }

    public struct Point3d
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public double DistanceTo(Point3d p) => (p - this).Length;

        internal Point3d TransformBy(Matrix3d m) => new Point3d(
            m[0, 0] * X + m[0, 1] * Y + m[0, 2] * Z + m[0, 3],
            m[1, 0] * X + m[1, 1] * Y + m[1, 2] * Z + m[1, 3],
            m[2, 0] * X + m[2, 1] * Y + m[2, 2] * Z + m[2, 3]);

        // Equal within the global point tolerance.
        public static bool operator ==(Point3d a, Point3d b) => a.DistanceTo(b) < Tolerance.Global.EqualPoint;
        public static bool operator !=(Point3d a, Point3d b) => !(a == b);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public override bool Equals(object o) => o is Point3d p && this == p;
        public override int GetHashCode() => 0;
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        internal double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        /// <summary>Applies the matrix's linear part only: a vector has no position to displace.</summary>
        public Vector3d TransformBy(Matrix3d m) => new Vector3d(
            m[0, 0] * X + m[0, 1] * Y + m[0, 2] * Z,
            m[1, 0] * X + m[1, 1] * Y + m[1, 2] * Z,
            m[2, 0] * X + m[2, 1] * Y + m[2, 2] * Z);
    }

    /// <summary>An affine 4x4 matrix; points are columns, so a * b applies b first.</summary>
    public struct Matrix3d
    {
        private readonly double[] e; // row-major 4x4; null stands for the identity

        private Matrix3d(double[] e) { this.e = e; }

        internal double this[int r, int c] => e == null ? (r == c ? 1 : 0) : e[r * 4 + c];

        public static Matrix3d Identity => new Matrix3d(null);

        public static Matrix3d Displacement(Vector3d v) => Affine(1, 0, 0, 0, 1, 0, 0, 0, 1, v.X, v.Y, v.Z);

        /// <summary>Turns about the world Z axis through the origin (the host's UCS command).</summary>
        internal static Matrix3d RotationAboutZ(double radians)
        {
            double c = Math.Cos(radians), s = Math.Sin(radians);
            return Affine(c, -s, 0, s, c, 0, 0, 0, 1, 0, 0, 0);
        }

        internal static Matrix3d Scaling(double f) => Affine(f, 0, 0, 0, f, 0, 0, 0, f, 0, 0, 0);

        private static Matrix3d Affine(double a, double b, double c, double d, double e, double f,
            double g, double h, double i, double tx, double ty, double tz)
            => new Matrix3d(new[] { a, b, c, tx, d, e, f, ty, g, h, i, tz, 0, 0, 0, 1 });

        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            var r = new double[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        r[i * 4 + j] += a[i, k] * b[k, j];
            return new Matrix3d(r);
        }

        public Matrix3d Inverse()
        {
            // The linear part is inverted by its adjugate; the displacement is taken back through it.
            double a = this[0, 0], b = this[0, 1], c = this[0, 2];
            double d = this[1, 0], f = this[1, 1], g = this[1, 2];
            double h = this[2, 0], k = this[2, 1], l = this[2, 2];
            double det = a * (f * l - g * k) - b * (d * l - g * h) + c * (d * k - f * h);
            var inv = Affine(
                (f * l - g * k) / det, (c * k - b * l) / det, (b * g - c * f) / det,
                (g * h - d * l) / det, (a * l - c * h) / det, (c * d - a * g) / det,
                (d * k - f * h) / det, (b * h - a * k) / det, (a * f - b * d) / det, 0, 0, 0);
            Vector3d t = new Vector3d(-this[0, 3], -this[1, 3], -this[2, 3]).TransformBy(inv);
            return Displacement(t) * inv;
        }

        /// <summary>True when the axes stay at right angles and are all scaled alike.</summary>
        public bool IsUniscaledOrtho()
        {
            var x = new Vector3d(this[0, 0], this[1, 0], this[2, 0]);
            var y = new Vector3d(this[0, 1], this[1, 1], this[2, 1]);
            var z = new Vector3d(this[0, 2], this[1, 2], this[2, 2]);
            double tol = 1e-9 * Math.Max(1, x.Length);
            return Math.Abs(Dot(x, y)) < tol && Math.Abs(Dot(y, z)) < tol && Math.Abs(Dot(x, z)) < tol
                && Math.Abs(x.Length - y.Length) < tol && Math.Abs(x.Length - z.Length) < tol;
        }

        private static double Dot(Vector3d u, Vector3d v) => u.X * v.X + u.Y * v.Y + u.Z * v.Z;
    }

    public class Tolerance
    {
        public static Tolerance Global { get; } = new Tolerance();
        public double EqualPoint => 1e-10;
    }
}
