// Stand-in for the FXV shield effect package (FXV.FXVShield): plain, holds what is set, renders nothing.
using UnityEngine;

namespace FXV
{
    public class FXVShield : MonoBehaviour
    {
        private bool shieldActive = true;

        public void SetShieldActive(bool active, bool animated = true)
        {
            shieldActive = active;
        }

        public void OnHit(Vector3 hitPos, float hitScale = 1f) { }
    }
}
