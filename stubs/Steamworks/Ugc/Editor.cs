// Stand-in for Facepunch.Steamworks (Steamworks.Ugc.Editor): creates or updates a workshop item kept on disk.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Steamworks.Data;

namespace Steamworks.Ugc
{
    public struct Editor
    {
        internal PublishedFileId fileId;
        internal bool creatingNew;
        internal uint appId;
        internal string title, description, content, preview;
        internal List<string> tags;
        internal int? visibility;

        internal Editor(PublishedFileId id) : this()
        {
            fileId = id;
        }

        public static Editor NewCommunityFile => new Editor { creatingNew = true };

        public Editor ForAppId(uint id) { appId = id; return this; }
        public Editor WithTitle(string t) { title = t; return this; }
        public Editor WithDescription(string t) { description = t; return this; }
        public Editor WithContent(string folderName) { content = folderName; return this; }
        public Editor WithPreviewFile(string t) { preview = t; return this; }
        public Editor WithPublicVisibility() { visibility = 0; return this; }
        public Editor WithFriendsOnlyVisibility() { visibility = 1; return this; }
        public Editor WithPrivateVisibility() { visibility = 2; return this; }

        public Editor WithTag(string tag)
        {
            tags ??= new List<string>();
            tags.Add(tag);
            return this;
        }

        /// <summary>
        /// Progress is reported once, as 1, after the item is already saved; Steam reports progress
        /// while the upload runs.
        /// </summary>
        public Task<PublishResult> SubmitAsync(IProgress<float> progress = null)
        {
            PublishResult result = LocalUgc.Submit(this);
            progress?.Report(1f);
            return Task.FromResult(result);
        }
    }

    public struct PublishResult
    {
        public Result Result;
        public PublishedFileId FileId;
        public bool NeedsWorkshopAgreement;
    }
}
