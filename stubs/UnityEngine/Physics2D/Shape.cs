// Stand-in for UnityEngine (Unity 2D physics): world-space circle/box shapes behind the queries.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Holds a world-space circle or axis-aligned box: X and Y are the centre, R is the radius, and
    /// Hx and Hy are the half extents, which equal R for a circle. It provides the overlap,
    /// closest-point, contact and ray tests behind the queries. A shape cast grows the target by
    /// the moving shape and casts a ray from the moving shape's centre, so any pair other than
    /// circle-and-circle is swept as two boxes.
    /// </summary>
    internal struct Shape
    {
        public bool Circle; public float X, Y, R, Hx, Hy;
        public static Shape Circ(float x, float y, float r) => new Shape { Circle = true, X = x, Y = y, R = r, Hx = r, Hy = r };
        public static Shape Box(float x, float y, float hx, float hy) => new Shape { X = x, Y = y, Hx = Math.Abs(hx), Hy = Math.Abs(hy) };
        public static Shape Capsule(Vector2 p, Vector2 size) => Box(p.x, p.y, size.x / 2, size.y / 2);

        public Shape Grow(Shape m) => Circle && m.Circle ? Circ(X, Y, R + m.R) : Box(X, Y, Hx + m.Hx, Hy + m.Hy);

        public Vector2 Closest(float px, float py)
        {
            if (!Circle) return new Vector2(Math.Clamp(px, X - Hx, X + Hx), Math.Clamp(py, Y - Hy, Y + Hy));
            float dx = px - X, dy = py - Y, d = MathF.Sqrt(dx * dx + dy * dy);
            return d <= R ? new Vector2(px, py) : new Vector2(X + dx / d * R, Y + dy / d * R);
        }

        public bool Overlaps(Shape o)
        {
            if (Circle && o.Circle) { float dx = X - o.X, dy = Y - o.Y, r = R + o.R; return dx * dx + dy * dy <= r * r; }
            if (!Circle && !o.Circle) return Math.Abs(X - o.X) <= Hx + o.Hx && Math.Abs(Y - o.Y) <= Hy + o.Hy;
            Shape c = Circle ? this : o, b = Circle ? o : this;
            var p = b.Closest(c.X, c.Y); float ex = p.x - c.X, ey = p.y - c.Y;
            return ex * ex + ey * ey <= c.R * c.R;
        }

        // Approximate contact of s with o: a point and the unit normal pointing from o towards s.
        public static void Contact(Shape s, Shape o, out Vector2 p, out Vector2 n)
        {
            float nx, ny;
            if (!s.Circle && !o.Circle)
            {
                float x0 = Math.Max(s.X - s.Hx, o.X - o.Hx), x1 = Math.Min(s.X + s.Hx, o.X + o.Hx);
                float y0 = Math.Max(s.Y - s.Hy, o.Y - o.Hy), y1 = Math.Min(s.Y + s.Hy, o.Y + o.Hy);
                p = new Vector2((x0 + x1) / 2, (y0 + y1) / 2);
                if (x1 - x0 < y1 - y0) { nx = s.X < o.X ? -1 : 1; ny = 0; } else { nx = 0; ny = s.Y < o.Y ? -1 : 1; }
                n = new Vector2(nx, ny);
                return;
            }
            if (s.Circle && o.Circle) { p = o.Closest(s.X, s.Y); nx = s.X - o.X; ny = s.Y - o.Y; }
            else if (s.Circle) { p = o.Closest(s.X, s.Y); nx = s.X - p.x; ny = s.Y - p.y; }
            else { p = s.Closest(o.X, o.Y); nx = p.x - o.X; ny = p.y - o.Y; }
            if (nx == 0 && ny == 0) { nx = s.X - o.X; ny = s.Y - o.Y; }
            float m = MathF.Sqrt(nx * nx + ny * ny);
            n = m > 1e-6f ? new Vector2(nx / m, ny / m) : new Vector2(0f, 1f);
        }

        public bool Inside(float px, float py)
        {
            float dx = px - X, dy = py - Y;
            return Circle ? dx * dx + dy * dy < R * R : Math.Abs(dx) < Hx && Math.Abs(dy) < Hy;
        }

        // Ray (unit direction d) against this shape: distance t in [0, max] and the surface normal; inside gives t = 0, normal = -d.
        public bool Ray(float ox, float oy, float dx, float dy, float max, out float t, out float nx, out float ny)
        {
            t = 0; nx = -dx; ny = -dy;
            if (Inside(ox, oy)) return true;
            if (Circle)
            {
                float lx = ox - X, ly = oy - Y, b = lx * dx + ly * dy, c = lx * lx + ly * ly - R * R, disc = b * b - c;
                if (disc < 0 || (dx == 0 && dy == 0)) return false;
                t = -b - MathF.Sqrt(disc);
                if (t < 0 || t > max) return false;
                nx = (ox + dx * t - X) / R; ny = (oy + dy * t - Y) / R;
                return true;
            }
            float tmin = float.NegativeInfinity, tmax = max; int axis = -1;
            if (!Slab(ox, dx, X - Hx, X + Hx, ref tmin, ref tmax, 0, ref axis) || !Slab(oy, dy, Y - Hy, Y + Hy, ref tmin, ref tmax, 1, ref axis) || tmax < 0) return false;
            t = Math.Max(tmin, 0);
            if (axis == 0) { nx = dx > 0 ? -1 : 1; ny = 0; } else if (axis == 1) { nx = 0; ny = dy > 0 ? -1 : 1; }
            return true;
        }

        static bool Slab(float o, float d, float lo, float hi, ref float tmin, ref float tmax, int a, ref int axis)
        {
            if (d == 0) return o >= lo && o <= hi;
            float t1 = (lo - o) / d, t2 = (hi - o) / d;
            if (t1 > t2) (t1, t2) = (t2, t1);
            if (t1 > tmin) { tmin = t1; axis = a; }
            if (t2 < tmax) tmax = t2;
            return tmin <= tmax;
        }
    }
}
