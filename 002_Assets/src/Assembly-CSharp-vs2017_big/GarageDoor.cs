/*
 * Animates a door through a chain of blend shapes when something enters a trigger and closes it
 * again after openTime. In the custom battle runtime, Awake builds a child trigger box from
 * detectionBounds whose enter event calls Open. Open and Close each start a coroutine and are
 * ignored while a move is in progress or when the door is already in the target state. AnimateOpen
 * schedules Close when it finishes, and Open cancels that pending Close.
 */
using UnityEngine;

public class GarageDoor : MonoBehaviour
{
	private enum OpenState
	{
		Closed,
		Open,
		InProgress
	}

	/// <summary>
	/// Number of blend shapes on the SkinnedMeshRenderer that are stepped through in order; both
	/// coroutines index shapes 0 to shapeCount - 1.
	/// </summary>
	public int shapeCount;

	/// <summary>
	/// Blend shape weight change per second, on the 0 to 100 weight scale. At 200, each shape takes
	/// about half a second.
	/// </summary>
	public float animationSpeed;

	public float openTime = 5f;

	public Bounds detectionBounds;

	private SkinnedMeshRenderer smr;

	private OpenState openState;

	private Coroutine currentAnim;

	private void Awake()
	{
		if (GameManager.IsCustomBattleRuntime)
		{
			smr = base.gameObject.GetComponent<SkinnedMeshRenderer>();
			GameObject gameObject = new GameObject();
			// The trigger sits on the "MovementColliderDetectionOnly" layer, and its size comes
			// from detectionBounds. The child's local position is set to the bounds center after
			// parenting so that it matches the gizmo drawn in OnDrawGizmosSelected.
			gameObject.layer = LayerMask.NameToLayer("MovementColliderDetectionOnly");
			BoxCollider boxCollider = gameObject.AddComponent<BoxCollider>();
			boxCollider.center = Vector3.zero;
			boxCollider.size = detectionBounds.size;
			boxCollider.isTrigger = true;
			gameObject.AddComponent<TriggerColliderEvent>().onTriggerEnter += delegate
			{
				Open();
			};
			gameObject.transform.SetParent(base.transform);
			gameObject.transform.localPosition = detectionBounds.center;
			gameObject.transform.localScale = Vector3.one;
			gameObject.transform.localRotation = Quaternion.identity;
		}
	}

	[ContextMenu("Open")]
	public void Open()
	{
		if (openState != OpenState.InProgress && openState != OpenState.Open)
		{
			CancelInvoke("Close");
			StopCurrentAnimation();
			currentAnim = StartCoroutine(AnimateOpen());
		}
	}

	[ContextMenu("Close")]
	public void Close()
	{
		if (openState != OpenState.InProgress && openState != OpenState.Closed)
		{
			StopCurrentAnimation();
			currentAnim = StartCoroutine(AnimateClose());
		}
	}

	private void StopCurrentAnimation()
	{
		if (currentAnim != null)
		{
			StopCoroutine(currentAnim);
		}
	}

	/// <summary>
	/// Raises shape i while it lowers shape i - 1 so that the door passes smoothly from one shape
	/// to the next. Once shape i reads 100 or more, it is clamped to 100, the previous shape is set
	/// to 0, and the loop moves on. The test uses the weight read before this frame's increase.
	/// </summary>
	private System.Collections.IEnumerator AnimateOpen()
	{
		openState = OpenState.InProgress;
		int currentShapeIndex = 0;
		while (currentShapeIndex < shapeCount)
		{
			float blendShapeWeight = smr.GetBlendShapeWeight(currentShapeIndex);
			smr.SetBlendShapeWeight(currentShapeIndex, blendShapeWeight + Time.deltaTime * animationSpeed);
			if (currentShapeIndex > 0)
			{
				smr.SetBlendShapeWeight(currentShapeIndex - 1, smr.GetBlendShapeWeight(currentShapeIndex - 1) - Time.deltaTime * animationSpeed);
			}
			if (blendShapeWeight >= 100f)
			{
				smr.SetBlendShapeWeight(currentShapeIndex, 100f);
				if (currentShapeIndex > 0)
				{
					smr.SetBlendShapeWeight(currentShapeIndex - 1, 0f);
				}
				currentShapeIndex++;
			}
			yield return null;
		}
		openState = OpenState.Open;
		Invoke("Close", openTime);
		yield return null;
	}

	/// <summary>
	/// Runs the open sequence in reverse from the last shape down to shape 0, hands weight back to
	/// the previous shape, and snaps it to 100 when the current one reaches 0.
	/// </summary>
	private System.Collections.IEnumerator AnimateClose()
	{
		openState = OpenState.InProgress;
		int currentShapeIndex = shapeCount - 1;
		while (currentShapeIndex >= 0)
		{
			float blendShapeWeight = smr.GetBlendShapeWeight(currentShapeIndex);
			smr.SetBlendShapeWeight(currentShapeIndex, blendShapeWeight - Time.deltaTime * animationSpeed);
			if (currentShapeIndex > 0)
			{
				smr.SetBlendShapeWeight(currentShapeIndex - 1, smr.GetBlendShapeWeight(currentShapeIndex - 1) + Time.deltaTime * animationSpeed);
			}
			if (blendShapeWeight <= 0f)
			{
				smr.SetBlendShapeWeight(currentShapeIndex, 0f);
				if (currentShapeIndex > 0)
				{
					smr.SetBlendShapeWeight(currentShapeIndex - 1, 100f);
				}
				currentShapeIndex--;
			}
			yield return null;
		}
		openState = OpenState.Closed;
		yield return null;
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.blue;
		Gizmos.matrix = base.transform.localToWorldMatrix;
		Gizmos.DrawWireCube(detectionBounds.center, detectionBounds.size);
	}
}
