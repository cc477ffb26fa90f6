/*
 * Chooses which pickable object a character would interact with. Each frame, Update casts the HUD
 * interaction ray up to 6 units and keeps a hit whose own tag, parent tag or root Hostage tag
 * marks it as receivable. A coroutine started in Awake walks the static allObjects list for the
 * nearest receivable object within 2.5 units and collects ammo from nearby sources.
 * SelectedReceivable returns the raycast choice when there is one, otherwise the proximity choice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CharacterInteractionManager : MonoBehaviour
{
    /// <summary>
    /// Tags checked on the hit object first and, only if that fails, on its parent.
    /// </summary>
    string[] equipmentTags = new string[] { "Weapon", "Shield", "SupportEquipment", "SmallAmmoPack", "Armor", "AirdropPackage" };

    CharacterWeaponTracker cwt;
    CharacterHelpComponent helpComponent;

    IReceivableObject selectedReceivable;
    public IReceivableObject SelectedRaycastReceivable { get { return selectedRaycastReceivable; } }
    public IReceivableObject SelectedReceivable { get { return selectedRaycastReceivable != null ? selectedRaycastReceivable : selectedReceivable; } }
    IReceivableObject selectedRaycastReceivable;
    IReceivableObject updateTempReceivable;

    GameObject interactableObject;
    /// <summary>
    /// Shared by all instances; the coroutine re-reads Count on each step, so entries added between
    /// frames are seen.
    /// </summary>
    public static List<IReceivableObject> allObjects = new List<IReceivableObject>();

    const float minShieldDistance = 2.5f;
    const float minWeaponDistance = 3.5f;
    const float minInteractableObjectDistance = 4f;

    private void Awake()
    {
        cwt = gameObject.GetComponent<CharacterWeaponTracker>();
        helpComponent = gameObject.GetComponent<CharacterHelpComponent>();
        StartCoroutine(ReceivableObjectUpdate());
    }

    private void Update()
    {
        if (Physics.Raycast(HUD.GetInteractionRay(helpComponent), out RaycastHit hit, 6))
        {
            // When the hit's own tag matches, the parent and root are never consulted, even if the
            // hit cannot be received; control then falls through to clearing the selection.
            if (Array.IndexOf(equipmentTags, hit.transform.tag) != -1)
            {
                updateTempReceivable = hit.transform.GetComponent<IReceivableObject>();
                if (updateTempReceivable != null && updateTempReceivable.CanBeReceived())
                {
                    selectedRaycastReceivable = updateTempReceivable;
                    return;
                }
            }
            else if (hit.transform.parent != null && Array.IndexOf(equipmentTags, hit.transform.parent.tag) != -1)
            {
                updateTempReceivable = hit.transform.parent.GetComponent<IReceivableObject>();
                if (updateTempReceivable != null && updateTempReceivable.CanBeReceived())
                {
                    selectedRaycastReceivable = updateTempReceivable;
                    return;
                }
            }
            else if (hit.transform.root.tag == "Hostage")
            {
                updateTempReceivable = hit.transform.root.GetComponent<IReceivableObject>();
                if (updateTempReceivable != null && updateTempReceivable.CanBeReceived())
                {
                    selectedRaycastReceivable = updateTempReceivable;
                    return;
                }
            }
            else
            {
                selectedRaycastReceivable = null;
                return;
            }
            // Reached when a tagged object was hit but cannot be received.
            selectedRaycastReceivable = null;
        }
        else
        {
            selectedRaycastReceivable = null;
        }
    }

    IEnumerator ReceivableObjectUpdate()
    {
        IReceivableObject updatedReceivable;
        float minDst;
        while (true)
        {
            updatedReceivable = null;
            Vector3 currentPos = transform.position;
            // Starting at minShieldDistance means only objects closer than 2.5 units can be
            // chosen; for example, candidates at 1.8 and 2.2 leave the one at 1.8 selected.
            minDst = minShieldDistance;
            for (int i = 0; i < allObjects.Count; i++)
            {
                IReceivableObject o = allObjects[i];

                // Raycast-only objects are left to Update.
                if (o != null && o.IsRaycastOnly())
                    continue;

                if (o != null && o.CanBeReceived())
                {
                    float dst = Vector3.Distance(o.GetPosition(), currentPos);
                    if (dst < minDst)
                    {
                        minDst = dst;
                        updatedReceivable = o;
                    }
                    // Every eligible ammo source within range feeds the tracker on each pass, not
                    // only the nearest one.
                    if (dst < minShieldDistance && o.CanGetAmmoFrom())
                    {
                        cwt.AddAmmunationSave(o.GetAmmo(), true);
                    }
                }

                // Yields at i = 0, 10, 20 and so on, which spreads a long list over several
                // frames.
                if (i % 10 == 0) yield return null;
            }

            // Published only after a full pass, so the choice can lag behind movement that happens
            // during the scan.
            selectedReceivable = updatedReceivable;
            yield return null;
        }
    }
}
