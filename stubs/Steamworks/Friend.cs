// Stand-in for Facepunch.Steamworks (Steamworks.Friend): a user of this process, known by id and name; no avatars.
using System.Threading.Tasks;
using Steamworks.Data;

namespace Steamworks
{
    public struct Friend
    {
        public SteamId Id;

        public Friend(SteamId steamid)
        {
            Id = steamid;
        }

        public string Name => SteamClient.NameOf(Id);

        public Task<bool> RequestInfoAsync(int timeout = 5000) => Task.FromResult(true);

        public Task<Image?> GetLargeAvatarAsync() => Task.FromResult<Image?>(null);

        public override string ToString() => $"{Name} ({Id})";
    }
}
