// Stand-in for Facepunch.Steamworks (Steamworks.SteamMatchmaking): lobbies live in this process; every party in it sees the events.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Steamworks.Data;

namespace Steamworks
{
    public static class SteamMatchmaking
    {
        public static event Action<Lobby> OnLobbyEntered;
        public static event Action<Lobby> OnLobbyDataChanged;
        public static event Action<Lobby, Friend> OnLobbyMemberJoined;
        public static event Action<Lobby, Friend> OnLobbyMemberLeave;
        public static event Action<Lobby, Friend> OnLobbyMemberDataChanged;
        public static event Action<Lobby, Friend, string> OnChatMessage;
        public static event Action<Friend, Lobby> OnLobbyInvite;

        internal class LobbyState
        {
            public ulong Owner;
            public int MaxMembers;
            public bool Public;
            public readonly List<ulong> Members = new List<ulong>();
            public readonly Dictionary<string, string> Data = new Dictionary<string, string>();
            public readonly Dictionary<ulong, Dictionary<string, string>> MemberData = new Dictionary<ulong, Dictionary<string, string>>();
        }

        internal static readonly Dictionary<ulong, LobbyState> Lobbies = new Dictionary<ulong, LobbyState>();
        static ulong lastLobbyId = 109775240000000000UL;

        public static LobbyQuery LobbyList => new LobbyQuery();

        // Like Steam: the new lobby is invisible until SetPublic, and its creator enters it.
        public static Task<Lobby?> CreateLobbyAsync(int maxMembers = 100)
        {
            if (!SteamClient.IsValid)
                return Task.FromResult<Lobby?>(null);
            var state = new LobbyState { Owner = SteamClient.SteamId, MaxMembers = maxMembers };
            state.Members.Add(state.Owner);
            var lobby = new Lobby(++lastLobbyId);
            Lobbies[lobby.Id] = state;
            OnLobbyEntered?.Invoke(lobby);
            return Task.FromResult<Lobby?>(lobby);
        }

        /// <summary>
        /// These helpers invoke each handler at once, inside the lobby call that caused the change,
        /// and not later from Steam callbacks as Facepunch does.
        /// </summary>
        internal static void Entered(Lobby l) => OnLobbyEntered?.Invoke(l);
        internal static void DataChanged(Lobby l) => OnLobbyDataChanged?.Invoke(l);
        internal static void MemberJoined(Lobby l, Friend f) => OnLobbyMemberJoined?.Invoke(l, f);
        internal static void MemberLeft(Lobby l, Friend f) => OnLobbyMemberLeave?.Invoke(l, f);
        internal static void MemberDataChanged(Lobby l, Friend f) => OnLobbyMemberDataChanged?.Invoke(l, f);
        internal static void Chat(Lobby l, Friend f, string m) => OnChatMessage?.Invoke(l, f, m);
        internal static void Invite(Friend f, Lobby l) => OnLobbyInvite?.Invoke(f, l);
    }
}
