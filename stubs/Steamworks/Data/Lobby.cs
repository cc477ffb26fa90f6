// Stand-in for Facepunch.Steamworks (Steamworks.Data.Lobby, LobbyQuery): a lobby of this process, found, joined, chatted in.
using System.Collections.Generic;
using System.Threading.Tasks;
using static Steamworks.SteamMatchmaking;

namespace Steamworks.Data
{
    public struct Lobby
    {
        public SteamId Id { get; }

        internal Lobby(SteamId id)
        {
            Id = id;
        }

        LobbyState State => Lobbies.TryGetValue(Id, out LobbyState s) ? s : null;
        bool IsOwner => State != null && State.Owner == SteamClient.SteamId;

        public Friend Owner => new Friend(State?.Owner ?? 0);
        public int MemberCount => State?.Members.Count ?? 0;

        public int MaxMembers
        {
            get => State?.MaxMembers ?? 0;
            set { if (IsOwner) State.MaxMembers = value; }
        }

        public IEnumerable<Friend> Members
        {
            get
            {
                LobbyState s = State;
                if (s == null)
                    yield break;
                // Members are listed here for any lobby in the process, while Steam gives a
                // lobby's member list only to a user who is inside that lobby.
                foreach (ulong m in s.Members.ToArray())
                    yield return new Friend(m);
            }
        }

        public Task<RoomEnter> Join()
        {
            LobbyState s = State;
            ulong me = SteamClient.SteamId;
            if (s == null)
                return Task.FromResult(RoomEnter.DoesntExist);
            if (!s.Members.Contains(me))
            {
                if (s.Members.Count >= s.MaxMembers)
                    return Task.FromResult(RoomEnter.Full);
                s.Members.Add(me);
                // The join and enter events run synchronously within this call, while Facepunch
                // raises them later from Steam callbacks after the join request completes.
                MemberJoined(this, new Friend(me));
            }
            Entered(this);
            return Task.FromResult(RoomEnter.Success);
        }

        // Leaving hands the lobby to the next member; the last one out ends it.
        public void Leave()
        {
            LobbyState s = State;
            ulong me = SteamClient.SteamId;
            if (s == null || !s.Members.Remove(me))
                return;
            s.MemberData.Remove(me);
            if (s.Members.Count == 0)
            {
                Lobbies.Remove(Id);
                return;
            }
            if (s.Owner == me)
                s.Owner = s.Members[0];
            MemberLeft(this, new Friend(me));
        }

        public string GetData(string key) => State != null && State.Data.TryGetValue(key, out string v) ? v : "";

        public bool SetData(string key, string value)
        {
            if (!IsOwner)
                return false;
            State.Data[key] = value;
            DataChanged(this);
            return true;
        }

        public string GetMemberData(Friend member, string key)
        {
            LobbyState s = State;
            if (s != null && s.MemberData.TryGetValue(member.Id, out var d) && d.TryGetValue(key, out string v))
                return v;
            return "";
        }

        public void SetMemberData(string key, string value)
        {
            LobbyState s = State;
            ulong me = SteamClient.SteamId;
            if (s == null || !s.Members.Contains(me))
                return;
            if (!s.MemberData.TryGetValue(me, out var d))
                s.MemberData[me] = d = new Dictionary<string, string>();
            d[key] = value;
            MemberDataChanged(this, new Friend(me));
        }

        public bool SendChatString(string message)
        {
            if (State == null || !State.Members.Contains(SteamClient.SteamId))
                return false;
            Chat(this, new Friend(SteamClient.SteamId), message);
            return true;
        }

        public bool SetPublic() => SetListed(true);
        public bool SetPrivate() => SetListed(false);

        bool SetListed(bool listed)
        {
            if (!IsOwner)
                return false;
            State.Public = listed;
            return true;
        }

        // Every party of this process shares the event handlers, so the invite is raised here.
        public bool InviteFriend(SteamId steamid)
        {
            if (State == null)
                return false;
            SteamClient.Log($"{SteamClient.Name} invites {new Friend(steamid).Name} to lobby {Id}");
            Invite(new Friend(SteamClient.SteamId), this);
            return true;
        }

        public override string ToString() => Id.ToString();
    }

    public struct LobbyQuery
    {
        // The public lobbies of this process, or null when there are none (as Facepunch answers).
        public Task<Lobby[]> RequestAsync()
        {
            var found = new List<Lobby>();
            foreach (var pair in Lobbies)
                if (pair.Value.Public)
                    found.Add(new Lobby(pair.Key));
            return Task.FromResult(found.Count > 0 ? found.ToArray() : null);
        }
    }
}
