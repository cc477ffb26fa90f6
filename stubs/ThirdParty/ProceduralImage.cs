// Stand-in for the Procedural UI Image package (UnityEngine.UI.ProceduralImage): the files only import it; plain.
namespace UnityEngine.UI.ProceduralImage
{
    public abstract class ProceduralImageModifier : MonoBehaviour { }
}
