using UnityEngine;

// Spins a propeller or rotor while enabled (the war plane enables it when the engine runs).
public class PlaneRotor : MonoBehaviour
{
    public Vector3 axis = Vector3.forward;
    public float speed = 1800f;

    void Update()
    {
        transform.Rotate(axis, speed * Time.deltaTime, Space.Self);
    }
}
