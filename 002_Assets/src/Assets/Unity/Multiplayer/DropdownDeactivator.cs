/*
 * Greys out chosen options of a Dropdown while its popup list is open. It searches for the
 * "Dropdown List" child on every frame, because the list exists only while the popup is open. A
 * null or empty index array does nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Dropdown))]
public class DropdownDeactivator : MonoBehaviour {

    public int[] optionsToDeactivate;
    Transform dropdownList;

    private void Update()
    {
        if (optionsToDeactivate == null || optionsToDeactivate.Length == 0)
        {
            return;
        }
        dropdownList = gameObject.transform.Find("Dropdown List");
        if (dropdownList != null)
        {
            Transform content = dropdownList.Find("Viewport").Find("Content");
            for(int i = 0; i < optionsToDeactivate.Length; i++)
            {
                // Each option index is offset by one, because the first child under Content is the
                // item template the Dropdown copies. For example, option 2 is child 3. Indices
                // past the last child are skipped.
                if(optionsToDeactivate[i] + 1 < content.childCount)
                {
                    content.GetChild(optionsToDeactivate[i] + 1).GetComponent<Toggle>().interactable = false;
                    content.GetChild(optionsToDeactivate[i] + 1).GetComponentInChildren<Text>().GetComponent<CanvasRenderer>().SetAlpha(0.5f);
                }
            }
        }
    }
}
