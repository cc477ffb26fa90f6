/*
 * Runs a Steam lobby browser and in-lobby screen on top of Steamworks matchmaking. It lists,
 * filters, creates and joins lobbies, shows members with avatars and ready state, relays chat,
 * sends and receives invites, and counts down to a game start. Awake wires every button and
 * subscribes lambdas to SteamMatchmaking events, keeping each one in a field so OnDestroy can
 * remove the same delegates. CurrentLobby is the shared state: OnLobbyEntered sets it, leaving or
 * being kicked clears it, and most handlers return early while it is null. Lobby chat also carries
 * owner-only kick and start commands, which are intercepted instead of shown. Ready flags are
 * stored as "isready" member data and drive startCountdown, which Update ticks until the owner
 * starts the MP session.
 */
using Steamworks;
using Steamworks.Data;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;
using Image = UnityEngine.UI.Image;

public class MultiplayerPanel : MonoBehaviour {
    public Button closeButton;

    [Header("BrowserPanel")]
    public GameObject browserPanel;
    public Button searchLobbyButton;
    public Text lobbiesText;
    public InputField searchLobbyInputField;
    public Button updateButton;
    public Text onlinePlayersText;
    public Button createLobbyButton;
    public UI_ListView listView;
    public Text noLobbiesText;

    [Header("LobbyPanel")]
    public CanvasGroup lp_CanvasGroup;
    public GameObject lobbyPanel;
    public Text lp_PlayerAmountText;
    public Button lp_InviteButton;
    public UI_ListView lp_PlayerListView;
    public Button lp_LeaveLobbyButton;
    public Button lp_readyButton;
    public Text lp_readyButtonText;
    public Button lp_SettingsButton;
    public CanvasGroup lp_SettingsPanel_CanvasGroup;
    public GameObject lp_SettingsPanel;
    public Button closeSettingsButton;
    public InputField lobbyNameInputField;
    public InputFieldIntLimiter lobbyPlayerCountInputField;
    public UI_Selection lobbyTypeSelection;

    [Header("InvitePanel")]
    public GameObject invitePanel;
    public CanvasGroup ip_CanvasGroup;
    public Button ip_CloseButton;
    public UI_ListView ip_ListView;
    public Image ip_LoadingImage;

    [Header("InviteNotification")]
    public GameObject inviteNotification;
    public Animation inviteNotificationAnimation;
    public Text inviteText;
    public Button inviteAcceptButton;
    public Button inviteDeclineButton;

    [Header("Chat")]
    public ScrollRect chatScrollRect;
    public Text chatText;
    public InputField chatInputField;
    public Button chatSendButton;
    public Color joinColor;
    public Color leaveColor;
    public Color settingsColor;

    /// <summary>
    /// True while UpdateLobbyList awaits Steam. Update spins the refresh button by -180 degrees per
    /// second around z while this is set, and UpdateLobbyList resets the rotation to identity when
    /// it finishes.
    /// </summary>
    bool rotateUpdateIcon = false;

    /// <summary>
    /// Values are cast to and from lobbyTypeSelection.Index, so the selection's options must be
    /// ordered Open = 0, InviteOnly = 1.
    /// </summary>
    public enum LobbyType {
        Open,
        InviteOnly
    }

    /// <summary>
    /// Set only in CreateLobby and read when the settings panel opens. A client that joined someone
    /// else's lobby keeps the enum default, Open.
    /// </summary>
    LobbyType currentLobbyType;
    /// <summary>
    /// Null while no lobby is joined. Lobby is a struct, so changing a property such as MaxMembers
    /// needs copy, modify and reassign, as the player-count handler does.
    /// </summary>
    public Lobby? CurrentLobby { get; private set; }

    /// <summary>
    /// Set in Awake so the nested item-data classes, which hold no panel reference, can reach
    /// CurrentLobby from their button callbacks.
    /// </summary>
    static MultiplayerPanel instance;

