/*
 * Gives networked objects ids from a counter and keeps them in a dictionary sorted by id. Ids only
 * increase and are not reused after removal, so Objects enumerates objects in registration order.
 */
using UnityEngine;
using System.Collections.Generic;
using Steamworks;
using Steamworks.Data;
using MELDEVEX.BinConversion;
 
public class NetworkObjectManager
{
    private long currentId;
    private SortedDictionary<long, NetworkingBehaviour> objects;
 
	public static NetworkObjectManager Instance { get; set; } = null;
	public SortedDictionary<long, NetworkingBehaviour>.ValueCollection Objects => objects.Values;
 
	public NetworkObjectManager()
	{
		currentId = 0;
		objects = new SortedDictionary<long, NetworkingBehaviour>();
	}
 
	public void RegisterObject(NetworkingBehaviour obj)
	{
		// The id is assigned to the object here, so an object has no valid id until it registers.
		objects.Add(currentId, obj);
		obj.Id = currentId;
		currentId++;
	}
 
	public void UnregisterObject(NetworkingBehaviour obj)
	{
		if (objects.ContainsKey(obj.Id))
		{
			objects.Remove(obj.Id);
		}
	}
 
	public NetworkingBehaviour GetNetworkingObject(long id)
	{
		// Returns null when no object has this id.
		objects.TryGetValue(id, out NetworkingBehaviour netObj);
		return netObj;
	}
}
