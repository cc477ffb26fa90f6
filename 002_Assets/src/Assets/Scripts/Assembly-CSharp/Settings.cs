/*
 * Game options held as static fields with their defaults, which other code reads and writes
 * directly; this class stores nothing itself. SelectionRangedIntPlayerPrefs finds fields by their
 * exact name through reflection and writes ints into them. Renaming a field or changing its type
 * therefore breaks any selection still configured with the old name.
 */
using UnityEngine;

public static class Settings
{
	/// <summary>
	/// crosshairType and crosshairColor start at 0, the int default.
	/// </summary>
	public static int crosshairType;
	public static int crosshairColor;
	public static bool soundEffects = true;
	public static bool blood = true;
	public static bool dismemberment = true;
	public static bool showBloodSplashes = true;
	public static bool lowRAMmode = false;
	public static bool displayUnitHealth = true;
	public static float masterVolume = 1f;
	public static float musicVolume = 0.25f;
	public static float soundEffectVolume = 1f;
	public static float environmentVolume = 1f;
	public static float gladiatorArenaVolume = 0.5f;
	public static float mouseSensitivity = 5f;
	public static bool noDespawn = false;
	public static bool noRagdollCulling = false;
	public static bool weaponParticleEffects = true;
	public static bool bulletImpactEffects = true;
	public static bool invertMouse = false;
	public static Unit.UnitType playerType = Unit.UnitType.Blue;
	public static Unit.UnitType originalPlayerType = Unit.UnitType.Blue;
	public static DespawnData.DespawnSpeed despawnSpeed = DespawnData.DespawnSpeed.Slow;
	public static SpectateCameraPlayerPrefsSelection.SpectateCameraType spectateCameraType = SpectateCameraPlayerPrefsSelection.SpectateCameraType.Free_Camera;
	public static float firstPersonFov = 60f;
	public static float thirdPersonFov = 60f;
	public static float defaultFov = 60f;
	public static bool useInactiveCrosshair = true;
	public static bool autosavingEnabled = true;
	public static bool fastBattleLoading = true;
}