    /// <summary>
    /// Each Steam handler is stored because a lambda can only be removed from a static event
    /// through the same delegate instance. OnDestroy uses these fields.
    /// </summary>
    System.Action<Lobby> onLobbyEntered;
    System.Action<Lobby> onLobbyDataChanged;
    System.Action<Lobby, Friend> onLobbyMemberJoined;
    System.Action<Lobby, Friend> onLobbyMemberLeave;
    System.Action<Lobby, Friend> onLobbyMemberDataChanged;
    System.Action<Lobby, Friend, string> onChatMessage;
    System.Action<Friend, Lobby> onLobbyInvite;

    void Awake() {
        instance = this;

        // The panel disables itself before wiring any listener or Steam event. The handler fields
        // then stay null, and removing null from an event in OnDestroy changes nothing.
        if (!SteamManager.Instance.Initialized || !SteamManager.Instance.LoggedIn) {
            MessageSystem.Instance.ShowMessage("You are not logged into Steam!", 3);
            gameObject.SetActive(false);
            return;
        }

        //main init
        browserPanel.SetActive(true);
        lobbyPanel.SetActive(false);

        searchLobbyInputField.gameObject.SetActive(false);

        HideInviteNotification();

        closeButton.onClick.AddListener(() => {
            //the lobby has to be left before closing the panel
            if (CurrentLobby != null) {
                MessageSystem.Instance.ShowMessage("Please leave the lobby before closing this panel!", 3);
                return;
            }

            gameObject.SetActive(false);
        });

        // UpdateLobbyList is async void, so Awake carries on at once and registers the remaining
        // listeners while the query is still running.
        UpdateLobbyList();

        searchLobbyButton.onClick.AddListener(() => {
            // The title text and the search field are toggled into opposite states. Clearing
            // non-empty text raises onValueChanged, which reapplies an empty filter to the cached
            // list.
            lobbiesText.enabled = !lobbiesText.enabled;
            searchLobbyInputField.gameObject.SetActive(!searchLobbyInputField.gameObject.activeInHierarchy);
            searchLobbyInputField.text = "";
            if (searchLobbyInputField.gameObject.activeInHierarchy) {
                searchLobbyInputField.GetComponent<Animation>().Play();
            }
        });

        // Filters the cached currentLobbyListViewData locally without a new Steam query. The match
        // is a case-insensitive substring on the "name" lobby data, so "ab" keeps "Abby's lobby".
        searchLobbyInputField.onValueChanged.AddListener(a => {
            string filter = searchLobbyInputField.text.ToLower();
            UI_ListView.UI_ListViewItemData[] filtered = currentLobbyListViewData.Where(n => ((LobbyItemData)n).lobby.GetData("name").ToLower().Contains(filter)).ToList().ToList().ToArray();
            listView.SetData(filtered.ToList());
        });

        updateButton.onClick.AddListener(() => {
            UpdateLobbyList();
        });

        // This only requests a lobby. The panel switches to the lobby view when Steam raises
        // OnLobbyEntered.
        createLobbyButton.onClick.AddListener(async () => {
            await CreateLobby();
        });

        // JoinLobby first rejects full lobbies and lobbies that are not in the "Lobby" status.
        listView.onItemSelected += async a => {
            MessageSystem.Instance.ShowMessage("Joining lobby", 3);
            await JoinLobby(((LobbyItemData)listView.SelectedItemData).lobby);
        };

        lp_readyButton.onClick.AddListener(() => {
            ReadyButtonClicked();
        });

        lp_LeaveLobbyButton.onClick.AddListener(() => {
            if (CurrentLobby == null) {
                return;
            }

            // CurrentLobby is cleared before the refresh so every handler treats the panel as
            // lobby-less. UpdateLobbyList also brings the browser panel back.
            CurrentLobby?.Leave();
            CurrentLobby = null;
            UpdateLobbyList();
        });

        lp_SettingsButton.onClick.AddListener(() => {
            ShowLobbySettings();
        });

        closeSettingsButton.onClick.AddListener(() => {
            HideLobbySettings();
        });

        chatSendButton.onClick.AddListener(() => {
            // The text is not added to the chat here. It appears when OnChatMessage delivers it.
            if (!string.IsNullOrEmpty(chatInputField.text)) {
                if (CurrentLobby != null) {
                    CurrentLobby.Value.SendChatString(chatInputField.text);
                    chatInputField.text = "";
                }
            }
        });

        lp_InviteButton.onClick.AddListener(() => {
            ShowInvitePanel();
        });

        // Raised after creating a lobby, joining one or accepting an invite. It clears the chat,
        // resets the ready label and adopts the entered lobby as CurrentLobby before drawing it.
        SteamMatchmaking.OnLobbyEntered += onLobbyEntered = (lobby) => {
            print("<color=#42f483>You entered a lobby</color>");
            chatText.text = "";
            CurrentLobby = lobby;
            lp_readyButtonText.text = "Ready";
            ShowCurrentLobby();
        };

        SteamMatchmaking.OnLobbyDataChanged += onLobbyDataChanged = (lobby) => {
            print("<color=yellow>Current lobby data changed</color>");
        };

        //lobby member got added
        SteamMatchmaking.OnLobbyMemberJoined += onLobbyMemberJoined = (lobby, member) => {
            AddToChat($"<color=#42f483>{member.Name} joined the lobby</color>");
            // The player list is rebuilt from the lobby's members, and each row starts as not
            // ready.
            ShowCurrentLobby();
        };

        //lobby member got removed
        SteamMatchmaking.OnLobbyMemberLeave += onLobbyMemberLeave = (lobby, member) => {
            AddToChat($"<color=red>{member.Name} left the lobby</color>");
            ShowCurrentLobby();
        };

        //lobby member data changed
        SteamMatchmaking.OnLobbyMemberDataChanged += onLobbyMemberDataChanged = (lobby, member) => {
            print("<color=yellow>OnLobbyMemberDataChanged</color>");

            // Only the matching row's ready flag is updated from its "isready" data. Visible rows
            // are then redrawn without rebuilding the list.
            if (lp_PlayerListView.data != null) {
                for (int i = 0; i < lp_PlayerListView.data.Count; i++) {
                    if (((LobbyPlayerData)lp_PlayerListView.data[i]).id == member.Id.Value) {
                        var a = lobby.GetMemberData(member, "isready");
                        if (a != null) {
                            ((LobbyPlayerData)lp_PlayerListView.data[i]).isReady = a == "true";
                        }
                    }
                }

                lp_PlayerListView.ForceDrawVisibleItems();
            }

            // This runs on every client. If the owner is ready but others are not, a 30-second
            // countdown starts unless one is already running. If everyone is ready, it is set to 5
            // even mid-countdown. Otherwise it is cancelled with -1 and the message is hidden. For
            // example, owner plus one of three members ready gives 30, and when the last member
            // readies it drops to 5.
            bool allReady = lobby.Members.All(n => lobby.GetMemberData(n, "isready") == "true");
            if (lobby.GetMemberData(lobby.Owner, "isready") == "true" && !allReady) {
                if (startCountdown < 0) {
                    startCountdown = 30;
                }
            } else {
                if (allReady) {
                    startCountdown = 5;
                } else {
                    startCountdown = -1;
                    MessageSystem.Instance.Hide();
                }
            }
        };

        SteamMatchmaking.OnChatMessage += onChatMessage = (lobby, member, message) => {
            // Raw 64-bit IDs are compared. Commands from anyone but the owner are ignored.
            bool sentByOwner = member.Id.Value == lobby.Owner.Id.Value;

            // The kick format is "/kick " followed by a decimal Steam ID. Only the named client
            // leaves and returns to the browser. Because of the && short-circuit, the ID is parsed
            // only for owner messages. Every message with this prefix is consumed and never shown.
            if (message.StartsWith("/kick ")) {
                if (sentByOwner && ulong.Parse(message.Substring(message.IndexOf("/kick ") + 6)) == SteamClient.SteamId.Value) {
                    lobby.Leave();
                    CurrentLobby = null;
                    UpdateLobbyList();
                }

                return;
            }

            // Members start a session with the owner as host and the full member ID list. On the
            // owner's client this branch calls MP.ConnectToHost, after Update has already run
            // MP.InitSession there.
            if (message == startGameCommand) {
                if (!sentByOwner) {
                    return;
                }

                if ((ulong)lobby.Owner.Id != SteamClient.SteamId) {
                    print("Init as member");
                    MP.InitSession((ulong)lobby.Owner.Id, lobby.Members.Select(n => n.Id.Value).ToArray());
                } else {
                    MP.ConnectToHost();
                }


                AddToChat("Starting game!");
                return;
            }

            AddToChat($"[{member.Name}] {message}");
        };

        //recieved a steam lobby invite
        SteamMatchmaking.OnLobbyInvite += onLobbyInvite = (friend, lobby) => {
            ShowInviteNotification(friend, lobby);
            print("<color=#42f483>Received a Steam lobby invite</color>");
        };

        lobbyNameInputField.onEndEdit.AddListener(a => {
            if (CurrentLobby == null) {
                return;
            }

            // An empty name is rejected and restored from the lobby data. Any other name is
            // written to "name", which the browser shows and filters on. Only the owner gets an
            // interactable settings panel.
            if (string.IsNullOrEmpty(lobbyNameInputField.text)) {
                MessageSystem.Instance.ShowMessage("That's not a valid name for this lobby!", 3);
                lobbyNameInputField.text = CurrentLobby.Value.GetData("name");
            } else {
                CurrentLobby.Value.SetData("name", lobbyNameInputField.text);
            }
        });

        lobbyPlayerCountInputField.InputField.onEndEdit.AddListener(a => {
            if (CurrentLobby == null) {
                return;
            }

            // The size cannot drop below the current member count. For example, with 3 members an
            // entry of 2 is reset to 3. Lobby is a struct, so the edited copy is written back to
            // CurrentLobby.
            if (lobbyPlayerCountInputField.Value < CurrentLobby.Value.MemberCount) {
                MessageSystem.Instance.ShowMessage("Lobby size have to be larger than the current member amount", 3);
                lobbyPlayerCountInputField.InputField.text = CurrentLobby.Value.MemberCount.ToString();
            } else {
                var lobby = CurrentLobby.Value;
                lobby.MaxMembers = lobbyPlayerCountInputField.Value;
                CurrentLobby = lobby;
                lp_PlayerAmountText.text = $"Players ({CurrentLobby?.MemberCount} / {CurrentLobby?.MaxMembers})";
            }
        });

        lobbyTypeSelection.onValueChanged += () => {
            if (CurrentLobby == null) {
                return;
            }

            // The selection index is cast to LobbyType, so Open makes the lobby public and
            // InviteOnly makes it private.
            switch ((LobbyType)lobbyTypeSelection.Index) {
                case LobbyType.Open:
                    CurrentLobby.Value.SetPublic();
                    break;
                case LobbyType.InviteOnly:
                    CurrentLobby.Value.SetPrivate();
                    break;
                default:
                    print("Missing switch label!");
                    break;
            }
        };

        ip_CloseButton.onClick.AddListener(() => {
            HideInvitePanel();
        });

        inviteDeclineButton.onClick.AddListener(() => {
            HideInviteNotification();
        });
    }

