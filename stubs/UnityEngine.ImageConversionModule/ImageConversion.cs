// Stand-in for UnityEngine.ImageConversionModule: decodes PNG (and the other formats that
// StbImageSharp reads) into a texture, rows bottom-up as the engine stores them.
using StbImageSharp;

namespace UnityEngine
{
    public static class ImageConversion
    {
        public static bool LoadImage(Texture2D tex, byte[] data, bool markNonReadable)
        {
            ImageResult img;
            try { img = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha); }
            catch (System.Exception) { return false; }
            var px = new Color32[img.Width * img.Height];
            for (int y = 0; y < img.Height; y++)
                for (int x = 0; x < img.Width; x++)
                {
                    int o = ((img.Height - 1 - y) * img.Width + x) * 4;
                    px[y * img.Width + x] = new Color32(img.Data[o], img.Data[o + 1], img.Data[o + 2], img.Data[o + 3]);
                }
            tex.Reinitialize(img.Width, img.Height, TextureFormat.RGBA32, tex.mipmapCount > 1);
            tex.SetPixels32(px);
            tex.Apply(true, markNonReadable);
            return true;
        }
    }
}
