/*
 * Represents one lobby member's camera, and SetUserData decides its role. The local player's
 * instance broadcasts its pose whenever it changes. A remote instance shows the member's name,
 * draws a wireframe view frustum and eases toward the last pose received through ReceiveMessage.
 * OnAwake seeds the target pose with the starting transform, so remote cameras stay put until the
 * first message arrives.
 */
using System;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;

public class NetworkPlayerCamera : NetworkingBehaviour
{
	protected override void OnAwake()
	{
		this.targetPos = base.transform.position;
		this.targetRot = base.transform.rotation;
	}

	private void Update()
	{
		if (this.steamId != MP.ownSteamId)
		{
			// Each frame a remote camera covers a fraction Time.deltaTime × 5 of the remaining
			// gap, about 8% at 60 fps.
			base.transform.position = Vector3.Lerp(base.transform.position, this.targetPos, Time.deltaTime * 5f);
			base.transform.rotation = Quaternion.Lerp(base.transform.rotation, this.targetRot, Time.deltaTime * 5f);
			return;
		}
		// A message goes out only on frames where the pose differs from the previous frame.
		if (base.transform.position != this.lastPos || base.transform.rotation != this.lastRot)
		{
			MP.SendMessage(new NetworkMessage(NetMessageType.NetPlayerCamera, new NetPlayerCameraNetMessage((ulong)this.steamId, base.transform.position, base.transform.rotation)));
		}
		this.lastPos = base.transform.position;
		this.lastRot = base.transform.rotation;
	}

	public void SetUserData(SteamId id)
	{
		this.steamId = id;
		this.steamUsername = new Friend(id).Name;
		if (this.steamId != MP.ownSteamId)
		{
			this.nameText.text = this.steamUsername;
			// num is the screen's height-to-width ratio, used to squash the frustum's vertical
			// extent.
			float num = (float)Screen.height / (float)Screen.width;
			GameObject gameObject = new GameObject("LineRenderer");
			gameObject.transform.SetParent(base.transform);
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localRotation = Quaternion.identity;
			LineRenderer lineRenderer = gameObject.AddComponent<LineRenderer>();
			lineRenderer.sharedMaterial = this.lineMaterial;
			lineRenderer.widthMultiplier = 0.025f;
			lineRenderer.useWorldSpace = false;
			lineRenderer.receiveShadows = false;
			lineRenderer.shadowCastingMode = ShadowCastingMode.Off;
			lineRenderer.positionCount = 7;
			// num2 is the half-width at distance range. fov 60 and range 10 give 10 × sin 30° = 5,
			// and a 1920×1080 screen gives a half-height of 5 × 0.5625 ≈ 2.81.
			float num2 = this.range * Mathf.Sin(this.fov * 0.5f * 0.017453292f);
			// The seven points trace the top edge, the left edge and lines from the apex to all
			// four corners. The second renderer closes the right and bottom edges.
			lineRenderer.SetPositions(new Vector3[]
			{
				Vector3.forward * this.range + Vector3.up * num2 * num - Vector3.right * num2,
				Vector3.forward * this.range + Vector3.up * num2 * num + Vector3.right * num2,
				Vector3.zero,
				Vector3.forward * this.range + Vector3.up * num2 * num - Vector3.right * num2,
				Vector3.forward * this.range - Vector3.up * num2 * num - Vector3.right * num2,
				Vector3.zero,
				Vector3.forward * this.range - Vector3.up * num2 * num + Vector3.right * num2
			});
			GameObject gameObject2 = new GameObject("LineRenderer");
			gameObject2.transform.SetParent(base.transform);
			gameObject2.transform.localPosition = Vector3.zero;
			gameObject2.transform.localRotation = Quaternion.identity;
			LineRenderer lineRenderer2 = gameObject2.AddComponent<LineRenderer>();
			lineRenderer2.sharedMaterial = this.lineMaterial;
			lineRenderer2.widthMultiplier = 0.025f;
			lineRenderer2.useWorldSpace = false;
			lineRenderer2.receiveShadows = false;
			lineRenderer2.shadowCastingMode = ShadowCastingMode.Off;
			lineRenderer2.positionCount = 3;
			lineRenderer2.SetPositions(new Vector3[]
			{
				Vector3.forward * this.range + Vector3.up * num2 * num + Vector3.right * num2,
				Vector3.forward * this.range - Vector3.up * num2 * num + Vector3.right * num2,
				Vector3.forward * this.range - Vector3.up * num2 * num - Vector3.right * num2
			});
		}
	}

	public override void ReceiveMessage(ref NetworkMessage message)
	{
		// The local camera is the source of its own pose, so incoming poses are ignored.
		if (this.steamId == MP.ownSteamId)
		{
			return;
		}
		// Each remote camera accepts only messages that carry its own Steam id.
		if (message.Type == NetMessageType.NetPlayerCamera && ((NetPlayerCameraNetMessage)message.Data).steamId == (ulong)this.steamId)
		{
			this.targetPos = ((NetPlayerCameraNetMessage)message.Data).position;
			this.targetRot = ((NetPlayerCameraNetMessage)message.Data).rotation;
		}
	}

	public float fov;

	public float range;

	public Material lineMaterial;

	public TextMeshPro nameText;

	private Vector3 targetPos;

	private Quaternion targetRot;

	private Vector3 lastPos;

	private Quaternion lastRot;

	private string steamUsername;

	private SteamId steamId;
}