    /// <summary>
    /// Always returns to the browser panel. It then awaits the online player count and the lobby
    /// list one after the other. The name-filtered result becomes both the list contents and the
    /// cache that the search field filters from.
    /// </summary>
    async void UpdateLobbyList() {
        MessageSystem.Instance.Hide();

        browserPanel.SetActive(true);
        lobbyPanel.SetActive(false);

        rotateUpdateIcon = true;

        int playerCount = await SteamUserStats.PlayerCountAsync();
        onlinePlayersText.text = $"Currently online: {playerCount}";

        var query = SteamMatchmaking.LobbyList;
        // A null result is treated as no lobbies, so the list is emptied and noLobbiesText is
        // shown.
        Lobby[] lobby = await query.RequestAsync();

        //filter
        if (!string.IsNullOrEmpty(searchLobbyInputField.text)) {
            string filter = searchLobbyInputField.text.ToLower();
            lobby = lobby?.Where(n => n.GetData("name").ToLower().Contains(filter)).ToArray();
        }

        //update data
        List<UI_ListView.UI_ListViewItemData> data = new List<UI_ListView.UI_ListViewItemData>();
        if (lobby != null) {
            for (int i = 0; i < lobby.Length; i++) {
                data.Add(
                    new LobbyItemData() {
                        lobby = lobby[i],
                    }
                );
            }
        }
        currentLobbyListViewData = data;
        listView.SetData(data);
        noLobbiesText.enabled = data.Count == 0;

        rotateUpdateIcon = false;
        updateButton.transform.rotation = Quaternion.identity;
    }

