// Stand-in for the Unity engine (UnityEngine.CullingGroup, CullingGroupEvent): plain, holds the spheres; nothing is culled, so no state ever changes.
namespace UnityEngine
{
    public struct CullingGroupEvent
    {
        public bool isVisible => false;
    }

    public class CullingGroup
    {
        public delegate void StateChanged(CullingGroupEvent sphere);

        BoundingSphere[] m_Spheres;
        int m_Count;
        Vector3 m_Reference;

        public StateChanged onStateChanged { get; set; }
        public Camera targetCamera { get; set; }

        public void SetBoundingSpheres(BoundingSphere[] array) { m_Spheres = array; }
        public void SetBoundingSphereCount(int count) { m_Count = count; }
        public void SetDistanceReferencePoint(Vector3 point) { m_Reference = point; }
        public void Dispose() { m_Spheres = null; }
    }
}
