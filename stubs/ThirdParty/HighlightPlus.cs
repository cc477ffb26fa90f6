// Stand-in for the HighlightPlus package (HighlightPlus.HighlightEffect, HighlightProfile): plain, holds what is set, renders nothing.
using UnityEngine;

namespace HighlightPlus
{
    public class HighlightProfile : ScriptableObject { }

    public class HighlightEffect : MonoBehaviour
    {
        public HighlightProfile profile;

        public bool highlighted { get; set; }

        public void ProfileLoad(HighlightProfile profile)
        {
            if (profile != null)
                this.profile = profile;
        }
    }
}
