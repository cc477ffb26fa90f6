/*
 * A singleton stats overlay, created on first access from a Resources prefab and kept across scene
 * loads. It is visible only while Tab is held. Its player list is filled once in Awake from static
 * lobby data, so SetPlayerData must run before the panel is first created for those players to
 * appear. Each second it samples the current connection's counters and rebuilds the stats text,
 * including byte rates per second.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
 
public class MultiplayerStatsPanel : MonoBehaviour
{
	private static MultiplayerStatsPanel instance;
 
	/// <summary>
	/// Static so lobby data can be stored before any panel instance exists.
	/// </summary>
	private static List<ValueTuple<string, Sprite>> lobbyPlayerData = new List<ValueTuple<string, Sprite>>();
 
	private CanvasGroup canvasGroup;
 
	public UI_ListView playerList;
 
	public Text connectionStatsText;
 
	public static MultiplayerStatsPanel Instance
    {
        get
        {
            // Instance depends on the prefab's Awake assigning instance while it is being
            // instantiated.
            if (instance == null)
            {
				GameObject.Instantiate(Resources.Load("Prefabs/MultiplayerStatsPanel"));
            }
 
            return instance;
        }
    }
 
    private void Awake()
    {
        instance = this;
        canvasGroup = gameObject.GetComponent<CanvasGroup>();
        // The panel starts hidden; Update shows it only while Tab is held.
        canvasGroup.alpha = 0f;
        DontDestroyOnLoad(gameObject);
 
        List<UI_ListView.UI_ListViewItemData> defaultData = new List<UI_ListView.UI_ListViewItemData>();
        for (int i = 0; i < lobbyPlayerData.Count; i++)
        {
            // The tuple holds the name in Item1 and the sprite in Item2, while the constructor
            // takes them in the opposite order.
            defaultData.Add(new MultiplayerPlayerData(lobbyPlayerData[i].Item2, lobbyPlayerData[i].Item1));
        }
        playerList.SetData(defaultData);
    }
 
    float secondTimer = 1f;
    double bytesPerSecondSend = 0;
    double bytesPerSecondReceived = 0;
 
    long oldBytesSend = 0;
    long oldBytesReceived = 0;
 
	private string connectionText = "";
 
    private void Update()
    {
        float target = 0f;
 
        if (Input.GetKey(KeyCode.Tab))
        {
            target = 1f;
        }
 
        // Alpha switches straight between 0 and 1 with no fade.
        if (canvasGroup.alpha != target)
        {
            canvasGroup.alpha = target;
        }
 
		if (MP.CurrentConnection != null)
		{
			secondTimer -= Time.deltaTime;
			// Rates are the difference in counters since the last sample. For example, a send
			// total of 5000 and then 8000 shows 3000 B/s. The first sample counts from zero.
			if (secondTimer <= 0)
			{
				secondTimer = 1f;
 
				bytesPerSecondSend = MP.CurrentConnection.BytesSend - oldBytesSend;
				oldBytesSend = MP.CurrentConnection.BytesSend;
				bytesPerSecondReceived = MP.CurrentConnection.BytesReceived - oldBytesReceived;
				oldBytesReceived = MP.CurrentConnection.BytesReceived;
 
                connectionText = "";
				connectionText += "<size=21>Connection Stats</size>\n";
				connectionText += "<size=21>Messages send: </size>\n" + MP.CurrentConnection.MessagesSend + "\n";
				connectionText += "<size=21>Bytes send: </size>\n" + MP.CurrentConnection.BytesSend + " (" + Mathp.Round((float)bytesPerSecondSend) + "B/s)\n";
 
				connectionText += "<size=21>Messages received: </size>\n" + MP.CurrentConnection.MessagesReceived + "\n";
				connectionText += "<size=21>Bytes received: </size>\n" + MP.CurrentConnection.BytesReceived + " (" + Mathp.Round((float)bytesPerSecondReceived) + "B/s)\n";
			}
		}
 
        // The last built text stays on screen when there is no connection.
        connectionStatsText.text = connectionText;
    }
 
	/// <summary>
	/// Replaces the list reference; it is read only when a panel wakes.
	/// </summary>
	public static void SetPlayerData(List<ValueTuple<string, Sprite>> data)
	{
		lobbyPlayerData = data;
	}
 
	public class MultiplayerPlayerData : UI_ListView.UI_ListViewItemData
	{
		private Sprite playerIcon;
 
		private string playerName;
 
		public MultiplayerPlayerData(Sprite playerIcon, string playerName)
		{
			this.playerIcon = playerIcon;
			this.playerName = playerName;
		}
 
		/// <summary>
		/// The row must be a MultiplayerStatsPlayerItem for the cast to succeed; the ping text is
		/// always left empty.
		/// </summary>
		public override void DrawItem(UI_ListViewItem item, bool isSelected, int index)
		{
			MultiplayerStatsPlayerItem newItem = (MultiplayerStatsPlayerItem)item;
			newItem.playerNameText.text = playerName;
			newItem.playerIconImage.sprite = playerIcon;
			newItem.playerPingText.text = "";
		}
	}
}
