using UnityEngine;

namespace AncientWarfare3.AW3Aero
{
    // Hands the player's input to the war plane's controller (added when the player takes the pilot's seat); unless the
    // tutorial holds the plane's attack back, its guns fire while attack is held and throw drops a bomb.
    public class PlayerWarPlaneController : MonoBehaviour
    {
        WarPlaneController controller;
        WarPlane plane;

        void Awake()
        {
            controller = gameObject.GetComponent<WarPlaneController>();
            plane = gameObject.GetComponent<WarPlane>();
        }

        void Update()
        {
            if (controller == null) return;

            float lever = (Input.GetKey(KeyCode.LeftShift) ? 1f : 0f) - (Input.GetKey(KeyCode.LeftControl) ? 1f : 0f);
            controller.Move(Input.GetAxis("Horizontal"), -Input.GetAxis("Vertical"),
                (Input.GetKey(KeyCode.E) ? 1f : 0f) - (Input.GetKey(KeyCode.Q) ? 1f : 0f),
                controller.ThrottleInput + lever);

            if (plane == null || (TutorialSystem.Instance != null && TutorialSystem.Instance.LockVehicleAttack)) return;
            if (Input.GetKey(InputControls.Current.attackKey.code))
            {
                for (int i = 0; i < plane.modernWeapons.Length; i++)
                    plane.modernWeapons[i].Shoot(false, transform.forward, Vector3.zero);
            }
            if (Input.GetKeyDown(InputControls.Current.throwKey.code))
                plane.DropBomb();
        }
    }
}
