// Stand-in for Michsky's Frost UI package (Michsky.UI.Frost): the files only import it; plain.
namespace Michsky.UI.Frost
{
    public class SwitchManager : UnityEngine.MonoBehaviour { }
}
