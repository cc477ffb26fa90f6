/*
 * Decides when a battle ends and shows the end screen. Init stores the mode, player, flags,
 * elimination target and hostages, and StartWork then lets Update run the end check for the
 * current gamemodeIndex each frame. Every check funnels into EndGame, which acts only on its first
 * call: it shows the banner and end menu, removes HUD and movement objects, updates campaign
 * progress and inventory, and records stats. The static kill counters are shared with other code
 * and reset in Start. Button callbacks, Spectate and LoadCustomBattleEditor handle what follows
 * the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class EndGamePanel : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the most recently awakened panel is the one other code reaches.
    /// </summary>
    private static EndGamePanel instance;
    public static EndGamePanel Instance => instance;

    public Material blueMaterial;
    public Material redMaterial;
    public Material greenMaterial;
    public Material zombieMaterial;

    protected bool ended;
    public bool Ended => ended;
    /// <summary>
    /// Holds one message; Random.Range with int bounds excludes the upper bound, so every pick
    /// stays in range.
    /// </summary>
    readonly string[] deathMessages = new string[]
    {
        "You died!"
    };
    public GameObject background;
    public Text backgroundText;

    public GameObject endMenu;

    public Button[] endMenuButtons;

    /// <summary>
    /// Set by Init; the death checks rely on it comparing equal to null once the player unit is
    /// destroyed.
    /// </summary>
    [HideInInspector]
    public Unit player;

    /// <summary>
    /// Picks the Update case; values outside 0 to 6 only print a message each frame.
    /// </summary>
    protected int gamemodeIndex;

    protected GameObject targetMarker;

    /// <summary>
    /// Kept in the same order as flagComponents, which Init fills by reading the Flag component of
    /// each object.
    /// </summary>
    protected List<GameObject> flags;
    protected List<Flag> flagComponents;
    protected bool captureAllFlagsToWin;
    protected Unit eliminationTarget;

    /// <summary>
    /// True once Init got a player or FakePlayer was called; it gates the death check and all
    /// player stats in EndGame.
    /// </summary>
    private bool startedWithPlayer;
    protected bool gameOverOnPlayerDeath;

    /// <summary>
    /// Each entry pairs a hostage unit with whether it has been saved; HostageSaved sets the flag
    /// and HostageEndConditions counts both states.
    /// </summary>
    protected List<(Unit, bool)> hostages;
    protected Transform evacArea;
    /// <summary>
    /// Incremented once per HostageSaved call and shown in the victory text; originalHostageAmount
    /// is the list length at Init.
    /// </summary>
    protected int savedHostages;
    protected int originalHostageAmount;

    /// <summary>
    /// Fixed in Init from whether a campaign is active; EndGame reads it to decide whether to touch
    /// campaign save data.
    /// </summary>
    protected bool isCampaign;

    void Awake()
    {
        instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        background.SetActive(false);
        endMenu.SetActive(false);

        // Needs to be done after someone has spawned
        this.SuperInvoke(() => { gameObject.transform.SetAsLastSibling(); }, 3);

        // These counters are static, so they survive scene loads and must be zeroed when a new
        // panel starts.
        playerKills = 0;
        horseKills = 0;
        friendlyKills = 0;
        buildingDestructions = 0;
        skeletonKills = 0;
    }

    public void StartWork()
    {
        // Until this is called Update returns at once, so no end check runs before the caller opts
        // in.
        updateAllowed = true;
    }

    /// <summary>
    /// Comes from Init's player or from FakePlayer.
    /// </summary>
    public Unit.UnitType PlayerType => playerType;

    private UnitSpawner[] unitSpawner;

    /// <summary>
    /// Static so other code can add to them without a panel reference; EndGame feeds them into
    /// stats when a player took part.
    /// </summary>
    public static int playerKills;
    public static int horseKills;
    public static int friendlyKills;
    public static int buildingDestructions;
    public static int skeletonKills;

    private EndGameCondition endCondition;
    private Unit.UnitType playerType;

    private bool updateAllowed;

    /// <summary>
    /// GameOver covers both losses and zombie wins; GeneralVictory marks a win that belongs to no
    /// team, which the campaign and random battle code count as a player win.
    /// </summary>
    public enum EndGameCondition
    {
        BlueVictory,
        RedVictory,
        GameOver,
        GeneralVictory
    }

    void Update()
    {
        if (!updateAllowed) return;

        // Only applies when the battle started with a player and Init asked for a game over on
        // death; modes 2, 3 and 6 skip this check.
        if (startedWithPlayer && gameOverOnPlayerDeath && player == null)
        {
            if (gamemodeIndex == 0 || gamemodeIndex == 1 || gamemodeIndex == 4 || gamemodeIndex == 5)
            {
                endCondition = EndGameCondition.GameOver;
                EndGame("You died!", redMaterial);
            }
        }

        // EndGame ignores every call after the first, so when several checks match in one frame
        // the earliest one sets the banner text and material.
        switch (gamemodeIndex)
        {
            // Normal
            case 0:
                {
                    // A team wins only when it still has units, the other two counts are zero, and
                    // the spawners of the other two teams are finished. UnitSpawnerFinished is
                    // false while no spawner array is set, so this cannot fire before
                    // SetUnitSpawner.
                    if (UnitManagerV2.Instance.BlueAmount <= 0 && UnitManagerV2.Instance.RedAmount > 0 &&
                        UnitManagerV2.Instance.NoneAmount <= 0 && UnitSpawnerFinished(Unit.UnitType.Blue) && UnitSpawnerFinished(Unit.UnitType.None))
                    {
                        endCondition = EndGameCondition.RedVictory;
                        EndGame("Red Victory!", redMaterial);
                    }

                    if (UnitManagerV2.Instance.RedAmount <= 0 && UnitManagerV2.Instance.BlueAmount > 0 &&
                        UnitManagerV2.Instance.NoneAmount <= 0 && UnitSpawnerFinished(Unit.UnitType.Red) && UnitSpawnerFinished(Unit.UnitType.None))
                    {
                        endCondition = EndGameCondition.BlueVictory;
                        EndGame("Blue Victory!", blueMaterial);
                    }

                    // When only zombies remain, the result is GameOver with the zombie material
                    // rather than a team victory.
                    if (UnitManagerV2.Instance.NoneAmount > 0 && UnitManagerV2.Instance.RedAmount <= 0 &&
                        UnitManagerV2.Instance.BlueAmount <= 0 && UnitSpawnerFinished(Unit.UnitType.Red) && UnitSpawnerFinished(Unit.UnitType.Blue))
                    {
                        endCondition = EndGameCondition.GameOver;
                        EndGame("Zombie Victory!", zombieMaterial);
                    }

                    break;
                }
            // Checkpoint
            case 1:
                {
                    // Checked before the distance test, so a missing player ends the game here
                    // even when gameOverOnPlayerDeath is false.
                    if (player == null)
                    {
                        endCondition = EndGameCondition.GameOver;
                        EndGame(deathMessages[UnityEngine.Random.Range(0, deathMessages.Length)], redMaterial);
                    }
                    else if (Vector3.Distance(player.transform.position, targetMarker.transform.position) < 3f)
                    {
                        // Reached when the player is closer than 3 world units to targetMarker.
                        endCondition = EndGameCondition.GeneralVictory;
                        EndGame("Victory!", greenMaterial);
                    }

                    break;
                }
            // Conquest
            case 2:
                {
                    // Red wins when blue runs out of tickets or, with captureAllFlagsToWin, owns
                    // every flag. This test runs first, so if both sides qualify in the same
                    // frame, red is shown.
                    if (UnitManagerV2.Instance.ConquestModule.BlueTickets <= 0 || (captureAllFlagsToWin && AllFlagsOfType(Unit.UnitType.Red)))
                    {
                        endCondition = EndGameCondition.RedVictory;
                        EndGame("Red Victory!", redMaterial);
                    }
                    if (UnitManagerV2.Instance.ConquestModule.RedTickets <= 0 || (captureAllFlagsToWin && AllFlagsOfType(Unit.UnitType.Blue)))
                    {
                        endCondition = EndGameCondition.BlueVictory;
                        EndGame("Blue Victory!", blueMaterial);
                    }

                    break;
                }
            // King of the hill
            case 3:
                {
                    // Here a side wins when its own time left reaches zero; blue is tested first,
                    // so it takes a tie.
                    if (UnitManagerV2.Instance.KingOfTheHillModule.BlueTimeLeft <= 0)
                    {
                        endCondition = EndGameCondition.BlueVictory;
                        EndGame("Blue Victory!", blueMaterial);
                    }
                    if (UnitManagerV2.Instance.KingOfTheHillModule.RedTimeLeft <= 0)
                    {
                        endCondition = EndGameCondition.RedVictory;
                        EndGame("Red Victory!", redMaterial);
                    }

                    break;
                }
            // Zombies
            case 4:
                {
                    // Zombie mode has no victory: the game ends only when no blue and no red units
                    // are left.
                    if (UnitManagerV2.Instance.BlueAmount <= 0 && UnitManagerV2.Instance.RedAmount <= 0)
                    {
                        endCondition = EndGameCondition.GameOver;
                        EndGame("Game Over!", redMaterial);
                    }

                    break;
                }
            // Elimination
            case 5:
                {
                    EliminationEndConditions();
                    break;
                }
            // Hostage
            case 6:
                {
                    HostageEndConditions();
                    break;
                }

            default:
                {
                    print("Gamemode label missing!");
                    break;
                }
        }
    }

    private void EliminationEndConditions()
    {
        // A target that compares equal to null counts as eliminated. The case then ends the game
        // for another side that still has units, tested in the order written. Example: target Blue
        // with 5 red units and 2 zombies shows "Red Victory!". If no other side has units, the
        // final EndGame call applies.
        if (eliminationTarget == null)
        {
            switch (eliminationTarget.unitType)
            {
                case Unit.UnitType.Blue:
                    {
                        if (UnitManagerV2.Instance.RedAmount > 0)
                        {
                            endCondition = EndGameCondition.RedVictory;
                            EndGame("Red Victory!", redMaterial);
                        }
                        if (UnitManagerV2.Instance.NoneAmount > 0)
                        {
                            endCondition = EndGameCondition.GameOver;
                            EndGame("Zombie Victory!", zombieMaterial);
                        }

                        endCondition = EndGameCondition.GameOver;
                        EndGame("Blue Guys Lost!", redMaterial);
                        break;
                    }
                case Unit.UnitType.Red:
                    {
                        if (UnitManagerV2.Instance.BlueAmount > 0)
                        {
                            endCondition = EndGameCondition.BlueVictory;
                            EndGame("Blue Victory!", blueMaterial);
                        }
                        if (UnitManagerV2.Instance.NoneAmount > 0)
                        {
                            endCondition = EndGameCondition.GameOver;
                            EndGame("Zombie Victory!", zombieMaterial);
                        }

                        endCondition = EndGameCondition.GameOver;
                        EndGame("Red Guys Lost!", redMaterial);
                        break;
                    }
                case Unit.UnitType.None:
                    {
                        if (UnitManagerV2.Instance.RedAmount > 0)
                        {
                            endCondition = EndGameCondition.RedVictory;
                            EndGame("Red Victory!", redMaterial);
                        }
                        if (UnitManagerV2.Instance.BlueAmount > 0)
                        {
                            endCondition = EndGameCondition.BlueVictory;
                            EndGame("Blue Victory!", blueMaterial);
                        }

                        endCondition = EndGameCondition.GameOver;
                        EndGame("Zombies Lost!", redMaterial);
                        break;
                    }

                default:
                    {
                        print("Missing switch label");
                        break;
                    }
            }

            // Returning here keeps the live-target checks below from running in the same frame.
            return;
        }

        // While the target lives, its team wins once both other teams have no units and their
        // spawners are done.
        switch (eliminationTarget.unitType)
        {
            case Unit.UnitType.Blue:
                {
                    if (UnitManagerV2.Instance.RedAmount <= 0 && UnitManagerV2.Instance.NoneAmount <= 0
                        && UnitSpawnerFinished(Unit.UnitType.Red) && UnitSpawnerFinished(Unit.UnitType.None))
                    {
                        endCondition = EndGameCondition.BlueVictory;
                        EndGame("Blue Victory!", blueMaterial);
                    }
                    break;
                }
            case Unit.UnitType.Red:
                {
                    if (UnitManagerV2.Instance.BlueAmount <= 0 && UnitManagerV2.Instance.NoneAmount <= 0
                        && UnitSpawnerFinished(Unit.UnitType.Blue) && UnitSpawnerFinished(Unit.UnitType.None))
                    {
                        endCondition = EndGameCondition.RedVictory;
                        EndGame("Red Victory!", redMaterial);
                    }
                    break;
                }
            case Unit.UnitType.None:
                {
                    if (UnitManagerV2.Instance.BlueAmount <= 0 && UnitManagerV2.Instance.RedAmount <= 0
                        && UnitSpawnerFinished(Unit.UnitType.Blue) && UnitSpawnerFinished(Unit.UnitType.Red))
                    {
                        endCondition = EndGameCondition.GameOver;
                        EndGame("Zombie Victory!", zombieMaterial);
                    }
                    break;
                }

            default:
                {
                    print("Missing switch label");
                    break;
                }
        }
    }

    private void HostageEndConditions()
    {
        if (player == null)
        {
            // Runs whenever player is null, independent of gameOverOnPlayerDeath.
            endCondition = EndGameCondition.GameOver;
            EndGame(deathMessages[UnityEngine.Random.Range(0, deathMessages.Length)], redMaterial);
        }

        // Init always creates this list, so null occurs only before Init.
        if (hostages != null)
        {
            int savedCount = 0;
            int deadCount = 0;

            for (int i = 0; i < hostages.Count; i++)
            {
                // Saved is checked first, so a hostage that was saved and later destroyed still
                // counts as saved, not dead.
                if (hostages[i].Item2)
                {
                    savedCount++;
                }
                else if (hostages[i].Item1 == null)
                {
                    deadCount++;
                }
            }

            // The game ends once every hostage is either saved or dead. Example: 3 hostages with 2
            // saved and 1 destroyed gives 2 + 1 = 3 and a victory; 0 saved and 3 destroyed is a
            // loss.
            if (savedCount + deadCount == originalHostageAmount)
            {
                if (savedCount > 0)
                {
                    endCondition = EndGameCondition.GeneralVictory;
                    // The text uses savedHostages, the count of HostageSaved calls, rather than
                    // savedCount.
                    EndGame("You rescued " + savedHostages + " / " + originalHostageAmount + " hostages!", greenMaterial);
                }
                else
                {
                    endCondition = EndGameCondition.GameOver;
                    EndGame("You failed! All hostages got killed!", redMaterial);
                }
            }
        }
    }

    public void HostageSaved(Unit hostage)
    {
        // Every entry holding this unit is marked, so a unit listed twice is marked twice. Tuples
        // are values, so the entry is replaced rather than edited in place.
        for (int i = hostages.Count - 1; i >= 0; i--)
        {
            if (hostages[i].Item1 == hostage)
            {
                hostages[i] = (hostages[i].Item1, true);
            }
        }

        // Counted on every call, even when the unit is not in the list.
        savedHostages++;
    }

    public void SetUnitSpawner(UnitSpawner[] unitSpawner)
    {
        this.unitSpawner = unitSpawner;
    }

    /// <summary>
    /// Returns true when no relevant spawner is still working. Spawners that are null or have no
    /// queue are skipped, and an empty array returns true. Zombie spawners count only for type
    /// None, whatever their queue type; other spawners count for their queue's type. Example:
    /// asking for Red with an unfinished zombie spawner and a finished red spawner returns true.
    /// </summary>
    private bool UnitSpawnerFinished(Unit.UnitType type)
    {
        if (unitSpawner == null)
        {
            return false;
        }

        for (int i = 0; i < unitSpawner.Length; i++)
        {
            if (unitSpawner[i] != null && unitSpawner[i].queue != null)
            {
                if (unitSpawner[i].isZombieSpawner && type == Unit.UnitType.None)
                {
                    if (!unitSpawner[i].Finished) return false;
                }
                else if (!unitSpawner[i].isZombieSpawner && unitSpawner[i].queue.UnitType == type && !unitSpawner[i].Finished)
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// An empty list returns true, so with no flags both sides pass this test; a null list returns
    /// false.
    /// </summary>
    private bool AllFlagsOfType(Unit.UnitType targetOwner)
    {
        if (flagComponents != null)
        {
            for (int i = 0; i < flagComponents.Count; i++)
            {
                if (flagComponents[i].owner != targetOwner)
                {
                    return false;
                }
            }

            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Stores the battle setup and wires the end menu buttons. The death check and player stats
    /// depend on a non-null player here.
    /// </summary>
    public void Init(Unit player, bool gameOverOnPlayerDeath, int gamemodeIndex, GameObject targetMarker,
        List<GameObject> flags, bool captureAllFlagsToWin, Unit eliminationTarget, List<Unit> hostages, Transform evacArea, Tuple<string, Sprite, Action, bool>[] buttonSettings)
    {
        this.player = player;
        // Without a player, playerType and gameOverOnPlayerDeath keep their previous values.
        if (player != null)
        {
            playerType = player.unitType;
            startedWithPlayer = true;
            this.gameOverOnPlayerDeath = gameOverOnPlayerDeath;
        }
        this.gamemodeIndex = gamemodeIndex;
        this.targetMarker = targetMarker;
        this.flags = flags;
        // A new list on each call; an object without a Flag component adds a null entry.
        flagComponents = new List<Flag>();
        if (flags != null)
        {
            for (int i = 0; i < flags.Count; i++)
            {
                flagComponents.Add(flags[i].GetComponent<Flag>());
            }
        }
        this.captureAllFlagsToWin = captureAllFlagsToWin;
        this.eliminationTarget = eliminationTarget;
        // Hostages are copied into a new list, all marked unsaved, so later changes to the
        // caller's list do not affect counting.
        this.hostages = new List<(Unit, bool)>();
        if (hostages != null)
        {
            for (int i = 0; i < hostages.Count; i++)
            {
                this.hostages.Add((hostages[i], false));
            }
        }
        this.evacArea = evacArea;
        originalHostageAmount = hostages != null ? hostages.Count : 0;

        isCampaign = CurrentCustomBattleData.currentCampaign != null;

        // Each button takes the settings at its index: item1 as tooltip text, item2 as icon, item3
        // as click action and item4 as interactable. Extra buttons get a dash and are disabled.
        for (int i = 0; i < endMenuButtons.Length; i++)
        {
            if (i < buttonSettings.Length)
            {
                endMenuButtons[i].GetComponent<TextTooltip>().text = buttonSettings[i].item1;
                endMenuButtons[i].GetComponentInFirstChildRow<Image>().sprite = buttonSettings[i].item2;
                // Copied into a local declared inside the loop so each listener calls its own
                // action; a lambda reading i would see its final value.
                Action tempAction = buttonSettings[i].item3;
                endMenuButtons[i].onClick.AddListener(() =>
                {
                    // Time scale is reset before the action runs, since EndGame calls FadeOutTime.
                    TimeController.Instance.SetTimeScale(1f);
                    tempAction();
                });
                endMenuButtons[i].interactable = buttonSettings[i].item4;
            }
            else
            {
                endMenuButtons[i].GetComponent<TextTooltip>().text = "-";
                endMenuButtons[i].interactable = false;
            }
        }
    }

    /// <summary>
    /// Gives the battle a player team without a Unit. player stays null and gameOverOnPlayerDeath
    /// is left as it is, but team-based campaign results and stats treat that team as the player's.
    /// </summary>
    public void FakePlayer(Unit.UnitType type)
    {
        playerType = type;
        startedWithPlayer = true;
    }

    /// <summary>
    /// The ended flag makes later calls return early. Callers set endCondition first, because the
    /// campaign and stats code below reads it.
    /// </summary>
    public void EndGame(string text, Material mat)
    {
        if (ended) return;

        if (TimeController.Instance != null)
        {
            TimeController.Instance.SetTimeScale(1f);
            TimeController.Instance.FadeOutTime(1);
        }
        ended = true;

        // A sorting order of 1 draws this canvas over canvases with a lower order.
        gameObject.GetComponent<Canvas>().sortingOrder = 1;

        background.GetComponent<Image>().material = mat;
        backgroundText.text = text;

        background.SetActive(true);

        // The background shows at once, while the menu waits for a 1.5 delay scheduled through
        // SuperInvoke.
        this.SuperInvoke(() => { endMenu.SetActive(true); }, 1.5f, true);

        if (SmoothFlyCamera.Instance != null)
        {
            SmoothFlyCamera.Instance.useUnscaledInput = true;
        }

        // The spectate HUD and the HUD lose their whole GameObjects; for the movement controller
        // only the component is destroyed.
        var s = SpectateHUD.Instance;
        if (s != null)
        {
            Destroy(s.gameObject);
        }

        var hud = HUD.Instance;
        if (hud != null)
        {
            Destroy(hud.gameObject);
        }

        var movement = CharacterMovementController.Instance;
        if (movement != null)
        {
            Destroy(movement);
        }

        // isCampaign was fixed in Init; the inner check confirms that the campaign and its save
        // still exist.
        if (isCampaign)
        {
            if (CurrentCustomBattleData.currentCampaign != null && CurrentCustomBattleData.currentCampaignSave != null)
            {
                // A player win is the player's team victory or a GeneralVictory; anything else
                // takes the else branch.
                if (endCondition == EndGameCondition.BlueVictory && playerType == Unit.UnitType.Blue ||
                    endCondition == EndGameCondition.RedVictory && playerType == Unit.UnitType.Red ||
                    endCondition == EndGameCondition.GeneralVictory)
                {
                    // unlockedIndex only advances when this level was the furthest unlocked one.
                    // Example: level 2 with unlocked 2 moves both to 3; replaying level 1 with
                    // unlocked 3 gives level 2 and unlocked 3.
                    if (CurrentCustomBattleData.currentCampaignSave.levelIndex == CurrentCustomBattleData.currentCampaignSave.unlockedIndex)
                    {
                        CurrentCustomBattleData.currentCampaignSave.unlockedIndex++;
                    }
                    CurrentCustomBattleData.currentCampaignSave.levelIndex++;

                    if (player != null)
                    {
                        // Collects each carried item name with the equipment types it may match,
                        // so a weapon name only matches weapon entries in the database.
                        var armorList = new List<(string, EquipmentDatabase.EquipmentType[])>();

                        CharacterArmorBones armorBones = player.GetComponent<CharacterArmorBones>();
                        if (armorBones != null)
                        {
                            armorList.AddRange(armorBones.GetEquipmentNames());
                        }
                        CharacterWeaponTracker weaponTracker = player.GetComponent<CharacterWeaponTracker>();
                        if (weaponTracker != null)
                        {
                            if (weaponTracker.primaryWeapon != null)
                            {
                                // Strips the suffix Unity adds to instantiated copies so the name
                                // compares equal to the prefab name.
                                armorList.Add((weaponTracker.primaryWeapon.name.Replace("(Clone)",""), new EquipmentDatabase.EquipmentType[]
                                {
                                EquipmentDatabase.EquipmentType.PrimaryWeapon,
                                EquipmentDatabase.EquipmentType.SecondaryWeapon,
                                EquipmentDatabase.EquipmentType.Rpg
                                }));
                            }
                            if (weaponTracker.secondaryWeapon != null)
                            {
                                armorList.Add((weaponTracker.secondaryWeapon.name.Replace("(Clone)", ""), new EquipmentDatabase.EquipmentType[]
                                {
                                 EquipmentDatabase.EquipmentType.PrimaryWeapon,
                                 EquipmentDatabase.EquipmentType.SecondaryWeapon,
                                 EquipmentDatabase.EquipmentType.Rpg
                                }));
                            }
                            if (weaponTracker.shield != null)
                            {
                                armorList.Add((weaponTracker.shield.name.Replace("(Clone)", ""), new EquipmentDatabase.EquipmentType[]
                                {
                                 EquipmentDatabase.EquipmentType.Shield
                                }));
                            }
                            if (weaponTracker.support != null)
                            {
                                armorList.Add((weaponTracker.support.name.Replace("(Clone)", ""), new EquipmentDatabase.EquipmentType[]
                                {
                                 EquipmentDatabase.EquipmentType.Grenade,
                                 EquipmentDatabase.EquipmentType.Support
                                }));
                            }
                        }

                        // For each collected name, every database entry whose prefab name matches
                        // ignoring case, and whose type is allowed, adds one to that id's count.
                        // When the id is not in the inventory yet, a new entry with count 1 is
                        // appended.
                        for (int i = 0; i < armorList.Count; i++)
                        {
                            for (int j = 0; j < GameManager.equipmentDatabase.objects.Length; j++)
                            {
                                if (GameManager.equipmentDatabase.objects[j].prefab != null &&
                                    GameManager.equipmentDatabase.objects[j].prefab.name.ToLower() == armorList[i].Item1.ToLower()
                                    && Array.IndexOf(armorList[i].Item2, GameManager.equipmentDatabase.objects[j].type) != -1)
                                {
                                    bool found = false;
                                    for (int k = 0; k < CurrentCustomBattleData.currentCampaignSave.inventoryData.items.Length; k++)
                                    {
                                        if (CurrentCustomBattleData.currentCampaignSave.inventoryData.items[k].a == GameManager.equipmentDatabase.objects[j].id)
                                        {
                                            CurrentCustomBattleData.currentCampaignSave.inventoryData.items[k].b += 1;
                                            found = true;
                                            break;
                                        }
                                    }
                                    if (!found)
                                    {
                                        // Arrays cannot grow, so Concat builds a new array with
                                        // the extra entry and replaces the old one.
                                        CurrentCustomBattleData.currentCampaignSave.inventoryData.items =
                                            CurrentCustomBattleData.currentCampaignSave.inventoryData.items.Concat(
                                                new ArsenalInventoryPanel.ArsenalInventoryData.IntTuple[]
                                                {
                                                    new ArsenalInventoryPanel.ArsenalInventoryData.IntTuple(GameManager.equipmentDatabase.objects[j].id, 1)
                                                }).ToArray();
                                    }
                                }
                            }
                        }

                        var healthComponent = player.GetComponent<HealthComponent>();
                        if (healthComponent != null)
                        {
                            // Carries the player's current health into the campaign save.
                            CurrentCustomBattleData.currentCampaignSave.hp = healthComponent.Health;
                        }
                    }

                    CurrentCustomBattleData.currentCampaignSave.Save();
                    GameObject campaignPrepareInstance = Instantiate(Resources.Load("Prefabs/CampaignPreparePanel"), transform) as GameObject;
                    // Once levelIndex passes the last level the campaign ends. Example: with 5
                    // levels, winning level index 4 sets levelIndex to 5, which ends it.
                    if (CurrentCustomBattleData.currentCampaignSave.levelIndex >= CurrentCustomBattleData.currentCampaign.levels.Length)
                    {
                        CampaignPreparePanel.Instance.EndCampaign(CurrentCustomBattleData.currentCampaign);
                    }
                    else
                    {
                        CampaignPreparePanel.Instance.Init(CurrentCustomBattleData.currentCampaign,
                            CurrentCustomBattleData.currentCampaignSave, false);
                    }
                }
                else
                {
                    // On a loss, each inventory entry whose id equals one of the loadout ids gains
                    // one. The else-if chain adds at most one per entry, even if its id fills
                    // several slots.
                    for (int i = 0; i < CurrentCustomBattleData.currentCampaignSave.inventoryData.items.Length; i++)
                    {
                        if (CurrentCustomBattleData.currentCampaignSave.inventoryData.items[i].a == CurrentCustomBattleData.data.equipmentData.primaryWeaponId)
                        {
                            CurrentCustomBattleData.currentCampaignSave.inventoryData.items[i].b += 1;
                        }
                        else if (CurrentCustomBattleData.currentCampaignSave.inventoryData.items[i].a == CurrentCustomBattleData.data.equipmentData.secondaryWeaponId)
                        {
                            CurrentCustomBattleData.currentCampaignSave.inventoryData.items[i].b += 1;
                        }
                        else if (CurrentCustomBattleData.currentCampaignSave.inventoryData.items[i].a == CurrentCustomBattleData.data.equipmentData.shieldId)
                        {
                            CurrentCustomBattleData.currentCampaignSave.inventoryData.items[i].b += 1;
                        }
                        else if (CurrentCustomBattleData.currentCampaignSave.inventoryData.items[i].a == CurrentCustomBattleData.data.equipmentData.supportId)
                        {
                            CurrentCustomBattleData.currentCampaignSave.inventoryData.items[i].b += 1;
                        }
                        else if (CurrentCustomBattleData.currentCampaignSave.inventoryData.items[i].a == CurrentCustomBattleData.data.equipmentData.helmetId)
                        {
                            CurrentCustomBattleData.currentCampaignSave.inventoryData.items[i].b += 1;
                        }
                        else if (CurrentCustomBattleData.currentCampaignSave.inventoryData.items[i].a == CurrentCustomBattleData.data.equipmentData.chestPlateId)
                        {
                            CurrentCustomBattleData.currentCampaignSave.inventoryData.items[i].b += 1;
                        }
                        else if (CurrentCustomBattleData.currentCampaignSave.inventoryData.items[i].a == CurrentCustomBattleData.data.equipmentData.armPlateId)
                        {
                            CurrentCustomBattleData.currentCampaignSave.inventoryData.items[i].b += 1;
                        }
                    }
                }
            }
        }

        // Conquest and king of the hill wins count only when the winning team is the player's.
        // Zombie mode passes DurationTime divided by 60 to MaxStat.
        switch (gamemodeIndex)
        {
            case 2:
                {
                    if (startedWithPlayer)
                    {
                        if (endCondition == EndGameCondition.BlueVictory && playerType == Unit.UnitType.Blue
                            || endCondition == EndGameCondition.RedVictory && playerType == Unit.UnitType.Red)
                        {
                            SteamAchievements.Instance.AddToStat("Conquest_Wins", 1);
                        }
                    }
                    break;
                }
            case 3:
                {
                    if (startedWithPlayer)
                    {
                        if (endCondition == EndGameCondition.BlueVictory && playerType == Unit.UnitType.Blue
                            || endCondition == EndGameCondition.RedVictory && playerType == Unit.UnitType.Red)
                        {
                            SteamAchievements.Instance.AddToStat("KOTH_Wins", 1);
                        }
                    }
                    break;
                }
            case 4:
                {
                    if (startedWithPlayer)
                    {
                        SteamAchievements.Instance.MaxStat("Zombie_Time", (ZombieMode.Instance.DurationTime / 60.0f));
                    }
                    break;
                }
        }

        // Counts team wins for the player's team and GeneralVictory, and only when the battle
        // started with a player.
        if (CurrentCustomBattleData.data != null && CurrentCustomBattleData.data.isRandomBattle && startedWithPlayer)
        {
            if (endCondition == EndGameCondition.BlueVictory && playerType == Unit.UnitType.Blue
                            || endCondition == EndGameCondition.RedVictory && playerType == Unit.UnitType.Red || endCondition == EndGameCondition.GeneralVictory)
            {
                SteamAchievements.Instance.AddToStat("RandomBattle_Wins", 1);
            }
        }

        // Increment the finished battles stat, regardless of if the player won or not
        SteamAchievements.Instance.AddToStat("FinishedBattles", 1);

        // Add player kills to stat
        if (startedWithPlayer)
        {
            // Kills and destroyed objects add to running totals, while the per-game kill stats go
            // through MaxStat.
            SteamAchievements.Instance.AddToStat("Kills", playerKills);

            SteamAchievements.Instance.MaxStat("KillsInGame", playerKills);
            SteamAchievements.Instance.MaxStat("KilledHorsesInGame", horseKills);
            SteamAchievements.Instance.MaxStat("KilledTeammatesInGame", friendlyKills);
            SteamAchievements.Instance.AddToStat("DestroyedObjects", buildingDestructions);
        }

        // Save stats if anything got updated
        if (SteamAchievements.Instance.UpdateRequired)
        {
            SteamAchievements.Instance.Store();
        }
    }

    public void Spectate()
    {
        // Frees the main camera from its parent and adds a fly camera, so the scene can be viewed
        // after the end.
        Camera.main.transform.SetParent(null);

        Camera.main.gameObject.AddComponent<SmoothFlyCamera>();

        // Fix to hands disappearing on spectate
        if (player != null)
        {
            CameraTarget camTarget = player.GetComponent<CameraTarget>();
            if (camTarget != null)
            {
                if (camTarget.FirstPerson)
                {
                    camTarget.ChangeView();
                    camTarget.UpdateVisuals();
                }
            }

            if (player.GetComponent<CharacterBodyParts>() != null)
            {
                // Turns the player body into a full ragdoll; this runs only while the player
                // object still exists.
                player.GetComponent<CharacterBodyParts>().CreateCompleteRagdoll();
            }
        }

        if (HUD.Instance != null)
        {
            Destroy(HUD.Instance.gameObject);
        }

        // Loaded from Resources, so the prefab must sit at Resources/Prefabs/SpectateHUD.
        Instantiate(Resources.Load<GameObject>("Prefabs/SpectateHUD"));
    }

    public void LoadCustomBattleEditor()
    {
        // The static flag survives the scene load, unlike this panel.
        CurrentCustomBattleData.EDITOR_LOAD_AT_START = true;
        SceneManager.LoadScene("CustomBattleEditor");
    }
}
