/*
 * Drives an equipment viewer that loads every entry of the EquipmentDatabase resource, groups the
 * entries by category and shows them one at a time. The Index property is the single entry point
 * for paging: it wraps around, updates the counter text and rebuilds the preview. Building the
 * preview spawns the item's prefab at the origin, colours armor, aims the main camera at it and
 * fills the name, description and stat rows. Update lets the user spin the preview by dragging
 * with the left mouse button and eases the panel height towards targetHeight.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using AncientWarfare3;

public partial class Arsenal : MonoBehaviour
{
    [HideInInspector]
    public GameObject currentObject;
    /// <summary>
    /// Sorted once in Start; every index refers into this array.
    /// </summary>
    EquipmentDatabase.ED_Object[] allObjects;

    int index;

    /// <summary>
    /// Values past either end wrap around, so with 5 items setting 5 gives 0 and setting -1 gives
    /// 4. Any value above the last index becomes 0 rather than wrapping by modulo. The counter
    /// shows index+1, so the first item reads 1/5.
    /// </summary>
    public int Index {
        get {
            return index;
        }
        set {
            index = value;
            if (index > allObjects.Length-1) {
                index = 0;
            }
            if(index < 0) {
                index = allObjects.Length - 1;
            }
            amountText.text = (index + 1) + "/" + allObjects.Length;
            UpdateCurrentObject();
        }
    }

    public Transform objectPanel;
    public Text nameText, descriptionText;
    public Color tagColor, progressBackgroundColor, progressFillColor;
    public Text amountText;
    public Button previousButton, nextButton, allObjectsButton;
    RectTransform objectPanelRt;
    float targetHeight;

    private void Start() {
        // Booleans sort true first, so primary weapons lead, followed by secondary weapons,
        // support, shields, chest plates and helmets. All other types follow in database order
        // because LINQ ordering is stable.
        allObjects = Resources.Load<EquipmentDatabase>("CustomAssets/EquipmentDatabase").objects
            .OrderByDescending(n => n.type == EquipmentDatabase.EquipmentType.PrimaryWeapon)
            .ThenByDescending(n => n.type == EquipmentDatabase.EquipmentType.SecondaryWeapon)
            .ThenByDescending(n => n.type == EquipmentDatabase.EquipmentType.Support)
            .ThenByDescending(n => n.type == EquipmentDatabase.EquipmentType.Shield)
            .ThenByDescending(n => n.type == EquipmentDatabase.EquipmentType.ChestPlate)
            .ThenByDescending(n => n.type == EquipmentDatabase.EquipmentType.Helmet)
            .ToArray();
        // Must come after allObjects is assigned, because the setter indexes into the array and
        // spawns the first preview.
        Index = 0;
        objectPanelRt = objectPanel.GetComponent<RectTransform>();
        previousButton.onClick.AddListener(() => {
            Index--;
        });

        nextButton.onClick.AddListener(() => {
            Index++;
        });
    }

    float x;
    private void Update() {
        if (Input.GetKey(KeyCode.Mouse0)) {
            if (currentObject != null) {
                // Horizontal mouse movement is negated and turned into degrees around the world Y
                // axis through the preview's bounds centre. For example, an axis value of 0.5 at
                // 60 fps turns it about 0.83 degrees in that frame.
                x = -Input.GetAxis("Mouse X");
                currentObject.transform.RotateAround(currentObject.GetComponent<Renderer>().bounds.center, new Vector3(0, 1, 0), x * Time.deltaTime * 100);
            }            
        }

        // Each frame closes a fraction deltaTime*10 of the gap to targetHeight, about a sixth at
        // 60 fps, which gives an eased resize.
        objectPanelRt.sizeDelta = new Vector2(objectPanelRt.sizeDelta.x, Mathf.Lerp(objectPanelRt.sizeDelta.y, targetHeight, Time.deltaTime * 10));
    }

    void UpdateCurrentObject() {
        // Only one preview exists at a time; the previous one is destroyed before the next is
        // spawned.
        if (currentObject != null) {
            Destroy(currentObject);
        }

        Quaternion q = Quaternion.Euler(-90, -15, 0);
        if (allObjects[index].type == EquipmentDatabase.EquipmentType.Shield) {
            q = Quaternion.Euler(-90, 135, 0);
        }
        // Chest and arm plates turn by their Armor's defaultRotation.y. For example, a value of 90
        // gives -15 + 90 - 90 = -15 degrees of yaw.
        if (allObjects[index].type == EquipmentDatabase.EquipmentType.ChestPlate || allObjects[index].type == EquipmentDatabase.EquipmentType.ArmPlate) {
            q = Quaternion.Euler(-90, -15 + allObjects[index].prefab.GetComponent<Armor>().defaultRotation.y - 90, 0);
        }
        if (allObjects[index].prefab.GetComponent<Weapon>() != null) {
            // Weapons whose default z rotation is 180, or whose prefab name contains "bow" or
            // "blow" in any letter case, are turned a further 180 degrees about Y.
            if (allObjects[index].prefab.GetComponent<Weapon>().defaultRotation.z == 180 || allObjects[index].prefab.name.ToLower().Contains("bow") || allObjects[index].prefab.name.ToLower().Contains("blow")) {
                q = Quaternion.Euler(q.eulerAngles + new Vector3(0, 180, 0));
            }
        }
        currentObject = Instantiate(allObjects[index].prefab, new Vector3(0, 0, 0), q);
        if (currentObject.GetComponent<Weapon>() != null) {
            // The Weapon and Armor scripts are disabled on the preview instance.
            currentObject.GetComponent<Weapon>().enabled = false;
        }
        if (currentObject.GetComponent<Armor>() != null) {
            currentObject.GetComponent<Armor>().enabled = false;
            // Armor is coloured with its own default colours before it is shown.
            SerializableColor[] sc = SerializableColor.ArrayFromArmor(currentObject.GetComponent<Armor>().defaultColors);
            print(sc.Length);
            UnitArmorizer.TryColorizeArmor(currentObject, ref sc);
        }

        // The bounds start from the root Renderer, which the prefab must have, and grow to cover
        // every child renderer. The camera is then placed 3 units along x and 2 units up from the
        // centre, looking at it.
        Bounds b = currentObject.GetComponent<Renderer>().bounds;
        foreach(Renderer r in currentObject.GetComponentsInChildren<Renderer>()) {
            b.Encapsulate(r.bounds);
        }
        Camera.main.transform.position = b.center + new Vector3(3, 2, 0);
        Camera.main.transform.LookAt(b.center);

        DrawObjectStats(allObjects[index]);
    }

    void DrawObjectStats(EquipmentDatabase.ED_Object o) {
        nameText.text = o.name;
        // An empty description shows an italic placeholder.
        descriptionText.text = o.description == "" ? "<i>NO DESCRIPTION</i>" : "<i>" + o.description + "</i>";
        if (o.prefab.GetComponent<AncientWeapon>() != null) {
            AncientWeapon aw = o.prefab.GetComponent<AncientWeapon>();

            // Bar stats are passed as Vector2(value, maximum), with 150 as the maximum for ancient
            // weapons; tag rows are string arrays.
            DrawStats(
                new Tuple<string, object>("Damage", new Vector2(aw.damage, 150)),
                new Tuple<string, object>("Tags", new string[] { aw.cutBodyParts ? "Sharp" : "Blunt", aw.allowShield ? "Allow Shield" : "Forbit Shield" })
                );
        }
        else if (o.prefab.GetComponent<ModernWeapon>() != null) {
            ModernWeapon mw = o.prefab.GetComponent<ModernWeapon>();

            List<string> firemodes = new List<string>();
            foreach (ModernWeapon.Firemode f in mw.supportedFireModes) {
                firemodes.Add(f.ToString());
            }
            // Damage is multiplied by bulletAmount only when it is above 1, so 20 damage with 8
            // bullets shows 160 of 250. Rpm is measured against 1200.
            DrawStats(
                new Tuple<string, object>("Damage", new Vector2(mw.damage * (mw.bulletAmount > 1 ? mw.bulletAmount : 1), 250)),
                new Tuple<string, object>("Rpm", new Vector2(mw.rpm, 1200)),
                new Tuple<string, object>("Rounds", new string[] {mw.magazineCapacity.ToString()}),
                new Tuple<string, object>("Caliber", new string[] { CaliberToString(mw.caliber) }),
                new Tuple<string, object>("Firemodes", firemodes.ToArray())
                );
        }
        else {
            // Items that are neither kind of weapon get an empty stat list.
            DrawStats();
        }
    }

    /// <summary>
    /// Both Other calibers map to "Other". Any value without a case logs a message and also returns
    /// "Other".
    /// </summary>
    public static string CaliberToString(ModernWeapon.Caliber c) {
        switch(c) {
            case ModernWeapon.Caliber._556mm:
                return "5.56mm";
            case ModernWeapon.Caliber._762mm:
                return "7.62mm";
            case ModernWeapon.Caliber._127mm:
                return "12.7mm";
            case ModernWeapon.Caliber._9mm:
                return "9mm";
            case ModernWeapon.Caliber._Gauge12:
                return "Gauge 12";
            case ModernWeapon.Caliber._BowArrow:
                return "Arrow";
            case ModernWeapon.Caliber._CrossbowBolt:
                return "Bolt";
            case ModernWeapon.Caliber._Other_Sharp:
                return "Other";
            case ModernWeapon.Caliber._Other_Blunt:
                return "Other";
            case ModernWeapon.Caliber._45ACP:
                return ".45 ACP";
            case ModernWeapon.Caliber._460mm:
                return "4.60mm";
            case ModernWeapon.Caliber._44Magnum:
                return ".44 Magnum";
            case ModernWeapon.Caliber._RPG:
                return "RPG";
            case ModernWeapon.Caliber.Flame:
                return "Flame";
            case ModernWeapon.Caliber.Energy:
                return "Energy";
            case ModernWeapon.Caliber.Laser:
                return "Laser";
            case ModernWeapon.Caliber.GL20mm:
                return "GL20";
            case ModernWeapon.Caliber._20mm:
                return "20mm";
            case ModernWeapon.Caliber._88mm:
                return "88mm";
            case ModernWeapon.Caliber.RepairFluid:
                return "Repair Fluid";
            case ModernWeapon.Caliber.PaintBall:
                return "Paintball";
        }
        print("Switch label missing!");
        return "Other";
    }
}
