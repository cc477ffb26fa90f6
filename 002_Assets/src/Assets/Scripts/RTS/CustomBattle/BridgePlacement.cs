using UnityEngine;

// Places a bridge level across its two banks: its height follows the higher of the grounds below its ends.
public class BridgePlacement : MonoBehaviour
{
	public Transform[] endPoints;

	public float heightOffset;

	public Vector3 Place(Vector3 position)
	{
		transform.position = position;
		float y = float.MinValue;
		if (endPoints != null)
		{
			foreach (Transform end in endPoints)
			{
				if (end != null && Physics.Raycast(new Vector3(end.position.x, 500f, end.position.z), Vector3.down, out RaycastHit hit, 1000f, LayerMask.GetMask("TerrainPlane")))
				{
					y = Mathf.Max(y, hit.point.y);
				}
			}
		}
		if (y > float.MinValue)
		{
			position.y = y + heightOffset;
		}
		transform.position = position;
		return position;
	}
}
