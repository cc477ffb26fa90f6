using System.Collections;
using UnityEngine;

// Token: 0x020005C0 RID: 1472
[RequireComponent(typeof(Animation))]
public class VehicleDoor : MonoBehaviour
{
	// Token: 0x06002A26 RID: 10790 RVA: 0x000BFC95 File Offset: 0x000BDE95
	private void Awake()
	{
		// The rest rotation is captured in Awake, before any Open animation plays; CloseRoutine
		// returns toward it.
		this.originalRot = base.transform.localRotation;
		this.anim = base.gameObject.GetComponent<Animation>();
	}

	// Token: 0x06002A27 RID: 10791 RVA: 0x000BFCB9 File Offset: 0x000BDEB9
	[ContextMenu("Open")]
	public void Open()
	{
		this.anim.Play();
	}

	// Token: 0x06002A28 RID: 10792 RVA: 0x000BFCC6 File Offset: 0x000BDEC6
	public void Close()
	{
		base.StartCoroutine(this.CloseRoutine());
	}

	// Token: 0x06002A29 RID: 10793 RVA: 0x000BFCD5 File Offset: 0x000BDED5
	private IEnumerator CloseRoutine()
	{
		float t = 0f;
		while (t < 1f)
		{
			// The lerp runs from the current rotation with a growing t, so the motion eases in. t
			// rises by 0.5 per second, so the loop ends after about 2 s.
			base.transform.localRotation = Quaternion.Lerp(base.transform.localRotation, this.originalRot, t);
			t += Time.deltaTime * 0.5f;
			yield return null;
		}
		yield break;
	}

	// Token: 0x0400277C RID: 10108
	private Animation anim;

	// Token: 0x0400277D RID: 10109
	private Quaternion originalRot;
}
