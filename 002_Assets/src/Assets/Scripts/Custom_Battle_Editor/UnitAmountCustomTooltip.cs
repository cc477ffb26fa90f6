/*
 * Counts the editor's scene contents once, on Awake, and writes each count into its Text field.
 * Blue and red counts come from tag searches. The neutral count keeps only tagged objects whose
 * CustomBattleEditorUnit is not flagged as an object, environment or equipment. Entries of the
 * current preview are then taken off by tag, objects are counted from the unit instance list, and
 * environment pieces by component search.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UnitAmountCustomTooltip : CustomTooltipContent
{
    public Text blueAmountText;
    public Text redAmountText;
    public Text noneAmountText;
    public Text objectAmountText;
    public Text environmentAmountText;
    void Awake()
    {
        int blueCount = GameObject.FindGameObjectsWithTag("EditorBlueUnit").Length;
        int redCount = GameObject.FindGameObjectsWithTag("EditorRedUnit").Length;
        int noneCount = 0;
        foreach (var i in GameObject.FindGameObjectsWithTag("EditorNoneUnit")) 
        {
            // Objects without a CustomBattleEditorUnit are skipped.
            if(!i.TryGetComponent(out CustomBattleEditorUnit unit)) continue;
            if(unit.isObject) continue;
            if(unit.isEnvironment) continue;
            if(unit.isEquipment) continue;
            noneCount += 1;
        }
        // Each non-null preview entry takes one off the count for its tag, and other tags are
        // ignored; e.g. 5 blue-tagged objects with 2 blue preview entries shows 3.
        if(CustomBattleEditor.Instance.CurrentPreviewData.preview != null)
        {
            foreach(var i in CustomBattleEditor.Instance.CurrentPreviewData.preview)
            {
                if(i != null)
                {
                    switch (i.tag)
                    {
                        case "EditorBlueUnit":
                            blueCount -= 1;
                        break;
                        case "EditorRedUnit":
                            redCount -= 1;
                        break;
                        case "EditorNoneUnit":
                            noneCount -= 1;
                        break;
                    }
                }
            }
        }
        blueAmountText.text = blueCount.ToString();
        redAmountText.text = redCount.ToString();
        noneAmountText.text = noneCount.ToString();
        int objectCount = 0;
        // Objects come from the static instance list rather than a tag search, and preview entries
        // are not subtracted here.
        foreach(var i in CustomBattleEditorUnit.Instances) 
        {
            if(i.isObject)
                objectCount += 1;
        }
        objectAmountText.text = objectCount.ToString();
        int environmentCount = FindObjectsOfType<EnvironmentObject>().Length;
        environmentAmountText.text = environmentCount.ToString();
    }

}
