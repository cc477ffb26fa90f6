using AncientWarfare3.AW3AI;
using AncientWarfare3.ShipMovement;
using System.Collections.Generic;
using UnityEngine;

public class ZombieGrenade : MonoBehaviour
{
	private PriorityQueue pq;
	private RuntimeAnimatorController a1;
	private RuntimeAnimatorController a2;
	private AudioClip biteAudioClip;

	public float range = 5f;

	void Awake()
	{
		pq = Resources.Load<PriorityQueue>("CustomAssets/PriorityQueues/DefaultZombie_PriorityQueue");
		a1 = Resources.Load<RuntimeAnimatorController>("Character/Character_Zombie_MeleeWeapon_AnimationController");
		a2 = Resources.Load<RuntimeAnimatorController>("Character/Character_Zombie_AnimationController");
		biteAudioClip = Resources.Load<AudioClip>("SoundEffects/ZombieBite_Short");

		// When the grenade explodes, every character within range is converted, except the
		// player-controlled unit, units that can't be poisoned, and units whose type is already
		// None.
		GetComponent<Grenade>().onExplode += () =>
		{
			List<Unit> unitsToAdd = new List<Unit>();
			Collider[] cols = Physics.OverlapSphere(gameObject.transform.position, range, LayerMask.GetMask("Character_MovementCollider"));
			HealthComponent hc = null;
			foreach(var item in cols)
			{
				hc = item.GetComponent<HealthComponent>();
				if(hc != null && hc.tag != "ControlledPlayer" && hc.canBePoisoned)
				{
					hc.GetComponent<Unit>();
					// ChangeUnitToZombie sets the unit type to None, so a unit already converted
					// this way is skipped here.
					if (hc.Type != Unit.UnitType.None)
					{
						ChangeUnitToZombie(hc, ref unitsToAdd);
					}
				}
			}

			// Units go back to UnitManagerV2 only after 2 seconds, never from inside the removal
			// pass. The grenade object is destroyed in the same callback, after the units are
			// added.
			this.SuperInvoke(() =>
			{
				for(int i = 0; i < unitsToAdd.Count; i++)
					UnitManagerV2.Instance.AddUnit(unitsToAdd[i]);

				Destroy(gameObject);
			}, 2);
		};
	}