    async Task CreateLobby() {
        // Asks Steam for a lobby with 4 member slots. It then makes the lobby public and seeds
        // name, gamemode and status. JoinLobby on other clients only accepts lobbies whose status
        // is "Lobby".
        Lobby? lobby = await SteamMatchmaking.CreateLobbyAsync(4);
        if (lobby != null) {
            lobby.Value.SetPublic();
            currentLobbyType = LobbyType.Open;

            lobby.Value.SetData("name", $"{SteamClient.Name}'s lobby");
            lobby.Value.SetData("gamemode", "Custom");
            lobby.Value.SetData("status", "Lobby");
        } else {
            MessageSystem.Instance.ShowMessage("Could not create lobby!", 3);
        }
    }

    async Task JoinLobby(Lobby lobby) {
        // Both checks use lobby data the client already holds and refuse locally before contacting
        // Steam.
        if (lobby.MemberCount >= lobby.MaxMembers) {
            MessageSystem.Instance.ShowMessage("Can not join a full lobby!", 3);
            return;
        }

        if (lobby.GetData("status") != "Lobby") {
            MessageSystem.Instance.ShowMessage("Can not join a lobby that is already in game!", 3);
            return;
        }

        var result = await lobby.Join();
        if (result != RoomEnter.Success) {
            MessageSystem.Instance.ShowMessage($"Could not join lobby! Failed with error {result}", 3);
        } else {
            ShowCurrentLobby();
        }
    }

