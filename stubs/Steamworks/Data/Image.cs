// Stand-in for Facepunch.Steamworks (Steamworks.Data.Image): RGBA pixel data, 4 bytes a pixel.
namespace Steamworks.Data
{
    public struct Image
    {
        public uint Width;
        public uint Height;
        public byte[] Data;

        // Facepunch names this Steamworks.Data.Color; nested here so it does not clash with UnityEngine.Color where both namespaces are imported.
        public struct Color
        {
            public byte r, g, b, a;
        }

        public Color GetPixel(int x, int y)
        {
            long i = (y * Width + x) * 4;
            return new Color { r = Data[i], g = Data[i + 1], b = Data[i + 2], a = Data[i + 3] };
        }
    }
}
