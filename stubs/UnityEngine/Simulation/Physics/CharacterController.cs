// Stand-in for the Unity engine (UnityEngine.CharacterController): plain, Move moves the transform by the motion, nothing collides.
namespace UnityEngine
{
    [System.Flags]
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public class CharacterController : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public bool isGrounded { get; set; }
        public override Bounds bounds => WorldBounds(center, CapsuleSize(radius, height, 1));

        public CollisionFlags Move(Vector3 motion)
        {
            transform.position = transform.position + motion;
            return CollisionFlags.None;
        }
    }
}