    /// <summary>
    /// Rebuilds the player rows from CurrentLobby's members. Each row records whether that member
    /// is the owner, starts not ready, and gets isGlobalOwner true when the local user owns the
    /// lobby, which enables kick buttons. Avatars are awaited one member at a time, index keeps
    /// each icon on its member's row, and the list is set only after all avatars are loaded.
    /// </summary>
    async void ShowCurrentLobby() {
        if (CurrentLobby == null) {
            return;
        }

        browserPanel.SetActive(false);
        lobbyPanel.SetActive(true);

        lp_PlayerAmountText.text = $"Players ({CurrentLobby?.MemberCount} / {CurrentLobby?.MaxMembers})";

        List<UI_ListView.UI_ListViewItemData> data = new List<UI_ListView.UI_ListViewItemData>();
        int index = 0;

        //add data
        foreach (var member in CurrentLobby?.Members) {
            Friend a = member;
            data.Add(
                new LobbyPlayerData(
                    a.Name,
                    a.Id.Value,
                    CurrentLobby?.Owner.Id.Value == a.Id.Value,
                    false,
                    CurrentLobby?.Owner.Id.Value == SteamClient.SteamId.Value
                )
            );

            var avatar = await a.GetLargeAvatarAsync();
            if (avatar != null) {
                Sprite icon = CreateSpriteFromSteamImage(avatar);
                ((LobbyPlayerData)data[index]).icon = icon;
            }
            index++;
        }

        lp_PlayerListView.SetData(data);
    }

    /// <summary>
    /// Toggles the local user's "isready" member data: missing or "false" becomes "true", and
    /// "true" becomes "false". The label then shows what the next click will do. Other clients see
    /// the change through OnLobbyMemberDataChanged.
    /// </summary>
    void ReadyButtonClicked() {
        if (CurrentLobby == null) {
            return;
        }

        Friend ownFriend = new Friend(SteamClient.SteamId);
        var a = CurrentLobby.Value.GetMemberData(ownFriend, "isready");

        bool isReady = false;
        if (string.IsNullOrEmpty(a)) {
            isReady = true;
        } else if (a == "true") {
            isReady = false;
        } else if (a == "false") {
            isReady = true;
        }

        CurrentLobby.Value.SetMemberData("isready", isReady ? "true" : "false");

        lp_readyButtonText.text = isReady ? "Not ready" : "Ready";
    }

