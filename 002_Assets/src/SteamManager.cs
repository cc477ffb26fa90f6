/*
 * Owns the Steam client session: Init starts it once and OnDestroy shuts it down. On the Windows
 * player Init first lets Steam relaunch the game through the Steam client when needed, then
 * initializes the client with the fixed app id and stores the local Steam id in MP.ownSteamId.
 * Initialized only means Init was called; LoggedIn also requires a valid, logged-on client.
 */
using System;
using System.Text;
using System.Reflection;
using UnityEngine;
using Steamworks;
using UnityEngine.UI;
using UnityEngine.Networking;

public class SteamManager : MonoBehaviour
{
    private static SteamManager instance;
    private bool initialized = false;
    public const uint appId = 758990;

    public static SteamManager Instance { get { return instance; } }
    public bool Initialized { get { return initialized; } }
    public bool LoggedIn { get { return initialized && SteamClient.IsValid && SteamClient.IsLoggedOn; } }

    void Awake()
    {
        instance = this;
    }

    public void Init()
    {
        if (initialized)
            return;
        // Set before the attempt, so a failed Init is not retried and Initialized stays true even
        // if the client never started.
        initialized = true;
		try
		{
			if (Application.platform == RuntimePlatform.WindowsPlayer && SteamClient.RestartAppIfNecessary(appId))
			{
				Debug.Log("Application is not started through Steam. Restarting it through Steam!");
				// Steam launches a new copy, so this one quits.
				Application.Quit();
				return;
			}
			try
			{
				SteamClient.Init(appId, true);
				MP.ownSteamId = SteamClient.SteamId;
			}
			catch (Exception ex)
			{
				print("Could not initialize Steam API! Failed with error: " + ex.Message + "\n" + ex.StackTrace);
				return;
			}

			if (LoggedIn)
				print("Logged into Steam with username " + SteamClient.Name);
		}
		catch (Exception ex)
		{
			print("SteamManager could not be initialized! ERROR: \n" + ex.Message + "\n" + ex.StackTrace);
		}
    }

    void Update()
    {

    }

    /// <summary>
    /// Logs an object's type name and all its public and private instance fields in Unity rich-text
    /// colors.
    /// </summary>
    void DebugPrintSteamCallback(object obj)
    {
        var str = new StringBuilder();
        str.AppendLine("<color=#88dd88>" + obj.GetType().Name + "</color>");
        foreach (var field in obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
            str.AppendLine("<color=#aaaaaa>" + field.Name + ":</color>\t <color=#ffffff>" + field.GetValue(obj).ToString() + "</color>");
        Debug.Log(str.ToString());
    }

    void OnDestroy()
    {
        try
        {
            SteamClient.Shutdown();
        }
        catch
        {
            
        }
    }
}
