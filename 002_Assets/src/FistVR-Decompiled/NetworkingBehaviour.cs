/*
 * A base component that registers itself with the NetworkObjectManager singleton on Awake and
 * unregisters on destroy. Subclasses override OnAwake instead of Awake and receive network
 * messages through ReceiveMessage.
 */
using UnityEngine;
using Steamworks;
using Steamworks.Data;
using MELDEVEX.BinConversion;
 
public class NetworkingBehaviour : MonoBehaviour
{
	public long Id { get; set; }
 
	private void Awake()
	{
		// If no manager exists yet, the object is not registered and Id stays 0.
		if (NetworkObjectManager.Instance != null)
		{
			NetworkObjectManager.Instance.RegisterObject(this);
		}
 
		OnAwake();
	}
 
	private void OnDestroy()
	{
		if (NetworkObjectManager.Instance != null)
		{
			NetworkObjectManager.Instance.UnregisterObject(this);
		}
	}
 
	public virtual void ReceiveMessage(ref NetworkMessage message)
	{
	}
 
	protected virtual void OnAwake()
	{
	}
}
