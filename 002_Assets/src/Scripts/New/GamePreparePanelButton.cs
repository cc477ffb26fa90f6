/*
 * Clicking the required Button activates the assigned GamePreparePanel and then calls its Init
 * with the isConquest flag.
 */
using UnityEngine;
using UnityEngine.UI;


[RequireComponent(typeof(Button))]
public class GamePreparePanelButton : MonoBehaviour
{
    public bool isConquest = false;
    public GamePreparePanel gpp;
    private void Start()
    {
        gameObject.GetComponent<Button>().onClick.AddListener(() => { gpp.gameObject.SetActive(true); gpp.Init(isConquest); });
    }
}
