/*
 * Stores one key per player action as serializable settings, saved through BaseSettings under the
 * name "controls". Each field carries a group and label through KeyInfo, and most add help text
 * through KeyInformation. Default builds a fresh set of bindings on every access, Current holds
 * the active set, and Load restores a few bindings that read back as KeyCode.None.
 */
using System;
using UnityEngine;

[Serializable]
public class InputControls : BaseSettings
{
	/// <summary>
	/// Wraps a KeyCode in a struct so a binding is a serializable value. A default InputKey holds
	/// KeyCode.None.
	/// </summary>
	[Serializable]
	public struct InputKey
	{
		public KeyCode code;

		public InputKey(KeyCode code)
		{
			this.code = code;
		}
	}

	/// <summary>
	/// Static and settable from anywhere, so every reader shares one active set.
	/// </summary>
	public static InputControls Current { get; set; }

	protected override string FileName => "controls";

	/// <summary>
	/// Returns a new object on each get, so changing it never alters another caller's copy of the
	/// defaults.
	/// </summary>
	public static InputControls Default => GetDefaultControls();

	/// <summary>
	/// KeyInfo's first argument is a group name shared by several keys, and the second is the key's
	/// label. Declaration order does not follow the groups: weapon, siege and drop keys come after
	/// the Editor key.
	/// </summary>
	[KeyInfo("Attack", "Attack key")]
	public InputKey attackKey;

	[KeyInfo("Attack", "Secondary attack key")]
	[KeyInformation("You have to press this key with the \"Attack Key\" to execute an alternative attack")]
	public InputKey secondaryAttackKey;

	[KeyInfo("Attack", "Stab attack key")]
	[KeyInformation("Press this key to execute a stab attack. You can also scroll the mouse wheel to execute this action")]
	public InputKey stabAttackKey;

	[KeyInfo("Attack", "Top -> bottom attack key")]
	[KeyInformation("Press this key to do a top -> bottom attack. You can also scroll the mouse wheel to execute this action")]
	public InputKey topAttackKey;

	[KeyInfo("Attack", "Weapon punch key")]
	[KeyInformation("You have to press this key to punch with some ranged weapons or use an attached bayonet")]
	public InputKey weaponPunchKey;

	[KeyInfo("Attack", "Defend key")]
	[KeyInformation("Use this key to raise your shield")]
	public InputKey defendKey;

	[KeyInfo("Attack", "Throw key")]
	[KeyInformation("Use this key to throw a grenade or your weapon")]
	public InputKey throwKey;

	[KeyInfo("Interaction", "Interaction key")]
	[KeyInformation("Use this key to pick up equipment and interact with objects")]
	public InputKey interactKey;

	[KeyInfo("Interaction", "Equipment key")]
	[KeyInformation("Use this key to interact with your weapon equipment")]
	public InputKey equipmentKey;

	[KeyInfo("Interaction", "Aim key")]
	[KeyInformation("Use this key to aim")]
	public InputKey aimKey;

	[KeyInfo("Interaction", "Reload key")]
	[KeyInformation("Use this key to reload your weapon")]
	public InputKey reloadKey;

	[KeyInfo("Interaction", "Firemode key")]
	[KeyInformation("Use this weapon to change the firemode")]
	public InputKey firemodeKey;

	[KeyInfo("Other", "Change view key")]
	[KeyInformation("Use this key to change the camera view")]
	public InputKey changeViewKey;

	[KeyInfo("Movement", "Sprint key")]
	[KeyInformation("Hold this key to let your character sprint")]
	public InputKey sprintKey;

	[KeyInfo("Movement", "Crouch key")]
	[KeyInformation("Hold this key to let your character crouch")]
	public InputKey crouchKey;

	[KeyInfo("Movement", "Jump key")]
	[KeyInformation("Use this key to let your character  jump")]
	public InputKey jumpKey;

	[KeyInfo("Movement", "Lean left")]
	[KeyInformation("Hold this key to lean to the left")]
	public InputKey leanLeftKey;

	[KeyInfo("Movement", "Lean right")]
	[KeyInformation("Hold this key to lean to the right")]
	public InputKey leanRightKey;

	[KeyInfo("Editor", "Delete key")]
	[KeyInformation("Use this key to delete objects in the editor")]
	public InputKey deleteKey;

	[KeyInfo("Attack", "Weapon 1 key")]
	[KeyInformation("Use this key to select your primary weapon")]
	public InputKey weapon1Key;

