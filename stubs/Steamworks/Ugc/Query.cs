// Stand-in for Facepunch.Steamworks (Steamworks.Ugc.Query, ResultPage): searches, filters, sorts and pages the items kept on disk.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Steamworks.Ugc
{
    public struct Query
    {
        enum Order { Vote, Date, Trend, NotYetRated, TotalVotesAsc, VotesUp, TextSearch, Subscriptions }
        enum UserList { None, Published, Subscribed, VotedOn, VotedUp, VotedDown, WillVoteLater, Favorited, UsedOrPlayed, Followed }

        const int PerPage = 50;

        Order order;
        UserList list;
        ulong user;
        string searchText;
        List<string> withTags, withoutTags;
        bool matchAnyTag, longDescription;
        int trendDays;

        public static Query Items => new Query();

        Query Rank(Order o) { order = o; return this; }
        public Query RankedByVote() => Rank(Order.Vote);
        public Query RankedByPublicationDate() => Rank(Order.Date);
        /// <summary>
        /// Ranks by creation date, as no acceptance step exists here.
        /// </summary>
        public Query RankedByAcceptanceDate() => Rank(Order.Date);
        public Query RankedByTrend() => Rank(Order.Trend);
        public Query RankedByNumTimesReported() => Rank(Order.Date); // no reports here
        public Query NotYetRated() => Rank(Order.NotYetRated);
        public Query RankedByTotalVotesAsc() => Rank(Order.TotalVotesAsc);
        public Query RankedByVotesUp() => Rank(Order.VotesUp);
        public Query RankedByTextSearch() => Rank(Order.TextSearch);
        public Query RankedByTotalUniqueSubscriptions() => Rank(Order.Subscriptions);
        // No playtime is recorded here: the playtime orders rank by subscriptions.
        public Query RankedByPlaytimeTrend() => Rank(Order.Subscriptions);
        public Query RankedByTotalPlaytime() => Rank(Order.Subscriptions);
        public Query RankedByAveragePlaytimeTrend() => Rank(Order.Subscriptions);
        public Query RankedByLifetimeAveragePlaytime() => Rank(Order.Subscriptions);
        public Query RankedByPlaytimeSessionsTrend() => Rank(Order.Subscriptions);
        public Query RankedByLifetimePlaytimeSessions() => Rank(Order.Subscriptions);

        Query ForUser(UserList l, SteamId u) { list = l; user = u.Value == 0 ? SteamClient.SteamId : u; return this; }
        public Query WhereUserPublished(SteamId user = default) => ForUser(UserList.Published, user);
        public Query WhereUserSubscribed(SteamId user = default) => ForUser(UserList.Subscribed, user);
        public Query WhereUserVotedOn(SteamId user = default) => ForUser(UserList.VotedOn, user);
        public Query WhereUserVotedUp(SteamId user = default) => ForUser(UserList.VotedUp, user);
        public Query WhereUserVotedDown(SteamId user = default) => ForUser(UserList.VotedDown, user);
        public Query WhereUserWillVoteLater(SteamId user = default) => ForUser(UserList.WillVoteLater, user);
        public Query WhereUserFavorited(SteamId user = default) => ForUser(UserList.Favorited, user);
        public Query WhereUserUsedOrPlayed(SteamId user = default) => ForUser(UserList.UsedOrPlayed, user);
        public Query WhereUserFollowed(SteamId user = default) => ForUser(UserList.Followed, user);

        public Query WhereSearchText(string text) { searchText = text; return this; }
        public Query WithLongDescription(bool b) { longDescription = b; return this; }
        public Query WithTrendDays(int days) { trendDays = days; return this; }
        public Query MatchAllTags() { matchAnyTag = false; return this; }

        public Query WithTag(string tag)
        {
            withTags ??= new List<string>();
            withTags.Add(tag);
            return this;
        }

        public Query WithoutTag(string tag)
        {
            withoutTags ??= new List<string>();
            withoutTags.Add(tag);
            return this;
        }

        // Pages count from 1, 50 items each, as on Steam.
        public Task<ResultPage?> GetPageAsync(int page)
        {
            if (page < 1 || !SteamClient.IsValid)
                return Task.FromResult<ResultPage?>(null);
            var found = new List<UgcRecord>();
            foreach (UgcRecord r in LocalUgc.All())
                if (LocalUgc.Visible(r) && Matches(r))
                    found.Add(r);
            Query q = this;
            found.Sort((a, b) => q.Key(b) != q.Key(a) ? q.Key(b).CompareTo(q.Key(a)) : b.Created != a.Created ? b.Created.CompareTo(a.Created) : b.Id.CompareTo(a.Id));
            var items = new List<Item>();
            for (int i = (page - 1) * PerPage; i < found.Count && items.Count < PerPage; i++)
            {
                if (!longDescription && found[i].Description.Length > 255)
                    found[i].Description = found[i].Description.Substring(0, 255);
                items.Add(new Item(found[i]));
            }
            return Task.FromResult<ResultPage?>(new ResultPage { Entries = items.ToArray(), ResultCount = items.Count, TotalCount = found.Count });
        }

        static bool Has(List<ulong> ids, ulong id) => ids.Contains(id);

        bool Matches(UgcRecord r)
        {
            ulong me = SteamClient.SteamId;
            switch (list)
            {
                case UserList.Published: if (r.Owner != user) return false; break;
                case UserList.Subscribed: if (!Has(r.Subscribers, user)) return false; break;
                case UserList.VotedOn: if (!Has(r.VotesUp, user) && !Has(r.VotesDown, user)) return false; break;
                case UserList.VotedUp: if (!Has(r.VotesUp, user)) return false; break;
                case UserList.VotedDown: if (!Has(r.VotesDown, user)) return false; break;
                case UserList.UsedOrPlayed: if (!LocalUgc.IsInstalled(user, r.Id)) return false; break;
                case UserList.None: break;
                default: return false; // favourites, follows and vote-later lists are not kept here
            }
            if (order == Order.NotYetRated && (Has(r.VotesUp, me) || Has(r.VotesDown, me)))
                return false;
            if (withTags != null)
            {
                int hits = 0;
                foreach (string t in withTags)
                    if (HasTag(r, t))
                        hits++;
                if (matchAnyTag ? hits == 0 : hits < withTags.Count)
                    return false;
            }
            if (withoutTags != null)
                foreach (string t in withoutTags)
                    if (HasTag(r, t))
                        return false;
            if (!string.IsNullOrWhiteSpace(searchText))
                foreach (string word in searchText.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                    if (r.Title.IndexOf(word, StringComparison.OrdinalIgnoreCase) < 0 && r.Description.IndexOf(word, StringComparison.OrdinalIgnoreCase) < 0)
                        return false;
            return true;
        }

        static bool HasTag(UgcRecord r, string tag) => r.Tags.Exists(t => string.Equals(t, tag, StringComparison.OrdinalIgnoreCase));

        // Larger keys come first.
        long Key(UgcRecord r)
        {
            switch (order)
            {
                case Order.Vote: return r.VotesUp.Count - r.VotesDown.Count;
                // No time window applies and trendDays is not read; Steam ranks trend by activity
                // within that many recent days.
                case Order.Trend: return r.Subscribers.Count + r.VotesUp.Count - r.VotesDown.Count;
                case Order.TotalVotesAsc: return -(r.VotesUp.Count + r.VotesDown.Count);
                case Order.VotesUp: return r.VotesUp.Count;
                case Order.Subscriptions: return r.Subscribers.Count;
                case Order.TextSearch: return !string.IsNullOrEmpty(searchText) && r.Title.IndexOf(searchText.Trim(), StringComparison.OrdinalIgnoreCase) >= 0 ? 1 : 0;
                default: return r.Created;
            }
        }
    }

    public struct ResultPage
    {
        public IEnumerable<Item> Entries { get; internal set; }
        public int ResultCount { get; internal set; }
        public int TotalCount { get; internal set; }
    }
}
