/*
 * Only in custom battle editor mode, and when ignore is false, gives the object a random rotation
 * once at start: up to rotationAngle either side of -90 on X, and up to rotationAngle of yaw.
 */
using UnityEngine;

public class RotateInEditor : MonoBehaviour
{
    public float rotationAngle = 45f;

    [HideInInspector]
    public bool ignore;

    void Start()
    {
        if (GameManager.IsCustomBattleEditor && ignore == false)
        {
            transform.rotation = Quaternion.Euler(-90 + Random.Range(-rotationAngle, rotationAngle), Random.Range(-rotationAngle, rotationAngle), 0f);
        }
    }
}
