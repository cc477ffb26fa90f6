// Stand-in for the Fog Volume 3 package (FogVolumeRenderer, the camera component): plain, renders nothing.
public class FogVolumeRenderer : UnityEngine.MonoBehaviour { }
