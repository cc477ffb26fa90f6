/*
 * Seeds the attached LineRenderer with three fixed points in Awake. Each press of 7 reads the
 * current points back and replaces them with Math3D.SmoothCurve's result.
 */
using UnityEngine;

public class LR_InterpolationTest : MonoBehaviour
{
    LineRenderer lr;

    private void Awake()
    {
        lr = gameObject.GetComponent<LineRenderer>();
        lr.positionCount = 3;
        lr.SetPositions(new Vector3[] { new Vector3(0, 0, 0), new Vector3(10, 10, 10), new Vector3(20, 0, 20)});
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Alpha7))
        {
            // Sized from positionCount so that points added by earlier presses are read too.
            Vector3[] pos = new Vector3[lr.positionCount];
            lr.GetPositions(pos);
            lr.SetPositions(Math3D.SmoothCurve(pos, 1));
        }
    }
}
