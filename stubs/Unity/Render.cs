// Stand-in for the Unity engine's render-side components: they keep what they are given
// (colours, sprites, sizes) and draw nothing; drawing is the renderer's part. Images are
// decoded for real through System.Drawing.
using System.Drawing;
using System.IO;

namespace UnityEngine
{
    public class Canvas : Behaviour { }
    public class Material { public Color color { get; set; } = Color.white; }
    public class Renderer : Component { public Material material { get; set; } = new Material(); }
    public class MeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer { public Sprite sprite { get; set; } }

    public enum TextureFormat { RGBA32 }

    public class Texture2D : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }

    public static class ImageConversion
    {
        /// <summary>Decodes a PNG or JPEG into the texture; false when the bytes are no image.</summary>
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            try
            {
                using (var image = Image.FromStream(new MemoryStream(data)))
                {
                    tex.width = image.Width;
                    tex.height = image.Height;
                    return true;
                }
            }
            catch (System.ArgumentException) { return false; }
        }
    }
}
