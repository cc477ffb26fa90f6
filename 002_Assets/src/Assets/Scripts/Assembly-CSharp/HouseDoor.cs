/*
 * Swings a mesh open around its local Z axis when something enters a hidden trigger box laid
 * across it, then swings it shut openTime seconds after the last trigger. Awake skips all setup
 * unless GameManager reports a custom battle runtime. Otherwise it sizes the box from the
 * renderer's bounds, wires the box's trigger event to Open, and caches the closed and open
 * rotations. Open and Close share one coroutine handle, so each call stops the running swing and
 * starts a new one from the door's current angle.
 */
using System.Collections;
using UnityEngine;

public class HouseDoor : MonoBehaviour
{
	public float openAngle = 90f;
	public float openSpeed;
	public float openTime = 5f;
	public bool flipOpenDirection;
	public float detectionSize = 4f;
	public Vector3 detectionRotation = new Vector3(0f, -90f, 0f);
	private static readonly bool debug = true;
	private MeshRenderer mr;
	private Quaternion defaultRot;
	private Quaternion openRot;
	private Coroutine animCoroutine;
	private Bounds detectionBounds;
	private GameObject detectionObject;
	private void Awake()
	{
		if (!GameManager.IsCustomBattleRuntime)
		{
			return;
		}
		mr = base.gameObject.GetComponent<MeshRenderer>();
		if (mr == null)
		{
			Debug.LogWarning("Doors can't detect units with a renderer!");
		}
		else
		{
			detectionBounds = mr.bounds;
			int num = 0;
			// Finds the thinnest axis of the world bounds and widens only that one. Bounds of
			// (1.2, 2.2, 0.1) pick axis 2, whose size becomes 0.1 + 4 = 4.1 with the default
			// detectionSize.
			for (int i = 1; i < 3; i++)
			{
				if (detectionBounds.size[i] < detectionBounds.size[num])
				{
					num = i;
				}
			}
			Vector3 size = detectionBounds.size;
			size[num] += detectionSize;
			detectionBounds.size = size;
			detectionObject = new GameObject();
			detectionObject.hideFlags = HideFlags.HideInHierarchy;
			detectionObject.layer = LayerMask.NameToLayer("MovementColliderDetectionOnly");
			BoxCollider boxCollider = detectionObject.AddComponent<BoxCollider>();
			boxCollider.center = Vector3.zero;
			boxCollider.size = detectionBounds.size;
			((Collider)boxCollider).isTrigger = true;
			detectionObject.AddComponent<TriggerColliderEvent>().onTriggerEnter += delegate(Collider _)
			{
				Open();
			};
			detectionObject.transform.position = detectionBounds.center;
			// The box is parented to the door's parent rather than the door, so it stays put while
			// the door turns. Because it is not a child, OnDestroy has to remove it separately.
			detectionObject.transform.SetParent(base.transform.parent);
			detectionObject.transform.localRotation = Quaternion.Euler(detectionRotation);
		}
		defaultRot = base.transform.localRotation;
		openRot = defaultRot * Quaternion.Euler(0f, 0f, flipOpenDirection ? (0f - openAngle) : openAngle);
	}

	public void Open()
	{
		// Cancelling the pending Close keeps the door open until openTime seconds after the most
		// recent Open.
		CancelInvoke("Close");
		StopCurrentAnimation();
		animCoroutine = StartCoroutine(Animation(open: true));
		Invoke("Close", openTime);
	}

	public void Close()
	{
		StopCurrentAnimation();
		animCoroutine = StartCoroutine(Animation(open: false));
	}

	private void StopCurrentAnimation()
	{
		if (animCoroutine != null)
		{
			StopCoroutine(animCoroutine);
		}
	}

	private IEnumerator Animation(bool open)
	{
		// Progress starts at the share of the swing already covered, so a reversed swing resumes
		// partway. A door 45 degrees from its start with openAngle 90 begins at t = 0.5.
		float t = Mathp.Abs(Quaternion.Angle(((Component)this).transform.localRotation, open ? defaultRot : openRot)) / openAngle;
		Quaternion startRot = (open ? defaultRot : openRot);
		Quaternion targetRot = (open ? openRot : defaultRot);
		while (t < 1f)
		{
			((Component)this).transform.localRotation = Quaternion.Lerp(startRot, targetRot, t);
			// t gains openSpeed per second, so a full swing takes 1 / openSpeed seconds: 0.5 s at
			// openSpeed 2.
			t += Time.deltaTime * openSpeed;
			yield return null;
		}
	}

	private void OnDestroy()
	{
		if (detectionObject != null)
		{
			Object.Destroy(detectionObject);
		}
	}

	[ContextMenu("ShowCollider")]
	private void ShowCollider()
	{
		if (detectionObject != null)
		{
			detectionObject.hideFlags = HideFlags.None;
		}
	}

	private void OnDrawGizmos()
	{
		if (debug && !(mr == null))
		{
			Gizmos.DrawWireCube(detectionBounds.center, detectionBounds.size);
		}
	}
}
