/*
 * Shows a floating "(amount / capacity)" label over a unit in the custom battle editor. Start
 * creates a child label object placed at offset. Every frame, Update sums the amounts stored in
 * the unit's drop-plane and transport data and pushes the text to that label.
 */
using UnityEngine;
using TMPro;

public class EditorFillAmountDrawer : MonoBehaviour
{
    public Vector3 offset;
    EditorFillAmountText editorFillAmountText;
    CustomBattleEditorUnit unit;

    void Awake()
    {
        // Outside the editor only this component is removed; its GameObject stays.
        if (!GameManager.IsCustomBattleEditor) Destroy(this);
    }

    // Start is called before the first frame update
    void Start()
    {
        unit = gameObject.GetComponent<CustomBattleEditorUnit>();

        editorFillAmountText = new GameObject("EditorFillAmountText").AddComponent<EditorFillAmountText>();
        // Parenting makes the label follow the unit, and offset is read in the unit's local space.
        editorFillAmountText.transform.SetParent(transform);
        editorFillAmountText.transform.localPosition = offset;
    }

    void Update()
    {
        if (unit != null)
        {
            int amount = 0;
            int capacity = 0;

            if (unit.dropPlaneData != null && unit.dropPlaneData.dropPlaneUnitData != null)
            {
                for (int i = 0; i < unit.dropPlaneData.dropPlaneUnitData.Count; i++)
                {
                    amount += unit.dropPlaneData.dropPlaneUnitData[i].amount;
                }

                capacity = unit.GetComponent<IDropAirVehicle>().UnitTransportSpace;
            }
            else if (unit.GetComponent<IDropAirVehicle>() != null)
            {
                capacity = unit.GetComponent<IDropAirVehicle>().UnitTransportSpace;
            }

            // Transport capacity is assigned after the drop-plane capacity, so a unit with both
            // shows the placement point count, while amount adds both sums. Example: drop entries
            // 3 and 4 plus a transport entry of 2, with 6 placement points, gives (9 / 6).
            if (unit.transportVehicleData != null && unit.transportVehicleData.unitPlaceData != null)
            {
                for (int i = 0; i < unit.transportVehicleData.unitPlaceData.Count; i++)
                {
                    amount += unit.transportVehicleData.unitPlaceData[i].amount;
                }

                capacity = unit.GetComponent<TransportVehicleComponent>().unitPlacementPoints.Length;
            }
            else if (unit.GetComponent<TransportVehicleComponent>() != null)
            {
                capacity = unit.GetComponent<TransportVehicleComponent>().unitPlacementPoints.Length;
            }

            editorFillAmountText.SetText("(" + amount + " / " + capacity + ")");
        }
    }

}