	[KeyInfo("Attack", "Weapon 2 key")]
	[KeyInformation("Use this key to select your secondary weapon")]
	public InputKey weapon2Key;

	[KeyInfo("Attack", "Weapon 3 key")]
	[KeyInformation("Use this key to select your 3rd weapon")]
	public InputKey weapon3Key;

	[KeyInfo("Attack", "Weapon 4 key")]
	[KeyInformation("Use this key to select your 4th weapon")]
	public InputKey weapon4Key;

	[KeyInfo("Attack", "Increase siege weapon range key")]
	[KeyInformation("Use this key to increase the attack distance while controlling a siege weapon")]
	public InputKey increaseSiegeRange;

	[KeyInfo("Attack", "Decrease siege weapon range key")]
	[KeyInformation("Use this key to decrease the attack distance while controlling a siege weapon")]
	public InputKey decreaseSiegeRange;

	[KeyInfo("Interaction", "Drop shield key")]
	[KeyInformation("Use this key to drop your shield")]
	public InputKey dropShieldKey;

	[KeyInfo("Interaction", "Drop weapon key")]
	[KeyInformation("Use this key to drop your weapon")]
	public InputKey dropWeaponKey;

	[KeyInfo("Interaction", "Toggle head equipment key")]
	[KeyInformation("Use this key to toggle equipment like night vision devices")]
	public InputKey headDeviceKey;

	/// <summary>
	/// Some keys share a default. Mouse1 is both defend and aim, and Q and E serve both as the lean
	/// keys and as the siege range keys.
	/// </summary>
	private static InputControls GetDefaultControls()
	{
		return new InputControls
		{
			attackKey = new InputKey(KeyCode.Mouse0),
			secondaryAttackKey = new InputKey(KeyCode.LeftAlt),
			stabAttackKey = new InputKey(KeyCode.Y),
			topAttackKey = new InputKey(KeyCode.X),
			weaponPunchKey = new InputKey(KeyCode.Mouse2),
			defendKey = new InputKey(KeyCode.Mouse1),
			throwKey = new InputKey(KeyCode.G),
			interactKey = new InputKey(KeyCode.F),
			equipmentKey = new InputKey(KeyCode.T),
			aimKey = new InputKey(KeyCode.Mouse1),
			reloadKey = new InputKey(KeyCode.R),
			firemodeKey = new InputKey(KeyCode.V),
			changeViewKey = new InputKey(KeyCode.C),
			sprintKey = new InputKey(KeyCode.LeftShift),
			crouchKey = new InputKey(KeyCode.LeftControl),
			jumpKey = new InputKey(KeyCode.Space),
			leanLeftKey = new InputKey(KeyCode.Q),
			leanRightKey = new InputKey(KeyCode.E),
			deleteKey = new InputKey(KeyCode.Delete),
			weapon1Key = new InputKey(KeyCode.Alpha1),
			weapon2Key = new InputKey(KeyCode.Alpha2),
			weapon3Key = new InputKey(KeyCode.Alpha3),
			weapon4Key = new InputKey(KeyCode.Alpha4),
			increaseSiegeRange = new InputKey(KeyCode.E),
			decreaseSiegeRange = new InputKey(KeyCode.Q),
			dropWeaponKey = new InputKey(KeyCode.H),
			dropShieldKey = new InputKey(KeyCode.Z),
			headDeviceKey = new InputKey(KeyCode.N)
		};
	}

	/// <summary>
	/// Delegates reading to BaseSettings and returns its result, which may be null. The instance
	/// Load is called on is left unchanged.
	/// </summary>
	public InputControls Load()
	{
		InputControls inputControls = Load<InputControls>();
		if (inputControls != null)
		{
			// Only these three bindings are repaired. Any of them reading back as KeyCode.None,
			// the default value, gets its default key again; other keys left at None stay unbound.
			if (inputControls.weaponPunchKey.code == KeyCode.None)
			{
				// Mouse2 matches the default in GetDefaultControls, as do Alpha4 and N below, so a
				// repaired binding equals a fresh default.
				inputControls.weaponPunchKey.code = KeyCode.Mouse2;
			}
			if (inputControls.weapon4Key.code == KeyCode.None)
			{
				inputControls.weapon4Key.code = KeyCode.Alpha4;
			}
			if (inputControls.headDeviceKey.code == KeyCode.None)
			{
				inputControls.headDeviceKey.code = KeyCode.N;
			}
		}
		return inputControls;
	}

	/// <summary>
	/// Hands this instance to BaseSettings for writing.
	/// </summary>
	public void Save()
	{
		Save(this);
	}
}
