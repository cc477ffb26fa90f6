/*
 * Abstract base for objects whose subclasses respond to a single Interact call.
 */
using UnityEngine;

public abstract class InteractableObject : MonoBehaviour
{
	public abstract void Interact();
}