    /// <summary>
    /// Shows settings by fading the lobby canvas to alpha 0 rather than deactivating it. Non-owners
    /// see the values but cannot edit them. Setting text programmatically does not raise onEndEdit,
    /// so filling the fields writes nothing back.
    /// </summary>
    void ShowLobbySettings() {
        if (CurrentLobby == null) {
            return;
        }

        lp_SettingsPanel.SetActive(true);
        lp_CanvasGroup.alpha = 0;
        lp_SettingsPanel_CanvasGroup.alpha = 1;
        lp_SettingsPanel_CanvasGroup.interactable = CurrentLobby?.Owner.Id.Value == SteamClient.SteamId.Value;

        lobbyNameInputField.text = CurrentLobby.Value.GetData("name");
        lobbyPlayerCountInputField.InputField.text = CurrentLobby.Value.MaxMembers.ToString();
        lobbyTypeSelection.Index = (int)currentLobbyType;
    }

    void HideLobbySettings() {
        lp_SettingsPanel.SetActive(false);
        lp_CanvasGroup.alpha = 1;
        lp_SettingsPanel_CanvasGroup.alpha = 0;
    }

    /// <summary>
    /// Shows a loading image while each friend's large avatar is awaited in turn, then sets all
    /// rows at once. Each row captures the CurrentLobby value as it was at that moment.
    /// </summary>
    async void ShowInvitePanel() {
        if (CurrentLobby == null) {
            return;
        }

        invitePanel.SetActive(true);
        lp_CanvasGroup.alpha = 0;
        ip_CanvasGroup.alpha = 1;

        ip_LoadingImage.gameObject.SetActive(true);

        List<UI_ListView.UI_ListViewItemData> data = new List<UI_ListView.UI_ListViewItemData>();
        foreach (var friend in SteamFriends.GetFriends()) {
            Sprite icon = null;
            Steamworks.Data.Image? avatar = await friend.GetLargeAvatarAsync();
            if (avatar != null) {
                icon = CreateSpriteFromSteamImage(avatar);
            }

            data.Add(
                new LobbyInviteData(icon, friend, CurrentLobby.Value)
            );

            icon = null;
        }

        ip_ListView.SetData(data);

        ip_LoadingImage.gameObject.SetActive(false);
    }

    void HideInvitePanel() {
        invitePanel.SetActive(false);
        lp_CanvasGroup.alpha = 1;
        ip_CanvasGroup.alpha = 0;
    }

    /// <summary>
    /// The accept listener is replaced on every call, so accepting joins only the most recent
    /// invite's lobby. Any current lobby is left first. Success is handled by OnLobbyEntered, and
    /// failure falls back to the browser.
    /// </summary>
    public void ShowInviteNotification(Friend friend, Lobby targetLobby) {
        inviteNotification.SetActive(true);
        inviteNotificationAnimation.Play("InviteNotification_Expand");

        inviteText.text = $"{friend.Name} invited you to a lobby";

        inviteAcceptButton.onClick.RemoveAllListeners();
        inviteAcceptButton.onClick.AddListener(async () => {
            HideInviteNotification();

            CurrentLobby?.Leave();
            CurrentLobby = null;

            var result = await targetLobby.Join();
            if (result != RoomEnter.Success) {
                MessageSystem.Instance.ShowMessage($"Could not join lobby! Failed with error {result}", 3);
                UpdateLobbyList();
            }
        });
    }

    void HideInviteNotification() {
        inviteNotification.SetActive(false);
    }

    void AddToChat(string message) {
        // Appends a line, sets the scroll content height to the text's preferred height, then
        // scrolls to the bottom, where 0 is the lowest normalized position.
        chatText.text += message + "\n";
        chatScrollRect.content.sizeDelta = new Vector2(chatScrollRect.content.sizeDelta.x, chatText.preferredHeight);
        chatScrollRect.verticalNormalizedPosition = 0;
    }

