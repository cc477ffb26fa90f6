/*
 * Sets up one camera per lobby member at start. The local member's main camera gets a
 * NetworkPlayerCamera, and each other member gets a spawned prefab camera bound to their Steam id.
 */
using System;
using Steamworks;
using UnityEngine;

public class MultiplayerCustomBattleEditor : MonoBehaviour
{
	private void Start()
	{
		if (MP.CurrentLobbyMembers == null)
		{
			Debug.Log("Critical error! MP.CurrentLobbyMembers == null");
			return;
		}
		for (int i = 0; i < MP.CurrentLobbyMembers.Length; i++)
		{
			if ((ulong)MP.CurrentLobbyMembers[i] == (ulong)MP.ownSteamId)
			{
				Camera.main.gameObject.AddComponent<NetworkPlayerCamera>().SetUserData(MP.ownSteamId);
			}
			else
			{
				GameObject cameraObject = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Networking/NetworkPlayerCamera"));
				cameraObject.GetComponent<NetworkPlayerCamera>().SetUserData((SteamId)MP.CurrentLobbyMembers[i]);
			}
		}
	}
}
