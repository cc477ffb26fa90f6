/*
 * Each frame raycasts from the mouse, or along the held modern weapon's bullet direction, for
 * objects on one layer; when the range accepts the hit, a prompt shows and the interact key
 * forwards the object to the range.
 */
using UnityEngine;

public class WeaponRangeButtonDetector : MonoBehaviour
{
	private int buttonLayerMask;

	private CharacterHelpComponent chc;

	private void Awake()
	{
		buttonLayerMask = LayerMask.GetMask("OwnHelmetLayer");
		chc = base.gameObject.GetComponent<CharacterHelpComponent>();
	}

	private void Update()
	{
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		if (chc.currentModernWeapon != null)
		{
			ray.direction = chc.currentModernWeapon.GlobalBulletDirection;
		}
		// Moves the origin one unit along the ray, so the 5-unit cast reaches points 1 to 6 units
		// out.
		ray.origin += ray.direction.normalized;
		RaycastHit hitInfo;
		if (Physics.Raycast(ray, out hitInfo, 5f, buttonLayerMask))
		{
			var (flag, text) = ModernWeaponRange.Instance.RayHitObject(hitInfo.transform.gameObject);
			if (flag)
			{
				HUD.Instance.ShowInteractionInfo(text, hitInfo.transform.position);
				if (Input.GetKeyDown(InputControls.Current.interactKey.code))
				{
					ModernWeaponRange.Instance.PressedKey(hitInfo.transform.gameObject);
				}
			}
			else
			{
				HUD.Instance.HideInteractionInfo();
			}
		}
		else
		{
			HUD.Instance.HideInteractionInfo();
		}
	}
}
