/*
 * Bobs an armature by adding a sine step, times strength, to its local position each frame; the
 * phase advances with speed.
 */
using UnityEngine;

public class ReaperAnimation : MonoBehaviour {

    public Transform armature;
    private float time;

    public float speed;
    public float strength;
    
    // Update is called once per frame
    void Update () {
        armature.localPosition += (Vector3.up * Mathf.Sin(time)) * strength;
        time += Time.deltaTime * speed;
	}
}
