// Stand-in for the Low Poly Water package (LPWAsset.LowPolyWaterScript): plain, renders nothing.
namespace LPWAsset
{
    public class LowPolyWaterScript : UnityEngine.MonoBehaviour { }
}
