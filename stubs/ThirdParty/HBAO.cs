// Stand-in for the HBAO ambient occlusion package (HBAO, HBAO_Core): plain, holds what is set, renders nothing.
using UnityEngine;

public class HBAO_Core : MonoBehaviour
{
    public enum Quality { Lowest, Low, Medium, High }

    public enum Resolution { Full, Half }

    public struct GeneralSettings
    {
        public Quality quality;
        public Resolution resolution;
    }

    public GeneralSettings generalSettings { get; set; }
}

public class HBAO : HBAO_Core { }
