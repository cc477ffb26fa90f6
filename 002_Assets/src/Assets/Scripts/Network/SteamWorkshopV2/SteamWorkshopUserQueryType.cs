// Which of the user's own lists a workshop query reads (TSteamWorkshopV2.RequestItems with ownItems).
public enum SteamWorkshopUserQueryType
{
    Published,
    VotedOn,
    VotedUp,
    VotedDown,
    WillVoteLater,
    Favorited,
    Subscribed,
    UsedOrPlayed,
    Followed
}
