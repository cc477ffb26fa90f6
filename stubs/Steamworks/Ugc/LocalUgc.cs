// Stand-in for Facepunch.Steamworks (the Steam Workshop service behind Steamworks.Ugc): items kept on disk under SteamClient.DataFolder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Steamworks.Data;

namespace Steamworks.Ugc
{
    // One workshop item: workshop/<id>/item.json, its content in workshop/<id>/content, its preview file beside them.
    internal class UgcRecord
    {
        public ulong Id { get; set; }
        public uint AppId { get; set; }
        public ulong Owner { get; set; }
        public string Title { get; set; } = "";
        public string Description { get; set; } = "";
        public List<string> Tags { get; set; } = new List<string>();
        public int Visibility { get; set; } // 0 public, 1 friends only, 2 private
        public long Created { get; set; }
        public long Updated { get; set; }
        public int Version { get; set; }
        public string Preview { get; set; }
        public List<ulong> Subscribers { get; set; } = new List<ulong>();
        public List<ulong> VotesUp { get; set; } = new List<ulong>();
        public List<ulong> VotesDown { get; set; } = new List<ulong>();
    }

    internal static class LocalUgc
    {
        static readonly object gate = new object();

        static string Root => Path.Combine(SteamClient.DataFolder, "workshop");
        static string ItemFolder(ulong id) => Path.Combine(Root, id.ToString());
        static string ContentFolder(ulong id) => Path.Combine(ItemFolder(id), "content");
        static string RecordPath(ulong id) => Path.Combine(ItemFolder(id), "item.json");
        // Downloaded copies are per user: users/<user>/workshop/<id>, with the copied version in <id>.version.
        static string InstallFolder(ulong user, ulong id) => Path.Combine(SteamClient.UserFolder(user), "workshop", id.ToString());
        static ulong MeId => SteamClient.SteamId;
        static long Now => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        public static UgcRecord Load(ulong id)
        {
            lock (gate)
            {
                try
                {
                    return File.Exists(RecordPath(id)) ? JsonSerializer.Deserialize<UgcRecord>(File.ReadAllText(RecordPath(id))) : null;
                }
                catch (Exception e)
                {
                    SteamClient.Log($"workshop item {id} unreadable: {e.Message}");
                    return null;
                }
            }
        }

        static void Save(UgcRecord r)
        {
            Directory.CreateDirectory(ItemFolder(r.Id));
            File.WriteAllText(RecordPath(r.Id), JsonSerializer.Serialize(r));
        }

        /// <summary>
        /// Friends-only items are hidden from everyone but the owner here, while Steam also shows
        /// them to the owner's friends.
        /// </summary>
        public static bool Visible(UgcRecord r) => r != null && (r.Visibility == 0 || r.Owner == MeId);

        public static UgcRecord LoadVisible(ulong id)
        {
            UgcRecord r = Load(id);
            return Visible(r) ? r : null;
        }

        public static List<UgcRecord> All()
        {
            var list = new List<UgcRecord>();
            lock (gate)
            {
                if (!Directory.Exists(Root))
                    return list;
                foreach (string dir in Directory.GetDirectories(Root))
                    if (ulong.TryParse(Path.GetFileName(dir), out ulong id) && Load(id) is UgcRecord r)
                        list.Add(r);
            }
            return list;
        }

        // Changes one item under the lock and saves it when the change answers true.
        static bool Change(ulong id, Func<UgcRecord, bool> change)
        {
            lock (gate)
            {
                UgcRecord r = LoadVisible(id);
                if (r == null || !change(r))
                    return false;
                Save(r);
                return true;
            }
        }

