/*
 * Wires the close button to CustomBattleEditor's NavPreviewClose, so the editor singleton must
 * exist when the button is clicked.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
 
public class NavPreviewPanel : MonoBehaviour
{
    public Button closeButton;
 
    private void Awake()
    {
        closeButton.onClick.AddListener(()=> { CustomBattleEditor.Instance.NavPreviewClose(); });
    }
}
