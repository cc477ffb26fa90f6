/*
 * Keeps a shared deselectTimer that any drag, or the end of a drag, on any detector sets to 0.1
 * seconds. Each detector adds itself to a static list, and only the first one counts the timer
 * down, so it falls at normal speed however many detectors exist.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class UnitSpawnerPanelScrollDetector : MonoBehaviour, IDragHandler, IEventSystemHandler, IEndDragHandler
{
	private static List<UnitSpawnerPanelScrollDetector> instances = new List<UnitSpawnerPanelScrollDetector>();

	public static float deselectTimer = 0f;

	private void Awake()
	{
		instances.Add(this);
	}

	private void Update()
	{
		if (instances.IndexOf(this) == 0 && deselectTimer > 0f)
		{
			deselectTimer -= Time.deltaTime;
		}
	}

	public void OnDrag(PointerEventData eventData)
	{
		deselectTimer = 0.1f;
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		deselectTimer = 0.1f;
	}

	private void OnDestroy()
	{
		instances.Remove(this);
	}
}
