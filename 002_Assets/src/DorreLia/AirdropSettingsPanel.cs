/*
 * Edits airdrop filters through UI toggles: one toggle per unit era, plus one each for melee,
 * ranged, grenade and support items. Load copies saved settings onto the toggles, and
 * CurrentSettings reads the toggles back into a new settings object each time it is accessed.
 */
using static RandomBattlePanel;
using System;
using System.Collections.Generic;
using UnityEngine;

public class AirdropSettingsPanel : MonoBehaviour
{
    
    public Tuple_UnitEra_ToggleButton[] unitEraToggles;

    public UI_ToggleButton meleeTypeToggle, rangedTypeToggle, grenadeTypeToggle, supportTypeToggle;

    public CustomBattleData.AirdropSettings CurrentSettings
    {
        get
        {
            // Every era toggle is written out, in array order, with its on or off state, so
            // disabled eras are stored explicitly.
            List<Tuple<Unit.UnitEra, bool>> settings = new List<Tuple<Unit.UnitEra, bool>>();
            for(int i = 0; i < unitEraToggles.Length; i++)
            {
                settings.Add(new Tuple<Unit.UnitEra, bool>(unitEraToggles[i].item1, unitEraToggles[i].item2.IsOn));
            }
            return new CustomBattleData.AirdropSettings()
            {
                allowedEras = settings.ToArray(),
                allowMeleeType = meleeTypeToggle.IsOn,
                allowRangedType = rangedTypeToggle.IsOn,
                allowGrenadeType = grenadeTypeToggle.IsOn,
                allowSupportType = supportTypeToggle.IsOn
            };
        }
    }

    public void Load(CustomBattleData.AirdropSettings data)
    {
        // Missing data, or data without an era list, turns every filter on.
        if(data == null || data.allowedEras == null)
        {
            for(int i = 0; i < unitEraToggles.Length; i++)
            {
                unitEraToggles[i].item2.IsOn = true;
            }
            meleeTypeToggle.IsOn = true;
            rangedTypeToggle.IsOn = true;
            grenadeTypeToggle.IsOn = true;
            supportTypeToggle.IsOn = true;
        }
        else
        {
            // Toggles are matched by era value. A toggle with no saved entry keeps its current
            // state, and if an era appears twice, the later entry wins.
            for (int i = 0; i < data.allowedEras.Length; i++)
            {
                for(int j = 0; j < unitEraToggles.Length; j++)
                {
                    if(data.allowedEras[i].item1 == unitEraToggles[j].item1)
                    {
                        unitEraToggles[j].item2.IsOn = data.allowedEras[i].item2;
                    }
                }
            }
            meleeTypeToggle.IsOn = data.allowMeleeType;
            rangedTypeToggle.IsOn = data.allowRangedType;
            grenadeTypeToggle.IsOn = data.allowGrenadeType;
            supportTypeToggle.IsOn = data.allowSupportType;
        }
    }

}
