/*
 * Base tooltip content component; SetData does nothing unless a subclass overrides it.
 */
using UnityEngine;

public class CustomTooltipContent : MonoBehaviour
{
	public virtual void SetData(object data)
	{
	}
}
