/*
 * Common contract for the tools DebugMenu creates: switch on or off, and reset on scene change.
 */
using UnityEngine;

public abstract class DebugToolBehaviour : MonoBehaviour
{
	public abstract void Activate(bool on);
	public abstract void ResetTool();
}
