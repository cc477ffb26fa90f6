/*
 * Three corner points of a triangle; Average is their centroid, found as the sum times 0.33333
 * rather than divided by 3.
 */
using UnityEngine;

public struct Triangle
{
	private Vector3 a;

	private Vector3 b;

	private Vector3 c;

	public Vector3 A { get => a; set => a = value; }
	public Vector3 B { get => b; set => b = value; }
	public Vector3 C { get => c; set => c = value; }

	public Vector3 Average => (A + B + C) * 0.33333f;

	public Triangle(Vector3 a, Vector3 b, Vector3 c)
	{
		this.a = a;
		this.b = b;
		this.c = c;
	}
}
