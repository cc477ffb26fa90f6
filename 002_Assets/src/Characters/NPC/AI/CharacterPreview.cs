/*
 * Orbits a preview camera around a stored point on the yaw axis while the user drags. SetData must
 * be called before any drag, SetAngle or GetAngle call, because the camera field stays unset until
 * then.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CharacterPreview : MonoBehaviour, IDragHandler
{
    public float speed = 10f;
    public float distance = 4.5f;
    public float heightAddition = 0.5f;

    Camera c;
    Vector3 pos;

    public void SetData(Camera camera, Vector3 playerPos)
    {
        c = camera;
        pos = playerPos;

        Rotate(-90);
    }

    public void OnDrag(PointerEventData eventData)
    {
        Rotate(Input.GetAxis("Mouse X") * speed);
    }

    private void Rotate(float angle)
    {
        Quaternion r = c.transform.rotation;
        r = Quaternion.Euler(r.eulerAngles.x, r.eulerAngles.y + angle, r.eulerAngles.z);

        c.transform.rotation = r;
        // The offset sits distance behind and heightAddition above the point and turns with the
        // camera, so the camera stays on a circle around the point with the point roughly ahead of
        // it.
        c.transform.position = r * new Vector3(0, heightAddition, -distance) + pos;
    }
    public void SetAngle(float angle)
    {
        Quaternion r = c.transform.rotation;
        r = Quaternion.Euler(r.eulerAngles.x, angle, r.eulerAngles.z);

        c.transform.rotation = r;
        c.transform.position = r * new Vector3(0, heightAddition, -distance) + pos;
    }
    public float GetAngle()
    {
        return c.transform.rotation.eulerAngles.y;
    }
}
