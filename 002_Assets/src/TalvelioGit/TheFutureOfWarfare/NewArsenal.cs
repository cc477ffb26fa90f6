using UnityEngine;

// The Arsenal scene: the player tries weapons on the range; the cursor is free while the arsenal's menu is open.
public class NewArsenal : MonoBehaviour
{
    public static NewArsenal Instance { get; private set; }

    public GameObject menu;

    public bool LockCursor
    {
        get { return menu == null || !menu.activeInHierarchy; }
    }

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
