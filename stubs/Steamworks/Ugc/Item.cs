// Stand-in for Facepunch.Steamworks (Steamworks.Ugc.Item): a workshop item as a query saw it; subscription and download state are read live.
using System.Threading.Tasks;
using Steamworks.Data;

namespace Steamworks.Ugc
{
    public struct Item
    {
        readonly UgcRecord record;

        internal Item(UgcRecord r)
        {
            record = r;
            Id = r.Id;
        }

        public PublishedFileId Id { get; }
        public string Title => record?.Title;
        public string Description => record?.Description;
        public Friend Owner => new Friend(record?.Owner ?? 0);
        public uint VotesUp => (uint)(record?.VotesUp.Count ?? 0);
        public uint VotesDown => (uint)(record?.VotesDown.Count ?? 0);
        public ulong NumUniqueSubscriptions => (ulong)(record?.Subscribers.Count ?? 0);
        public string PreviewImageUrl => LocalUgc.PreviewUrl(record);
        public bool IsFriendsOnly => record?.Visibility == 1;
        public bool IsPrivate => record?.Visibility == 2;

        public bool IsSubscribed => LocalUgc.IsSubscribed(Id);
        public bool IsInstalled => LocalUgc.IsInstalled(SteamClient.SteamId, Id);
        /// <summary>
        /// Fixed at false in this stub, unlike Facepunch.Steamworks, where it and IsDownloadPending
        /// read the item's live download state from Steam.
        /// </summary>
        public bool IsDownloading => false;
        public bool IsDownloadPending => false;
        public bool NeedsUpdate => LocalUgc.NeedsUpdate(Id);
        public string Directory => LocalUgc.InstallDirectory(Id);

        /// <summary>
        /// maxageseconds is ignored, so the record is always read fresh from LocalUgc.
        /// </summary>
        public static Task<Item?> GetAsync(PublishedFileId id, int maxageseconds = 1800)
        {
            UgcRecord r = LocalUgc.LoadVisible(id);
            return Task.FromResult(r == null ? (Item?)null : new Item(r));
        }

        /// <summary>
        /// highPriority is ignored, while Facepunch.Steamworks passes it on to Steam.
        /// </summary>
        public bool Download(bool highPriority = false) => LocalUgc.Download(Id);

        public Task<bool> Subscribe() => Task.FromResult(LocalUgc.SetSubscribed(Id, true));

        public Task<bool> Unsubscribe() => Task.FromResult(LocalUgc.SetSubscribed(Id, false));

        public Task<Result?> Vote(bool up) => Task.FromResult<Result?>(LocalUgc.Vote(Id, up) ? Result.OK : Result.FileNotFound);

        public Editor Edit() => new Editor(Id);

        public override string ToString() => $"{Id} {Title}";
    }
}
