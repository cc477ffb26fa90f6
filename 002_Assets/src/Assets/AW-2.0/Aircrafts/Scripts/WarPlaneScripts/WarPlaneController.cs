using UnityEngine;

namespace AncientWarfare3.AW3Aero
{
    // Flies the war plane from the roll, pitch, yaw and throttle inputs its AI or player control hands it.
    // It moves the transform itself and hands its velocity to the rigidbody for what reads it there.
    public class WarPlaneController : MonoBehaviour
    {
        public float minSpeed = 15f;
        public float maxSpeed = 60f;
        public float acceleration = 10f;
        public float throttleChangeSpeed = 0.5f;
        // degrees per second at full input
        public float rollSpeed = 90f;
        public float pitchSpeed = 40f;
        public float yawSpeed = 15f;
        // turn rate of a plane on its side
        public float bankTurnSpeed = 45f;

        float roll, pitch, yaw, throttle, overrideRoll, overridePitch, overrideYaw;
        bool running, immobilized;
        Rigidbody rb;

        // throttle lever from -1 (idle) to 1 (full)
        public float ThrottleInput { get; private set; }
        public float ForwardSpeed { get; private set; }
        public float Altitude { get; private set; }

        void Awake()
        {
            rb = gameObject.GetComponent<Rigidbody>();
        }

        // Inputs from -1 to 1: roll right, nose up, yaw right, throttle lever position.
        public void Move(float roll, float pitch, float yaw, float throttle)
        {
            this.roll = roll;
            this.pitch = pitch;
            this.yaw = yaw;
            this.throttle = Mathf.Clamp(throttle, -1f, 1f);
        }

        // Added to the inputs until it is set back to zero (collision avoidance).
        public void OverrideInput(float roll, float pitch, float yaw)
        {
            overrideRoll = roll;
            overridePitch = pitch;
            overrideYaw = yaw;
        }

        // Starts the engine at full speed, for planes that start in the air.
        public void QuickStart()
        {
            if (immobilized) return;
            running = true;
            throttle = ThrottleInput = 1f;
            ForwardSpeed = maxSpeed;
        }

        public void Immobilize()
        {
            immobilized = true;
            running = false;
            roll = pitch = yaw = 0f;
            throttle = ThrottleInput = -1f;
        }

        void Update()
        {
            Altitude = Physics.Raycast(transform.position, Vector3.down, out RaycastHit hit) ? hit.distance : transform.position.y;
            if (!running) return;

            float t = Time.deltaTime;
            ThrottleInput = Mathf.MoveTowards(ThrottleInput, throttle, throttleChangeSpeed * t);
            // climbing costs speed, diving gains it
            float targetSpeed = Mathf.Lerp(minSpeed, maxSpeed, ThrottleInput * 0.5f + 0.5f) - transform.forward.y * 9.81f;
            ForwardSpeed = Mathf.MoveTowards(ForwardSpeed, targetSpeed, acceleration * t);

            transform.Rotate(-Mathf.Clamp(pitch + overridePitch, -1f, 1f) * pitchSpeed * t,
                Mathf.Clamp(yaw + overrideYaw, -1f, 1f) * yawSpeed * t,
                -Mathf.Clamp(roll + overrideRoll, -1f, 1f) * rollSpeed * t, Space.Self);
            // a banked plane turns towards its lower wing
            transform.Rotate(0f, -transform.right.y * bankTurnSpeed * t, 0f, Space.World);

            Vector3 velocity = transform.forward * ForwardSpeed;
            transform.position += velocity * t;
            if (rb != null) rb.velocity = velocity;
        }
    }
}
