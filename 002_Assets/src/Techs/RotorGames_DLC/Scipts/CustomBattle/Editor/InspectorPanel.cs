/*
 * Base for inspector panels. Inspector shows those whose HasTarget is true, ordered by ascending
 * priority, under a header showing the header text.
 */
using UnityEngine;

public abstract class InspectorPanel : MonoBehaviour
{   
    public string header;
    public RectTransform RectTransform
    {
        get
        {
            // Looked up on first use, so it works even before this object has woken.
            if (rt == null)
            {
                rt = gameObject.GetComponent<RectTransform>();
            }
            return rt;
        }
    }
    private RectTransform rt;
    public abstract bool HasTarget
    {
        get;
    }
    public int priority = -1;
}
