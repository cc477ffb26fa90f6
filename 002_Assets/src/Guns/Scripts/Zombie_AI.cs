using UnityEngine;

/// <summary>
/// Adds attack logic on top of Ancient_AI. It uses the helper's current ancient weapon when one
/// exists and the bite weapon otherwise, with a fixed 2-second cooldown on the inherited timer.
/// </summary>
public class Zombie_AI : Ancient_AI
{
	public ZombieBiteWeapon biteWeapon;
	public AncientWeapon ancientWeapon;
	
	public bool dontChangeMaterial;

	private Animator a;

	protected override void OnStart()
	{
		a = gameObject.GetComponent<Animator>();
		ancientWeapon = gameObject.GetComponent<CharacterHelpComponent>().currentAncientWeapon;

		base.OnStart();
	}
	
	protected override void OnAttackPossible()
	{
		if(timer > 0)
		{
			return;
		}

		if(ancientWeapon != null)
		{
			ancientWeapon.AllowDamage(0.77f);
		}
		else
		{
			biteWeapon.Activate(0.75f);
		}

		timer = 2;
		
		a.CrossFade("ZombieAttack", 0.05f, 1);
	}
}
