// Stand-in for Facepunch.Steamworks (Result, RoomEnter, ConnectionState, Data.SendType): the values the files use and the stand-in returns.
namespace Steamworks
{
    public enum Result
    {
        None = 0,
        OK = 1,
        Fail = 2,
        NoConnection = 3,
        InvalidParam = 8,
        FileNotFound = 9,
        AccessDenied = 15,
    }

    public enum RoomEnter
    {
        Success = 1,
        DoesntExist = 2,
        NotAllowed = 3,
        Full = 4,
        Error = 5,
    }

    public enum ConnectionState
    {
        None = 0,
        Connecting = 1,
        Connected = 3,
        ClosedByPeer = 4,
        ProblemDetectedLocally = 5,
    }
}

namespace Steamworks.Data
{
    public enum SendType
    {
        Unreliable = 0,
        Reliable = 8,
    }
}