        static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string f in Directory.GetFiles(from))
                File.Copy(f, Path.Combine(to, Path.GetFileName(f)), true);
            foreach (string d in Directory.GetDirectories(from))
                CopyFolder(d, Path.Combine(to, Path.GetFileName(d)));
        }

        static void DeleteFolder(string path)
        {
            if (Directory.Exists(path))
                Directory.Delete(path, true);
        }

        public static PublishResult Submit(Editor e)
        {
            if (!SteamClient.IsValid)
                return new PublishResult { Result = Result.NoConnection };
            if ((e.content != null && !Directory.Exists(e.content)) || (e.preview != null && !File.Exists(e.preview)))
                return new PublishResult { Result = Result.FileNotFound };
            lock (gate)
            {
                UgcRecord r;
                if (e.creatingNew)
                {
                    ulong last = 0;
                    string counter = Path.Combine(Root, "lastid");
                    if (File.Exists(counter))
                        ulong.TryParse(File.ReadAllText(counter), out last);
                    r = new UgcRecord { Id = Math.Max(last, 3000000000UL) + 1, Owner = MeId, Created = Now, Visibility = 2 };
                    r.AppId = e.appId != 0 ? e.appId : SteamClient.AppId;
                    Directory.CreateDirectory(Root);
                    File.WriteAllText(counter, r.Id.ToString());
                }
                else
                {
                    r = Load(e.fileId);
                    if (r == null)
                        return new PublishResult { Result = Result.FileNotFound };
                    if (r.Owner != MeId)
                        return new PublishResult { Result = Result.AccessDenied };
                }
                r.Title = e.title ?? r.Title;
                r.Description = e.description ?? r.Description;
                r.Visibility = e.visibility ?? r.Visibility;
                if (e.tags != null)
                    r.Tags = new List<string>(e.tags);
                Directory.CreateDirectory(ItemFolder(r.Id));
                if (e.content != null)
                {
                    DeleteFolder(ContentFolder(r.Id));
                    CopyFolder(e.content, ContentFolder(r.Id));
                }
                if (e.preview != null)
                {
                    if (r.Preview != null)
                        File.Delete(Path.Combine(ItemFolder(r.Id), r.Preview));
                    r.Preview = "preview" + Path.GetExtension(e.preview);
                    File.Copy(e.preview, Path.Combine(ItemFolder(r.Id), r.Preview), true);
                }
                r.Updated = Now;
                r.Version++;
                Save(r);
                SteamClient.Log($"workshop item {r.Id} \"{r.Title}\" submitted");
                // NeedsWorkshopAgreement always stays false here; Steam sets it when the user has
                // not accepted the workshop legal agreement.
                return new PublishResult { Result = Result.OK, FileId = r.Id };
            }
        }

        public static bool Delete(ulong id)
        {
            lock (gate)
            {
                UgcRecord r = Load(id);
                if (r == null || r.Owner != MeId)
                    return false;
                DeleteFolder(ItemFolder(id));
                return true;
            }
        }

        public static string PreviewUrl(UgcRecord r) => r?.Preview == null ? "" : new Uri(Path.Combine(ItemFolder(r.Id), r.Preview)).AbsoluteUri;

        public static bool IsSubscribed(ulong id) => Load(id)?.Subscribers.Contains(MeId) == true;

        public static bool SetSubscribed(ulong id, bool on)
        {
            bool done = Change(id, r =>
            {
                r.Subscribers.Remove(MeId);
                if (on)
                    r.Subscribers.Add(MeId);
                return true;
            });
            if (done && on)
                Download(id);
            else if (done)
                lock (gate) DeleteFolder(InstallFolder(MeId, id));
            return done;
        }

        public static bool Vote(ulong id, bool up) => Change(id, r =>
        {
            r.VotesUp.Remove(MeId);
            r.VotesDown.Remove(MeId);
            (up ? r.VotesUp : r.VotesDown).Add(MeId);
            return true;
        });

        public static bool IsInstalled(ulong user, ulong id) => Directory.Exists(InstallFolder(user, id));

        public static string InstallDirectory(ulong id) => IsInstalled(MeId, id) ? InstallFolder(MeId, id) : null;

        public static bool NeedsUpdate(ulong id)
        {
            UgcRecord r = Load(id);
            string version = InstallFolder(MeId, id) + ".version";
            return r != null && IsInstalled(MeId, id) && (!File.Exists(version) || File.ReadAllText(version) != r.Version.ToString());
        }

        // Copies the item's content into this user's folder at once, so nothing is ever left pending.
        public static bool Download(ulong id)
        {
            lock (gate)
            {
                UgcRecord r = LoadVisible(id);
                if (r == null)
                    return false;
                string to = InstallFolder(MeId, id);
                DeleteFolder(to);
                if (Directory.Exists(ContentFolder(id)))
                    CopyFolder(ContentFolder(id), to);
                else
                    Directory.CreateDirectory(to);
                File.WriteAllText(to + ".version", r.Version.ToString());
                return true;
            }
        }
    }
}
