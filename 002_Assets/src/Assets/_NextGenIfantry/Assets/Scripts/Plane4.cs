/*
 * Stores the four corner points of a quad and derives from them a centre, a normal and an
 * interpolated height. The struct is read-only after construction.
 */
using UnityEngine;

public struct Plane4
{
    private Vector3 a;

    private Vector3 b;

    private Vector3 c;

    private Vector3 d;

    public Vector3 A
    {
        get
        {
            return this.a;
        }
    }

    public Vector3 Average
    {
        get
        {
            return (this.a + this.b + this.c + this.d) * 0.25f;
        }
    }

    public Vector3 B
    {
        get
        {
            return this.b;
        }
    }

    public Vector3 C
    {
        get
        {
            return this.c;
        }
    }

    public Vector3 D
    {
        get
        {
            return this.d;
        }
    }

    public Vector3 Normal
    {
        get
        {
            return this.SimpleNormal;
        }
    }

    public Vector3 SimpleNormal
    {
        get
        {
            // Not normalized. Its length is the area of the parallelogram spanned by a-b and a-d,
            // and its direction follows the corner order.
            return Vector3.Cross(this.a - this.b, this.a - this.d);
        }
    }

    public Plane4(Vector3 a, Vector3 b, Vector3 c, Vector3 d)
    {
        this.a = a;
        this.b = b;
        this.c = c;
        this.d = d;
    }

    /// <summary>
    /// Bilinear blend with x and z as fractions. x mixes a to c and b to d, then z mixes those two
    /// results. For example, heights a 0, b 2, c 4, d 6 at x = z = 0.5 give 2 and 4, then 3. Values
    /// outside 0..1 extrapolate.
    /// </summary>
    public float GetHeight(float x, float z)
    {
        float a = this.a.y + (this.c.y - this.a.y) * x;
        float b = this.b.y + (this.d.y - this.b.y) * x;
        return a + (b - a) * z;
    }

    public override string ToString()
    {
        return string.Format("[Plane4] A: {0}, B: {1}, C: {2}, D: {3}", this.A, this.B, this.C, this.D);
    }
}