    /// <summary>
    /// Turns one unit into a zombie: zombie material, a Zombie_AI with the old state copied over,
    /// new animator and weapon, and type None. The unit goes into unitsToAdd for later
    /// re-registration.
    /// </summary>
    void ChangeUnitToZombie(HealthComponent hc, ref List<Unit> unitsToAdd)
    {
        if(hc.GetComponent<Animal>() != null)
        {//animals cannot become zombies
            return;//exit function so this unit is not changed to a zombie ai and thus will still be a none unit type
        }

        // Apply the zombie material to the body renderers
        var mesh = hc.GetComponent<CharacterBodyParts>();
        
        if (mesh != null)
        {
            if (mesh.combinedRenderer != null)
                mesh.combinedRenderer.sharedMaterial = GameManager.ZombieUnitMaterial;

            for (int i = 0; i < mesh.singlePartRenderer.Length; i++)
            {
                if(mesh.singlePartRenderer[i] != null)
                    mesh.singlePartRenderer[i].sharedMaterial = GameManager.ZombieUnitMaterial;
            }
        }   

        //At the end of this function the AI script will be converted to the appropriate zombie script(like from Ancient_AI to Ancient_Zombie_AI)
        AI unitAI = hc.GetComponent<AI>();
		// With no AI, the material has already changed but the unit keeps its type and stays
		// registered.
		if(unitAI == null)
		{
			return;
		}

		if (unitAI != null && unitAI.isSiegeControlUnit)
		{
            //The unit is a siege control unit so no longer control the siege weapon
            Destroy(unitAI);
            return;
		}
        
        // Zombie_AI is added before the old AI is destroyed so the state flags and attack
        // distances can still be read from it.
        Zombie_AI zAI = hc.gameObject.AddComponent<Zombie_AI>();
        
        zAI.agent = zAI.GetComponent<LandMovementAgent>();
        zAI.shipAgent = zAI.GetComponent<MovementAgent>();
        zAI.priorityQueue = pq;
        zAI.movementSpeed = 2f;
        //move over bools that describe the state of the unit
        zAI.isOnShip = unitAI.isOnShip;
        zAI.isRider = unitAI.isRider;
        zAI.isOnTower = unitAI.isOnTower;
        zAI.isOnClimbableTower = unitAI.isOnClimbableTower;
        zAI.animal = unitAI.animal;

        //get animation controller
        Animator anim = hc.gameObject.GetComponent<Animator>();

        var cHelp = hc.GetComponent<CharacterHelpComponent>();
        var armorBones = hc.GetComponent<CharacterArmorBones>();

        //change animation controller and remove unnecessary scripts
        if (unitAI != null && cHelp != null && armorBones != null && !unitAI.isRider && !unitAI.isSiegeControlUnit && !unitAI.isInAirVehicle && !unitAI.isInVehicle && !unitAI.isGroundVehicle)
        {
            if(unitAI.GetType() == typeof(Ancient_AI))
            {//zombie gets a one handed animation controller and uses its melee weapon
                zAI.attackDistance = unitAI.attackDistance;
                zAI.minAttackDistance = unitAI.minAttackDistance;
                zAI.ancientWeapon = cHelp.currentAncientWeapon;

                if (anim != null)
                    anim.runtimeAnimatorController = a1;//do not have a two handed zombie animation controller for all types
            }
            else
            {
                if(unitAI.GetType() == typeof(Modern_AI))
                {
                    //unit is holding gun with two hands.
                    //Need to get rid of modern ai arm hook because the zombie animation
                    //system also uses that bone for the zombie hand, and the gun will twist really hardly

                    //unlink children
                    for (int i = (unitAI as Modern_AI).ArmHook.childCount - 1; i >= 0; --i)
                    {
                        (unitAI as Modern_AI).ArmHook.GetChild(i).transform.SetParent((unitAI as Modern_AI).Shoulder.parent);
                    }
                    //delete arm hook
                    Destroy((unitAI as Modern_AI).Shoulder.gameObject);
                }

                if (anim != null)
                    anim.runtimeAnimatorController = a2;//the regular zombie has two hands on one weapon
                
                if (cHelp.GetCurrentWeapon() != null)
                {
                    cHelp.GetCurrentWeapon().ResetWeapon();
                }                                
                
                zAI.attackDistance = 1.35f;
                zAI.minAttackDistance = 0.5f;
                                                
                var go = new GameObject("BiteWeapon");

                //box collider for a bite weapon
                BoxCollider box = go.AddComponent<BoxCollider>();
                box.center = new Vector3(-0.001532198f, -0.00002936856f, -0.0001113948f);
                box.size = new Vector3(0.004064401f, 0.003962403f, 0.00792664f );
                box.isTrigger = true;
                
                //set up the zombie bite weapon
                ZombieBiteWeapon zBiteWeapon = go.AddComponent<ZombieBiteWeapon>();
                // Bite damage is fixed at 100 with no poison, whatever weapon the unit carried.
                zBiteWeapon.damage = 100.0f;
                zBiteWeapon.biteAudioClip = biteAudioClip;
                zBiteWeapon.poison = 0.0f;

                //set the head bone's parent as the parent so it follows the animations
                go.transform.SetParent(armorBones.head_end.parent);
                
                //translate to the mouth position
                go.transform.localPosition = new Vector3(-0.00477f, 0.00391f, 0f);
                //do not rotate
                go.transform.localRotation = Quaternion.identity;
                //do not scale
                go.transform.localScale = Vector3.one;

                zAI.biteWeapon = zBiteWeapon;
            }
            
            //remove the non zombie script
            Destroy(unitAI);
        }        

        //set unit type to none, add this unit to be added after Update for each unit is called so 
        //we do not break the for loop in unit manager
        Unit unit = hc.GetComponent<Unit>();
        if(unit != null)
        {            
            unit.unitType = Unit.UnitType.None;            hc.UpdateUnitType();            
            // The unit is unregistered now and only re-added by the delayed grenade callback.
            UnitManagerV2.Instance.RemoveUnit(unit);
            unitsToAdd.Add(unit);
        }        
    }
}