    /// <summary>
    /// The caller must pass a non-null image, because its value is read directly. Rows are flipped
    /// vertically since texture y counts up from the bottom. For example, with height 64, texture
    /// row 0 reads image row 63. Channel bytes 0–255 are scaled to 0–1, and the sprite pivot is
    /// centred.
    /// </summary>
    static Sprite CreateSpriteFromSteamImage(Steamworks.Data.Image? avatar) {
        Texture2D avatarTex = new Texture2D((int)avatar?.Width, (int)avatar?.Height);
        for (int x = 0; x < avatarTex.width; x++) {
            for (int y = 0; y < avatarTex.height; y++) {
                var pixel = avatar?.GetPixel(x, avatarTex.height - y - 1);

                avatarTex.SetPixel(x, y, new Color(pixel.Value.r / 255f, pixel.Value.g / 255f, pixel.Value.b / 255f, pixel.Value.a / 255f));
            }
        }
        avatarTex.Apply();

        return Sprite.Create(avatarTex, new Rect(0f, 0f, avatarTex.width, avatarTex.height), new Vector2(0.5f, 0.5f));
    }

    /// <summary>
    /// The last list set by UpdateLobbyList, which the search field filters without querying Steam.
    /// </summary>
    List<UI_ListView.UI_ListViewItemData> currentLobbyListViewData = new List<UI_ListView.UI_ListViewItemData>();

    /// <summary>
    /// Seconds until the game starts; a negative value means no countdown is running. The
    /// member-data handler sets it to 30, 5 or -1.
    /// </summary>
    float startCountdown = -1;
    /// <summary>
    /// Chat text that tells members to start. It must be identical on all clients.
    /// </summary>
    const string startGameCommand = "/startgamenow";
    void Update() {
        if (rotateUpdateIcon) {
            updateButton.transform.rotation *= Quaternion.Euler(0, 0, -180 * Time.deltaTime);
        }

        // Ticks only while positive. The message shows rounded seconds, so 4.6 displays 5. Once
        // the value passes below zero the branch stops running, so the start block below runs once
        // per countdown.
        if (startCountdown > 0) {
            startCountdown -= Time.deltaTime;
            MessageSystem.Instance.ShowMessage($"Starting in {Mathf.Round(startCountdown)} seconds", 3);

            if (startCountdown < 0) {
                if (CurrentLobby != null) {
                    MessageSystem.Instance.ShowMessage("Waiting for host", 60);

                    //send start cmd, so everyone starts
                    if ((ulong)CurrentLobby?.Owner.Id == SteamClient.SteamId.Value) {
                        MP.InitSession(SteamClient.SteamId.Value,
                            CurrentLobby?.Members.Select(n => n.Id.Value).ToArray());
                        CurrentLobby?.SendChatString(startGameCommand);
                        MessageSystem.Instance.ShowMessage("Waiting for players", 60);
                    }

                    started = true;


                    //store everyones data
                    List<(string, Sprite)> a = new List<(string, Sprite)>();
                    for (int i = 0; i < lp_PlayerListView.data.Count; i++) {
                        a.Add((((LobbyPlayerData)lp_PlayerListView.data[i]).name, ((LobbyPlayerData)lp_PlayerListView.data[i]).icon));
                    }
                    MultiplayerStatsPanel.SetPlayerData(a);
                }
            }
        }
    }

    private bool started = false;

    /// <summary>
    /// Leaves the lobby and removes the stored handlers so Steam events no longer reach this
    /// destroyed object.
    /// </summary>
    void OnDestroy() {
        CurrentLobby?.Leave();
        SteamMatchmaking.OnLobbyEntered -= onLobbyEntered;
        SteamMatchmaking.OnLobbyDataChanged -= onLobbyDataChanged;
        SteamMatchmaking.OnLobbyMemberJoined -= onLobbyMemberJoined;
        SteamMatchmaking.OnLobbyMemberLeave -= onLobbyMemberLeave;
        SteamMatchmaking.OnLobbyMemberDataChanged -= onLobbyMemberDataChanged;
        SteamMatchmaking.OnChatMessage -= onChatMessage;
        SteamMatchmaking.OnLobbyInvite -= onLobbyInvite;
    }

    /// <summary>
    /// Browser row that reads name, counts, gamemode, owner and status from the lobby each time it
    /// is drawn.
    /// </summary>
    public class LobbyItemData : UI_ListView.UI_ListViewItemData {
        public Lobby lobby;

