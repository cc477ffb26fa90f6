// Stand-in for Facepunch.Steamworks (Steamworks.SteamId): a 64-bit user or lobby id.
namespace Steamworks
{
    public struct SteamId
    {
        public ulong Value;

        public static implicit operator SteamId(ulong value) => new SteamId { Value = value };
        public static implicit operator ulong(SteamId value) => value.Value;

        public bool IsValid => Value != 0;

        public override string ToString() => Value.ToString();
    }
}
