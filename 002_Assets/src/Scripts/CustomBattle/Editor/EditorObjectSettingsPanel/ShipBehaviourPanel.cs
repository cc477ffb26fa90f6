/*
 * Edits the ship settings (behaviour type, boarding type, projectile type and experience) of every
 * selected editor unit tagged "Ship". Init hooks each UI control so that any change is written
 * into every unit in the list. Activate rebuilds that list from the selection and drops objects
 * that are not ships. It then either loads the first ship's values into the controls or shows the
 * error panel when the ships disagree. Merge settles a disagreement by majority vote, and
 * GetCurrentData and Paste carry settings between selections. Update animates the panel height and
 * shows the boarding controls only for behaviour index 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static CustomBattleData;

public class ShipBehaviourPanel : EditorObjectSettingsPanel
{
    public ToggleButtonSwitch behaviourSwitch;
    public Text descriptionText;
    public Text navalBoardingText;
    public ToggleButtonSwitch navalBoardingSwitch;
    public UI_EnumSelection projectileSelection;
    public Text projectileDescriptionText;
    public Slider experienceSlider;

    public float defaultHeight;
    public float landingHeight;

    /// <summary>
    /// The ships being edited. Activate fills this list, and the control callbacks, Merge,
    /// GetCurrentData and Paste all read it.
    /// </summary>
    private List<CustomBattleEditorUnit> units = new List<CustomBattleEditorUnit>();
    private RectTransform rt;

    protected override void Init()
    {
        this.behaviourSwitch.dontAutoSet = true;
        
        this.rt = this.gameObject.GetComponent<RectTransform>();

        // SelectedIndex is cast straight to ShipBehaviourType, so the order of the switch buttons
        // must match the enum's numeric order. The description is refreshed afterwards because its
        // first sentence depends on the behaviour.
        this.behaviourSwitch.onValueChanged += () =>
        {
            if (units != null && units.Count > 0)
            {
                for (int index = 0; index < units.Count; index++)
                {
                    if (units[index] != null)
                    {
                        units[index].shipBehaviour.type = (CustomBattleObject.ShipBehaviour.ShipBehaviourType)this.behaviourSwitch.SelectedIndex;
                    }
                }
            }

            this.UpdateDescriptionText();
        };

        // Works like the behaviour handler, with SelectedIndex cast to BoardingBehaviourType. It
        // does not refresh the description because no text depends on boarding.
        this.navalBoardingSwitch.onValueChanged += () =>
        {
            if (units != null && units.Count > 0)
            {
                for (int index = 0; index < units.Count; index++)
                {
                    if (units[index] != null)
                    {
                        units[index].shipBehaviour.boardingType = (CustomBattleObject.ShipBehaviour.BoardingBehaviourType)this.navalBoardingSwitch.SelectedIndex;
                    }
                }
            }
        };

        // The enum value comes from the selection itself rather than from an index. The
        // description is refreshed because its second text depends on the projectile type.
        this.projectileSelection.Selection.onValueChanged += () =>
        {
            if (units != null && units.Count > 0)
            {
                for (int index = 0; index < units.Count; index++)
                {
                    if (units[index] != null)
                    {
                        units[index].shipBehaviour.projectileType = projectileSelection.GetEnumValue<CustomBattleObject.ShipBehaviour.ProjectileType>();
                    }
                }
            }

            this.UpdateDescriptionText();
        };

        // Writes experienceSlider.value, which equals the callback argument, into every ship. No
        // description text depends on experience.
        this.experienceSlider.onValueChanged.AddListener((x) =>
        {
            if (units != null && units.Count > 0)
            {
                for (int index = 0; index < units.Count; index++)
                {
                    if (units[index] != null)
                    {
                        units[index].shipBehaviour.experience = experienceSlider.value;
                    }
                }
            }
        });

        projectileSelection.Awake();
    }

    protected override void Activate(List<GameObject> selectedUnits)
    {
        // With no editor or an empty selection the panel hides at once, and the list from the
        // previous activation is not cleared.
        if (CustomBattleEditor.Instance == null || selectedUnits.Count == 0)
        {
            behaviourSwitch.dontAutoSet = true;
            this.gameObject.SetActive(false);
            return;
        }

        units.Clear();
        // Every selected object adds its CustomBattleEditorUnit component, whatever its tag, and
        // the loop below filters the list.
        selectedUnits.ForEach(n => units.Add(n.GetComponent<CustomBattleEditorUnit>()));
        
        //remove all units that are not ships
        for (int index = units.Count - 1; index >= 0; index--)
        {
            // The loop runs from the end, so RemoveAt only shifts entries that have already been
            // checked.
            if (units[index].tag != "Ship")
            {
                units.RemoveAt(index);
            }
            else
            {
                if (units[index].shipBehaviour == null)
                {
                    // Ships that have no settings yet get a new default object, so later code can
                    // read shipBehaviour without a null check.
                    units[index].shipBehaviour = new CustomBattleObject.ShipBehaviour();
                }
            }
        }

        // A selection with no ships hides the panel.
        if (units.Count == 0)
        {
            this.gameObject.SetActive(false);
            return;
        }

        if (units.Count > 0)
        {
            // Only type, projectile and boarding are compared with the first ship. If any differ,
            // the controls keep their previous values. Experience is not compared, so ships with
            // different experience still load the first ship's value.
            if (units.All(n => n.shipBehaviour.type == units[0].shipBehaviour.type) == false ||
               units.All(n => n.shipBehaviour.projectileType == units[0].shipBehaviour.projectileType) == false ||
               units.All(n => n.shipBehaviour.boardingType == units[0].shipBehaviour.boardingType) == false)
            {
                this.ShowErrorPanel();
            }
            else
            {
                this.HideErrorPanel();
                this.UpdateVisualsFromShip(units[0]);
            }
        }

        // On the error path the controls were not reloaded, so the description reflects whatever
        // they showed before.
        this.UpdateDescriptionText();
    }

    private void Update()
    {
        // The height eases toward defaultHeight for index 0 and toward landingHeight otherwise.
        // Each frame covers deltaTime * 10 of the remaining gap, so at 60 fps it closes about a
        // sixth of the gap per frame.
        this.rt.sizeDelta = new Vector2(this.rt.sizeDelta.x, Mathf.Lerp(this.rt.sizeDelta.y, this.behaviourSwitch.SelectedIndex == 0 ? this.defaultHeight : this.landingHeight, Time.deltaTime * 10f));
        // The boarding controls appear only for index 0, the behaviour whose description says the
        // ship attacks other ships.
        if (behaviourSwitch.SelectedIndex == 0)
        {
            navalBoardingText.gameObject.SetActive(true);
            navalBoardingSwitch.gameObject.SetActive(true);
        }
        else
        {
            navalBoardingText.gameObject.SetActive(false);
            navalBoardingSwitch.gameObject.SetActive(false);
        }
    }

    private void UpdateDescriptionText()
    {
        if (behaviourSwitch.SelectedIndex == 0)
        {
            descriptionText.text = "The ship will attack other ships. If there is no target left, it will bring the units to the coast";
        }
        else
        {
            descriptionText.text = "The ship will NOT attack other ships. The target is to bring units on top to the coast";
        }

        // An enum member without a case here leaves the old projectile text in place and only
        // prints a message.
        switch (this.projectileSelection.GetEnumValue<CustomBattleObject.ShipBehaviour.ProjectileType>())
        {
            case CustomBattleObject.ShipBehaviour.ProjectileType.Default:
                this.projectileDescriptionText.text = "Default cannon projectiles are classic metal spheres, which will cause medium damage";
                break;
            case CustomBattleObject.ShipBehaviour.ProjectileType.Scatter:
                this.projectileDescriptionText.text = "Scatter projectiles are like a shotgun, which is quite effective against units";
                break;
            case CustomBattleObject.ShipBehaviour.ProjectileType.Explosive:
                this.projectileDescriptionText.text = "Explosive projectiles will explode on impact";
                break;
            case CustomBattleObject.ShipBehaviour.ProjectileType.Explosive_Scatter:
                this.projectileDescriptionText.text = "Explosive scatter projectiles will explode on impact and break into small fragments";
                break;
            default:
                print("Switch label missing!");
                break;
        }
    }

    /// <summary>
    /// Copies one ship's settings into the controls. Assigning Slider.value raises onValueChanged
    /// when the value changes, so the Init listener then writes this experience into every ship in
    /// the list.
    /// </summary>
    private void UpdateVisualsFromShip(CustomBattleEditorUnit unit)
    {
        this.behaviourSwitch.SelectedIndex = (int)unit.shipBehaviour.type;
        this.experienceSlider.value = unit.shipBehaviour.experience;
        this.projectileSelection.SetDisplayValue(unit.shipBehaviour.projectileType.ToString(), true);
        this.navalBoardingSwitch.SelectedIndex = (int)unit.shipBehaviour.boardingType;
    }

    /// <summary>
    /// For each of type, projectile and boarding, Merge counts the ships per enum member, picks the
    /// member with the highest count and writes it to every ship. Only a strictly greater count
    /// replaces the current pick, so a tie goes to the earlier member. For example, 2 Attack and 2
    /// Landing ships become Attack.
    /// </summary>
    protected override void Merge()
    {
        if (units != null && units.Count > 0)
        {
            // The winning position in this array is cast back to the enum, so the order here
            // (Attack, Landing) must match the enum's numeric values.
            int[] behaviourCounter = new int[] { units.Count(n => n.shipBehaviour.type == CustomBattleObject.ShipBehaviour.ShipBehaviourType.Attack), units.Count(n => n.shipBehaviour.type == CustomBattleObject.ShipBehaviour.ShipBehaviourType.Landing) };
            int index = 0;
            for (int i = 1; i < behaviourCounter.Length; i++)
            {
                if (behaviourCounter[i] > behaviourCounter[index])
                {
                    index = i;
                }
            }

            for (int i = 0; i < units.Count; i++)
            {
                units[i].shipBehaviour.type = (CustomBattleObject.ShipBehaviour.ShipBehaviourType)index;
            }

            // Example counts: Default 1, Scatter 3, Explosive 3, Explosive_Scatter 0. Index 1 wins
            // and every ship becomes Scatter, because Explosive's 3 is not greater than 3.
            int[] projectileCounter = new int[] { units.Count(n => n.shipBehaviour.projectileType == CustomBattleObject.ShipBehaviour.ProjectileType.Default), units.Count(n => n.shipBehaviour.projectileType == CustomBattleObject.ShipBehaviour.ProjectileType.Scatter), units.Count(n => n.shipBehaviour.projectileType == CustomBattleObject.ShipBehaviour.ProjectileType.Explosive), units.Count(n => n.shipBehaviour.projectileType == CustomBattleObject.ShipBehaviour.ProjectileType.Explosive_Scatter) };
            index = 0;
            for (int i = 1; i < projectileCounter.Length; i++)
            {
                if (projectileCounter[i] > projectileCounter[index])
                {
                    index = i;
                }
            }

            for (int i = 0; i < units.Count; i++)
            {
                units[i].shipBehaviour.projectileType = (CustomBattleObject.ShipBehaviour.ProjectileType)index;
            }

            // The order here is On, then Off, and it must match BoardingBehaviourType's numeric
            // values for the cast below.
            int[] boardingCounter = new int[] { units.Count(n => n.shipBehaviour.boardingType == CustomBattleObject.ShipBehaviour.BoardingBehaviourType.On), units.Count(n => n.shipBehaviour.boardingType == CustomBattleObject.ShipBehaviour.BoardingBehaviourType.Off)};
            index = 0;
            for (int i = 1; i < boardingCounter.Length; i++)
            {
                if (boardingCounter[i] > boardingCounter[index])
                {
                    index = i;
                }
            }

            for (int i = 0; i < units.Count; i++)
            {
                units[i].shipBehaviour.boardingType = (CustomBattleObject.ShipBehaviour.BoardingBehaviourType)index;
            }

            // After the merge all ships agree, so the error is cleared and the controls show the
            // first ship's values, which also pushes its experience to the others through the
            // slider.
            this.HideErrorPanel();
            this.UpdateVisualsFromShip(units[0]);
        }
    }

    /// <summary>
    /// Supplies the first ship's settings for copying, or null when no ships are selected.
    /// </summary>
    protected override object GetCurrentData()
    {
        if (units.Count > 0 && units[0] != null)
        {
            return units[0].shipBehaviour;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// The cast throws InvalidCastException if settings is not a ShipBehaviour. Null entries in the
    /// list are skipped.
    /// </summary>
    protected override void Paste(object settings)
    {
        for (int i = 0; i < units.Count; i++)
        {
            if (units[i] != null)
            {
                units[i].shipBehaviour = (CustomBattleObject.ShipBehaviour)settings;
            }
        }

        if (units.Count > 0 && units[0] != null)
        {
            this.UpdateVisualsFromShip(units[0]);
            this.HideErrorPanel();
        }
    }
}