        public override void DrawItem(UI_ListViewItem item, bool isSelected, int index) {
            LobbyItem li = (LobbyItem)item;
            li.nameText.text = lobby.GetData("name");
            li.amountText.text = $"({lobby.MemberCount} / {lobby.MaxMembers})";
            li.protectedIcon.enabled = false;
            li.descriptionText.text = $"<size=20>Game mode:</size> {lobby.GetData("gamemode")}   <size=20>Owner:</size> {lobby.Owner.Name}   <size=20>Status:</size> {lobby.GetData("status")}";
        }
    }

    /// <summary>
    /// isOwner marks the member this row shows as the lobby owner, which adds the star.
    /// isGlobalOwner means the local user owns the lobby. The kick button shows only when the local
    /// user owns the lobby and the row is not the owner.
    /// </summary>
    public class LobbyPlayerData : UI_ListView.UI_ListViewItemData {
        public string name;
        public ulong id;
        public bool isOwner;
        public bool isGlobalOwner;
        public Sprite icon;
        public bool isReady;

        public LobbyPlayerData(string name, ulong id, bool isOwner, bool isReady, bool isGlobalOwner) {
            this.name = name;
            this.id = id;
            this.isOwner = isOwner;
            this.isReady = isReady;
            this.isGlobalOwner = isGlobalOwner;
        }

        public override void DrawItem(UI_ListViewItem item, bool isSelected, int index) {
            LobbyPlayerItem li = (LobbyPlayerItem)item;
            li.nameText.text = (isOwner ? "<color=#ffcc00>★</color> " : "") + name;
            li.kickButton.gameObject.SetActive(isGlobalOwner && !isOwner);
            // DrawItem can run many times on the same item, for example through
            // ForceDrawVisibleItems. Listeners are cleared first so one click sends a single kick
            // for this row's id.
            li.kickButton.onClick.RemoveAllListeners();
            li.kickButton.onClick.AddListener(() => {
                if (instance.CurrentLobby == null) {
                    return;
                }

                instance.CurrentLobby.Value.SendChatString("/kick " + id);
            });

            li.iconImage.sprite = null;
            li.iconImage.sprite = icon;

            li.readyIcon.gameObject.SetActive(isReady);
        }
    }

    /// <summary>
    /// Friend row for the invite panel. Each draw resets the button to the add sprite with a
    /// 10-unit inset. Clicking sends a Steam invite, switches to the tick sprite with a 20-unit
    /// inset and disables the button. A later redraw shows the add state again.
    /// </summary>
    public class LobbyInviteData : UI_ListView.UI_ListViewItemData {
        public Sprite icon;
        public Friend friend;
        public Lobby currentLobby;

        public LobbyInviteData(Sprite icon, Friend friend, Lobby currentLobby) {
            this.icon = icon;
            this.friend = friend;
            this.currentLobby = currentLobby;
        }

        public override void DrawItem(UI_ListViewItem item, bool isSelected, int index) {
            LobbyInviteItem lii = (LobbyInviteItem)item;

            lii.iconImage.sprite = null;
            lii.iconImage.sprite = icon;

            lii.nameText.text = friend.Name;

            var buttonImage = lii.inviteButton.GetComponentInFirstChildRow<Image>();
            buttonImage.sprite = null;
            buttonImage.sprite = lii.addSprite;
            buttonImage.color = lii.addSpriteColor;

            var rt = buttonImage.GetComponent<RectTransform>();
            rt.offsetMin = new Vector2(10, 10);
            rt.offsetMax = new Vector2(-10, -10);

            lii.inviteButton.interactable = true;
            lii.inviteButton.onClick.RemoveAllListeners();
            lii.inviteButton.onClick.AddListener(() => {
                if (instance.CurrentLobby == null) {
                    return;
                }

                instance.CurrentLobby.Value.InviteFriend(friend.Id);

                buttonImage = lii.inviteButton.GetComponentInFirstChildRow<Image>();
                buttonImage.sprite = null;
                buttonImage.sprite = lii.tickSprite;
                buttonImage.color = lii.tickSpriteColor;

                rt = buttonImage.GetComponent<RectTransform>();
                rt.offsetMin = new Vector2(20, 20);
                rt.offsetMax = new Vector2(-20, -20);

                lii.inviteButton.interactable = false;
            });
        }
    }
}
