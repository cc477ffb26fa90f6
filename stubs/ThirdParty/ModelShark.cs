// Stand-in for ModelShark's Pro Tips tooltip package (namespace ModelShark): the files only import it; plain.
namespace ModelShark
{
    public class TooltipTrigger : UnityEngine.MonoBehaviour { }
}
