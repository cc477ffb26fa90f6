/*
 * Keeps one six-entry id array per weapon slot. Init fills each dropdown with the attachments the
 * given weapon accepts and directs edits to that slot. The dropdown handlers write the chosen ids
 * back, and the Current...Data properties read them out as TupleInt6. LoadData replaces the stored
 * ids, but the dropdowns show them only from the next Init. The close button hides the panel and
 * raises onAttachmentPanelClosed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

// Chooses a modern weapon's attachments for the four weapon slots (primary .. quaternary) of the equipment and
// unit creator screens. Each slot keeps six ids (TupleInt6): sight, barrel, modification, grip, bayonet, bullet; 0 is none.
public class AttachmentPanel : MonoBehaviour
{
    public UI_Selection sightSelection, barrelSelection, modificationSelection, gripSelection, bayonetSelection, bulletSelection;
    public Button closeButton;

    public event Action onAttachmentChanged;
    public event Action onAttachmentPanelClosed;

    /// <summary>
    /// Indexed [slot][attachment kind]; zeros mean nothing chosen.
    /// </summary>
    private int[][] data = { new int[6], new int[6], new int[6], new int[6] };
    /// <summary>
    /// For each kind, maps a dropdown index to an attachment id; index 0 is always id 0.
    /// </summary>
    private int[][] ids = new int[6][];
    private UI_Selection[] selections;
    private int slot;
    private bool init;

    public TupleInt6 CurrentPrimaryData { get { return GetData(0); } }
    public TupleInt6 CurrentSecondaryData { get { return GetData(1); } }
    public TupleInt6 CurrentTertiaryData { get { return GetData(2); } }
    public TupleInt6 CurrentQuaternaryData { get { return GetData(3); } }

    public void Awake()
    {
        // Guarded so Init can call it on a panel that is still inactive without subscribing the
        // handlers twice.
        if (init)
        {
            return;
        }
        init = true;
        selections = new UI_Selection[] { sightSelection, barrelSelection, modificationSelection, gripSelection, bayonetSelection, bulletSelection };
        for (int i = 0; i < selections.Length; i++)
        {
            // A copy of i, so each handler keeps its own kind rather than the loop's final value.
            int k = i;
            selections[k].onValueChanged += () =>
            {
                // Writes into whichever slot was last given to Init, not the slot that was open
                // when the handler was subscribed.
                data[slot][k] = ids[k][selections[k].Index];
                if (onAttachmentChanged != null)
                {
                    onAttachmentChanged();
                }
            };
        }
        closeButton.onClick.AddListener(() =>
        {
            gameObject.SetActive(false);
            if (onAttachmentPanelClosed != null)
            {
                onAttachmentPanelClosed();
            }
        });
    }

    // Shows the attachments the weapon takes, for the weapon in this slot (0 primary, 1 secondary, 2 tertiary, 3 quaternary).
    public void Init(ModernWeapon weapon, int slot)
    {
        Awake();
        this.slot = slot;
        // Entries that are null or have no prefab are never offered.
        AttachmentDatabase.AD_Object[] all = GameManager.attachmentDatabase.attachments.Where(n => n != null && n.prefab != null).ToArray();
        Fill(0, all.Where(n => weapon.AllowSight(n)));
        Fill(1, all.Where(n => weapon.AllowBarrel(n)));
        Fill(2, all.Where(n => weapon.allowModificationCustomization && Fits<WeaponModification>(n, weapon)));
        Fill(3, all.Where(n => weapon.allowGripCustomization && Fits<WeaponGrip>(n, weapon)));
        Fill(4, all.Where(n => weapon.allowBayonetCustomization && Fits<WeaponBayonet>(n, weapon)));
        Bullet[] bullets = GameManager.bulletDatabase.bullets ?? new Bullet[0];
        // Bullets must match the weapon's caliber exactly; their none entry reads Default.
        Fill(5, bullets.Where(n => n.id > 0 && n.caliber == weapon.realCaliber).Select(n => (n.id, n.name)), "Default");
    }

    public void LoadData(Tuple<int, int, int, int, int, int> primary, Tuple<int, int, int, int, int, int> secondary,
        Tuple<int, int, int, int, int, int> tertiary, Tuple<int, int, int, int, int, int> quaternary)
    {
        Tuple<int, int, int, int, int, int>[] t = { primary, secondary, tertiary, quaternary };
        for (int i = 0; i < t.Length; i++)
        {
            // A null tuple clears that slot to all zeros.
            data[i] = t[i] == null ? new int[6] : new int[] { t[i].item1, t[i].item2, t[i].item3, t[i].item4, t[i].item5, t[i].item6 };
        }
    }

    // As ModernWeapon.AttachmentSetup fits modifications, grips and bayonets.
    private static bool Fits<T>(AttachmentDatabase.AD_Object a, ModernWeapon weapon) where T : Component
    {
        return a.prefab.GetComponent<T>() != null && (a.era == Unit.UnitEra.All || a.era == weapon.era);
    }

    private void Fill(int k, IEnumerable<AttachmentDatabase.AD_Object> items)
    {
        Fill(k, items.Select(n => (n.id, n.name)), "None");
    }

    // Lists the choices (first the none entry) and shows the slot's current one; an id the weapon does not take becomes none.
    private void Fill(int k, IEnumerable<(int id, string name)> items, string noneName)
    {
        List<(int id, string name)> list = items.ToList();
        ids[k] = new int[] { 0 }.Concat(list.Select(n => n.id)).ToArray();
        // A stored id missing from the new list gives IndexOf -1, which is clamped to 0: with ids
        // 0,3,7 a stored 7 selects index 2, while a stored 9 resets to none.
        int index = Math.Max(0, Array.IndexOf(ids[k], data[slot][k]));
        data[slot][k] = ids[k][index];
        selections[k].SetData(new string[] { noneName }.Concat(list.Select(n => n.name)).ToArray(), index);
        // A kind with no choices is hidden, though its id has still been reset to 0.
        selections[k].gameObject.SetActive(list.Count > 0);
    }

    private TupleInt6 GetData(int s)
    {
        // Builds a new tuple, so later changes in the panel do not alter tuples already handed
        // out.
        int[] d = data[s];
        return new TupleInt6 { item1 = d[0], item2 = d[1], item3 = d[2], item4 = d[3], item5 = d[4], item6 = d[5] };
    }
}
