/*
 * Keeps a static registry of live instances, added in Awake and removed in OnDestroy, so callers
 * can scan them by Position. DestroyTarget destroys the object's AI component, its agent when
 * present, and every listed extra component, leaving the GameObject itself.
 */
using System.Collections.Generic;
using UnityEngine;

public class EMPAffectedObject : MonoBehaviour
{
	public Component[] otherComponentsToDestroy;

	private Transform thisTransform;
	private AI thisAI;
	private static List<EMPAffectedObject> instances = new List<EMPAffectedObject>();
	
	public static List<EMPAffectedObject> Instances
	{
		get
		{
			// Returns the live list itself, so it changes as instances wake or are destroyed.
			return instances;
		}
	}

	public Vector3 Position
	{
		get
		{
			return thisTransform.position;
		}
	}

	private void Awake()
	{
		thisTransform = gameObject.transform;
		thisAI = gameObject.GetComponent<AI>();
		instances.Add(this);
	}

	public void DestroyTarget()
	{
		if(thisAI != null)
		{
			if(thisAI.agent != null)
				Destroy(thisAI.agent);
			Destroy(thisAI);
		}
		for(int i = 0; i < otherComponentsToDestroy.Length; i++)
			Destroy(otherComponentsToDestroy[i]);
	}

	private void OnDestroy()
	{
		instances.Remove(this);
	}
}
