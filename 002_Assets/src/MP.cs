/*
 * Static coordinator for one Steam relay multiplayer session, shared by the host and its clients.
 * InitSession records the host and members and resets NetworkObjectManager. It then either opens a
 * relay socket on the host or connects a client to the host. Update must be called regularly: it
 * pumps incoming data and, on the host, broadcasts a single StartGame message with a random seed
 * once every player is connected. A client answers StartGame by loading the CustomBattleEditor
 * scene, passing the seed on once the scene becomes active, and forwarding every message to each
 * registered NetworkingBehaviour.
 */
using System;
using System.Linq;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class MP {
    /// <summary>
    /// Chooses the color tag that Log wraps around a message.
    /// </summary>
    public enum LogType {
        Default,
        Socket,
        Connection,
        Message
    }
    
    
    public delegate void MessageReceived(string msg, ulong fromId);

    private const int netCodeHz = 60; //packets per second

    private static ulong currentHost;
    private static ulong self;
    /// <summary>
    /// Member ids exactly as passed to InitSession; the host also converts them into the socket's
    /// SteamId list.
    /// </summary>
    private static ulong[] currentMembers;
    public static ulong[] CurrentLobbyMembers {
        get {
            return currentMembers;
        }
    }
    
    private static P2PSocket currentSocket;
    private static P2PConnection currentConnection;
    public static P2PConnection CurrentConnection {
        get {
            return currentConnection;
        }
    }

    public static MessageReceived onMessageReceived;
    /// <summary>
    /// Host-side guard so StartGame is broadcast once per session; InitSession resets it.
    /// </summary>
    private static bool startedGame;
    
    private static bool isActive;
    public static bool IsActive {
        get {
            return isActive;
        }
    }

    /// <summary>
    /// Falls back to -1 when Steam has no local ping location to estimate from.
    /// </summary>
    private static int CurrentPing {
        get {
            SteamNetworkingPOPID? popId = SteamNetworkingUtils.LocalPingLocation;
            if (popId != null)
            {
                return SteamNetworkingUtils.EstimatePingTo(popId.Value);
            }

            return -1;
        }
    }

    /// <summary>
    /// Returns false and changes no state when members are null or empty or the host id is 0;
    /// otherwise the local Steam id decides whether this machine hosts or joins.
    /// </summary>
    public static bool InitSession(ulong host, ulong[] members) {
        if (members == null || members.Length == 0 || host == 0)
        {
            Log("[MP] Failed to create session! Invalid data!");
            return false;
        }

        isActive = true;
        currentHost = host;
        currentMembers = members;
        self = SteamClient.SteamId.Value;
        startedGame = false;
        
        // Replaced before either branch, so message dispatch starts from a fresh object list for
        // this session.
        NetworkObjectManager.Instance = new NetworkObjectManager();
        
        if (self != currentHost) {
            return ConnectToHost();
        }
        
        try {
            P2PSocket socket = SteamNetworkingSockets.CreateRelaySocket<P2PSocket>();
            socket.SetData(SteamClient.Name, currentHost, currentMembers.Select(n => new SteamId {Value = n}).ToArray());
            currentSocket = socket;
        }
        catch (Exception e) {
            Log("Could not create RelaySocket! Failed with error " + e.Message + "\n" + e.StackTrace);
            isActive = false;
            return false;
        }


        Log("[MP] Creating multiplayer session with " + (members.Length) + " clients");
        return true;
    }

    /// <summary>
    /// Relies on currentHost already being set by InitSession. It subscribes NetworkMessageReceived
    /// so parsed messages reach the dispatch below, and it returns true in every case.
    /// </summary>
    public static bool ConnectToHost() {
        P2PConnection connection = SteamNetworkingSockets.ConnectRelay<P2PConnection>(currentHost);
        connection.SetData(SteamClient.Name, SteamClient.SteamId);
        currentConnection = connection;
        connection.onReceivedNetworkMessage += new P2PConnection.NetworkMessageReceive(NetworkMessageReceived);
        
        return true;
    }

    public static SteamId ownSteamId;
    /// <summary>
    /// Does nothing when no socket exists; otherwise it closes the socket, clears isActive and
    /// removes the stats panel object if one exists.
    /// </summary>
    public static void CloseSocket() {
        if (currentSocket != null)
        {
            currentSocket.Close();
            isActive = false;
            Log("Closed Socket");

            if (MultiplayerStatsPanel.Instance != null)
            {
                UnityEngine.Object.Destroy(MultiplayerStatsPanel.Instance.gameObject);
            }
        }
    }

    public static void CloseConnection() {
        if (currentConnection != null)
        {
            currentConnection.Close();
            isActive = false;
            Log("Closed Connection");
            
            if (MultiplayerStatsPanel.Instance != null)
            {
                UnityEngine.Object.Destroy(MultiplayerStatsPanel.Instance.gameObject);
            }
        }
    }
    
    /// <summary>
    /// Connection data is received first; on the host, the start check runs before the socket
    /// receives.
    /// </summary>
    public static void Update() {
        if (currentConnection != null)
        {
            currentConnection.Receive();
        }
        
        if (currentSocket != null)
        {
            if (!startedGame && currentSocket.AllPlayerConnected)
            {
                // Game mode is fixed at 0; Next(-100000, 100000) yields a seed from -100000 to
                // 99999, because the upper bound is exclusive.
                NetworkMessage netMessage = new NetworkMessage(NetMessageType.StartGame, new StartGameNetMessage(0, new System.Random().Next(-100000, 100000)));
                currentSocket.BroadcastMessage(netMessage.Bytes);
                startedGame = true;
            }
            
            currentSocket.Receive();
        }
    }

    /// <summary>
    /// Client to host only; it is a no-op when this machine holds no connection.
    /// </summary>
    public static void SendMessage(NetworkMessage message) {
        if (currentConnection != null)
        {
            currentConnection.Send(message.Bytes);
        }
    }
    
    /// <summary>
    /// Host to all members only; it is a no-op when no socket exists.
    /// </summary>
    public static void BroadcastMessage(NetworkMessage message) {
        if (currentSocket != null)
        {
            currentSocket.BroadcastMessage(message.Bytes);
        }
    }

    static void NetworkMessageReceived(NetworkMessage netMessage) {
        Log($"Received message {netMessage.Type}");

        switch (netMessage.Type)
        {
            case NetMessageType.StartGame: 
                // Kept because the scene loads asynchronously, and SceneChanged reads the seed
                // later.
                startMessage = netMessage;
                MultiplayerStatsPanel panel = MultiplayerStatsPanel.Instance;
                // Subscribed before the load starts so the scene change cannot be missed.
                SceneManager.activeSceneChanged += SceneChanged;
                SceneManager.LoadSceneAsync("CustomBattleEditor");
                break;
        }

        // Every message, StartGame included, reaches each behaviour; passing by ref lets a
        // reassignment made by one behaviour be seen by the next.
        foreach (NetworkingBehaviour behaviour in NetworkObjectManager.Instance.Objects) {
            behaviour.ReceiveMessage(ref netMessage);
        }
    }

    private static NetworkMessage startMessage;
    /// <summary>
    /// Adds the multiplayer editor component and hands the stored seed to CustomBattleEditor. It
    /// then unsubscribes so later scene changes do not repeat this setup.
    /// </summary>
    static void SceneChanged(Scene s1, Scene s2) {
        GameObject cbeObject = new GameObject("MultiplayerCustomBattleEditor");
        MultiplayerCustomBattleEditor mpcbe = cbeObject.AddComponent<MultiplayerCustomBattleEditor>();
        CustomBattleEditor.Instance.InitMP(((StartGameNetMessage)startMessage.Data).Seed);
        
        SceneManager.activeSceneChanged -= SceneChanged;
    }

    /// <summary>
    /// Wraps the message in a Unity rich-text color tag; any type not listed keeps the default
    /// color.
    /// </summary>
    public static void Log(object message, LogType type = LogType.Default) {
        string color = "#f46b42";
        switch (type) {
            case LogType.Default:
                color = "#f46b42";
                break;
            case LogType.Socket:
                color = "#90f542";
                break;
            case LogType.Connection:
                color = "#428af5";
                break;
            case LogType.Message:
                color = "#f542bf";
                break;
        }
        
        Debug.Log("<color="+ color +">" + message + "</color>");
    }
    
}
