// Stand-in for the Unity UI package (UnityEngine.UI.CanvasScaler): plain, scales nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
    }
}
