// Stand-in for Facepunch.Steamworks (Steamworks.SteamUGC): deleting, listing subscriptions and install folders of workshop items kept on disk.
using System.Collections.Generic;
using System.Threading.Tasks;
using Steamworks.Data;
using Steamworks.Ugc;

namespace Steamworks
{
    public static class SteamUGC
    {
        public static Task<bool> DeleteFileAsync(PublishedFileId fileId) => Task.FromResult(LocalUgc.Delete(fileId));

        public static PublishedFileId[] GetSubscribedItemIds()
        {
            var ids = new List<PublishedFileId>();
            foreach (UgcRecord r in LocalUgc.All())
                if (r.Subscribers.Contains(SteamClient.SteamId))
                    ids.Add(r.Id);
            return ids.ToArray();
        }

        public static string GetItemInstallDirectory(PublishedFileId fileId) => LocalUgc.InstallDirectory(fileId);
    }
}
