/*
 * Slides the object along world x at 3 units per second while activated, reversing when its x in
 * ModernWeaponRange.Instance's local space leaves range, and optionally turning it toward its
 * travel direction; Init restores the position captured in Awake.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ArsenalTargetMover : MonoBehaviour
{
    public Vector2 range;
    public bool rotate;
    private Vector3 defaultPosition;
    private float sign = -1;
    private bool activated;
    private float cooldown;
    private void Awake()
    {
        this.defaultPosition = transform.localPosition;
    }
    public void Init(bool enabled)
    {
        transform.localPosition = this.defaultPosition;
        this.activated = enabled;
        this.sign = -1f;
        this.cooldown = 0;
    }
    private void Update()
    {
        if (activated)
        {
            transform.position += Vector3.right * Time.deltaTime * this.sign * 3f;
            Vector3 pos = ModernWeaponRange.Instance.transform.InverseTransformPoint(transform.position);
            this.cooldown -= Time.deltaTime;
            // range.x is the lower and range.y the upper bound on that local x.
            if (pos.x > this.range.y || pos.x < this.range.x)
            {
                // The one-second cooldown keeps the direction from flipping every frame while the
                // target is still outside the bounds.
                if (this.cooldown <= 0)
                {
                    this.sign *= -1f;
                    this.cooldown = 1;
                }
            }
            if (rotate)
            {
                transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(pos + Vector3.right * sign - pos), Time.deltaTime * 5);
            }
        }
    }
}
