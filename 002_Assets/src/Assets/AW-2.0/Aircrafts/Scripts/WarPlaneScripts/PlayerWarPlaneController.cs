using UnityEngine;

namespace AncientWarfare3.AW3Aero
{
    // Hands the player's input to the war plane's controller (added when the player takes the pilot's seat).
    public class PlayerWarPlaneController : MonoBehaviour
    {
        WarPlaneController controller;

        void Awake()
        {
            controller = gameObject.GetComponent<WarPlaneController>();
        }

        void Update()
        {
            if (controller == null) return;

            float lever = (Input.GetKey(KeyCode.LeftShift) ? 1f : 0f) - (Input.GetKey(KeyCode.LeftControl) ? 1f : 0f);
            controller.Move(Input.GetAxis("Horizontal"), -Input.GetAxis("Vertical"),
                (Input.GetKey(KeyCode.E) ? 1f : 0f) - (Input.GetKey(KeyCode.Q) ? 1f : 0f),
                controller.ThrottleInput + lever);
        }
    }
}
