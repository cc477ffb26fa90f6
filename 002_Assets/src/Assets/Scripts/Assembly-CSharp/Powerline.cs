/*
 * Links powerline poles into wire spans drawn with LineRenderers. Every pole adds itself to a
 * static list on Awake and leaves it on destroy. ConnectAllPoints clears and recomputes each
 * pole's two neighbours, n1 roughly along its right axis and n2 roughly along its left, and then
 * DrawWires destroys all earlier wire objects and draws one line per connection point for each
 * pole pair not yet drawn. The static wires list records which pairs already have wires, so two
 * poles naming each other get a single set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MELDEVEX.BinConversion;
using Steamworks;
using ModelShark;
using UnityEngine;
using UnityEngine.UI;

public class Powerline : MonoBehaviour
{
	/// <summary>
	/// Shared by every wire and loaded from GameManager's resource references in the first Start
	/// that finds it unset.
	/// </summary>
	private static Material wireMaterial;
	public Transform[] connectionPoints;
	public static List<Powerline> Instances { get { return instances; } }
	private static List<Powerline> instances = new List<Powerline>();
    /// <summary>
    /// One entry per wire object: the two poles it joins and its GameObject.
    /// </summary>
    private static List<Tuple<Powerline, Powerline, GameObject>> wires = new List<Tuple<Powerline, Powerline, GameObject>>();

	[SerializeField, Readonly]
	private Powerline n1;
	[SerializeField, Readonly]
	private Powerline n2;
	/// <summary>
	/// A neighbour must lie within 50 units and within 75 degrees, half of maxAngle, of this pole's
	/// right or left axis.
	/// </summary>
	private const float maxRange = 50;
	private const float maxAngle = 150;

	private void Awake()
	{	
		instances.Add(this);
		gameObject.tag = "Powerline";
	}

	private void Start()
	{
		if (wireMaterial == null) {
			wireMaterial = GameManager.ResourceReferences.powerlineWireMaterial;
		}
	}

	private void OnDestroy()
	{
		instances.Remove(this);
	}

	/// <summary>
	/// Walks all poles nearest first, skipping index 0 since this pole sorts first at distance 0,
	/// and stops at the first pole beyond maxRange; a slot is only filled while empty, so the
	/// nearest pole in each cone wins.
	/// </summary>
	public void FindNeighbours()
	{
		Vector3 thisPos = transform.position;
		List<Powerline> ordered = Instances.OrderBy(n => Vector3.Distance(n.transform.position, thisPos)).ToList();
        for (int i = 1; i < ordered.Count; i++)
        {
			float distance = Vector3.Distance(ordered[i].transform.position, thisPos);
			if (distance > maxRange)
			{
				break;
			}
			Vector3 dir = ordered[i].transform.position - thisPos;
			// Clamp keeps Acos defined when rounding pushes the dot product past ±1; a pole
			// straight along the right axis gives 0 degrees and becomes n1, one at 90 degrees fits
			// neither cone.
			float angle = Mathf.Acos(Mathp.Clamp(Vector3.Dot(dir.normalized, transform.right), -1f, 1f)) * Mathf.Rad2Deg;
			if (n1 == null && Math.Abs(angle) <= maxAngle / 2)
			{
				n1 = ordered[i];
			}
			else if (n2 == null && Math.Abs(Mathf.Acos(Mathp.Clamp(Vector3.Dot(dir.normalized, -transform.right), -1f, 1f)) * Mathf.Rad2Deg) <= maxAngle / 2)
			{
				n2 = ordered[i];
			}
        }
	}

	public void ClearNeighbours()
	{
		n1 = null;
		n2 = null;
	}

	/// <summary>
	/// All neighbours are recomputed before any wire is drawn, so DrawWires works from one
	/// consistent set.
	/// </summary>
	public static void ConnectAllPoints()
	{
		for (int i = 0; i < Instances.Count; i++) {
			Instances[i].ClearNeighbours();
			Instances[i].FindNeighbours();
		}
		DrawWires();
	}
	
	public static void DrawWires()
	{
		for (int i = wires.Count - 1; i >= 0; i--) //destroy existing wires
            Destroy(wires[i].item3);
        wires.Clear(); //remove all connection records

		foreach (Powerline pl in Instances) {
			// Skipped when the neighbour already drew this pair from its side.
			if (pl.n1 != null && LineExists(pl, pl.n1) == false) {
				for (int i = 0; i < pl.connectionPoints.Length; i++) {
					Vector3 endPoint = pl.n1.connectionPoints[i].position;
					// When both poles name each other in the same slot they face opposite ways, so
					// side points 1 and 2 are paired crosswise.
					if (i != 0 && pl.n1.n1 == pl) {//i = 0 is center point
						if (i == 1) {
							endPoint = pl.n1.connectionPoints[2].position;
						} else if (i == 2) {
							endPoint = pl.n1.connectionPoints[1].position;
						}
					}
					// Each wire is parented to the drawing pole and recorded under both poles.
					CreateLineRenderer(pl.connectionPoints[i].position, endPoint, pl.transform, pl, pl.n1);
				}
			}
			if (pl.n2 != null && LineExists(pl, pl.n2) == false) {
				for (int i = 0; i < pl.connectionPoints.Length; i++) {
					Vector3 endPoint = pl.n2.connectionPoints[i].position;
					if (i != 0 && pl.n2.n2 == pl) {//i = 0 is center point
						if (i == 1) {
							endPoint = pl.n2.connectionPoints[2].position;
						} else if (i == 2) {
							endPoint = pl.n2.connectionPoints[1].position;
						}
					}
					CreateLineRenderer(pl.connectionPoints[i].position, endPoint, pl.transform, pl, pl.n2);
				}
			}
		}
	}
	
	/// <summary>
	/// Order-insensitive check of the wires list, linear in its length.
	/// </summary>
	private static bool LineExists(Powerline p1, Powerline p2)
	{
		for (int i = 0; i < wires.Count; i++) {
			if ((wires[i].item1 == p1 && wires[i].item2 == p2) || (wires[i].item1 == p2 && wires[i].item2 == p1))
				return true;
		}

		return false;
	}
	
	private static void CreateLineRenderer(Vector3 p1, Vector3 p2, Transform parent, Powerline pl, Powerline pl2)
	{
		GameObject wireObject = new GameObject("LR");
		wireObject.transform.SetParent(parent); //make sure not to alter scale of the wires
		LineRenderer dummy = wireObject.AddComponent<LineRenderer>();
		// World-space endpoints ignore the parent transform, so a wire stays where it was drawn
		// even if its pole moves.
		dummy.useWorldSpace = true;
		dummy.SetPositions(new Vector3[]{ p1, p2 });
		dummy.widthMultiplier = 0.1f;
		dummy.sharedMaterial = wireMaterial;
		dummy.startColor = new Color(0.1568f, 0.1568f, 0.1568f);
		dummy.endColor = new Color(0.1568f, 0.1568f, 0.1568f);
		wires.Add(new Tuple<Powerline, Powerline, GameObject>(pl, pl2, wireObject));
	}

	/// <summary>
	/// Draws this pole's right and left search axes from its centre point when selected in the
	/// editor.
	/// </summary>
	private void OnDrawGizmosSelected()
	{
		Vector3 pos = connectionPoints[0].position;
		Gizmos.DrawLine(pos, pos + transform.right * 3);
		Gizmos.DrawLine(pos, pos - transform.right * 3);
	}
}
