// Stand-in for the Unity engine (UnityEngine): renderers, cameras, the screen and textures that hold their pixels; PNG through StbImageWriteSharp and StbImageSharp.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat { RGB24, ARGB32, RGBA32 }

    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Sprite : Object
    {
    }

    public class Renderer : Behaviour
    {
        public string sortingLayerName = "Default";
        public int sortingOrder;

        /// <summary>Inside an active camera's orthographic view.</summary>
        public bool isVisible
        {
            // Only the transform's position is tested, not the renderer's bounds, so a sprite
            // overlapping the view edge with its center outside counts as not visible, unlike
            // Unity.
            get
            {
                if (!isActiveAndEnabled) return false;
                foreach (Camera cam in Engine.Live<Camera>())
                {
                    if (!cam.isActiveAndEnabled) continue;
                    Vector3 d = transform.position - cam.transform.position;
                    float halfHeight = cam.orthographicSize;
                    if (Mathf.Abs(d.y) <= halfHeight && Mathf.Abs(d.x) <= halfHeight * Screen.width / Screen.height) return true;
                }
                return false;
            }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class TrailRenderer : Renderer
    {
        public Color startColor = Color.white;
        public Color endColor = Color.white;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class TextMesh : Component
    {
        public string text = string.Empty;
        public Color color = Color.white;
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0);
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 960 by 540 here; Unity reports the real window or device size.
        /// </summary>
        public static int width { get; } = 960;
        public static int height { get; } = 540;
    }

    public class Texture : Object
    {
        public FilterMode filterMode = FilterMode.Bilinear;
        internal Color[] pixels;
        public int width { get; protected set; }
        public int height { get; protected set; }

        internal void Allocate(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }
    }

    /// <summary>Pixels in rows from the bottom up, as in Unity.</summary>
    public class Texture2D : Texture
    {
        private readonly TextureFormat format = TextureFormat.RGBA32;

        public Texture2D(int width, int height) => Allocate(width, height);

        /// <summary>
        /// The mip chain flag is ignored; no mipmaps are kept.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.format = format;
            Allocate(width, height);
        }

        public Color[] GetPixels() => (Color[])pixels.Clone();

        /// <summary>
        /// Out-of-range coordinates are clamped to the edge whatever the wrap mode; under Unity's
        /// default Repeat wrap mode they would wrap instead.
        /// </summary>
        public Color GetPixel(int x, int y) => pixels[Math.Clamp(x, 0, width - 1) + Math.Clamp(y, 0, height - 1) * width];

        /// <summary>RGB24 holds no alpha, so what is set or read into it is opaque.</summary>
        public void SetPixel(int x, int y, Color color)
        {
            if (format == TextureFormat.RGB24) color.a = 1;
            if (x >= 0 && y >= 0 && x < width && y < height) pixels[x + y * width] = color;
        }

        /// <summary>
        /// Does nothing, since reads use the pixel array directly; Unity's Apply uploads the
        /// changes to the GPU.
        /// </summary>
        public void Apply(bool updateMipmaps = true)
        {
        }

        public bool Resize(int width, int height)
        {
            Allocate(width, height);
            return true;
        }

        /// <summary>Reads from the active render texture, or from the screen once a frame has been drawn.</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            RenderTexture target = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y;
                    Color c = Color.clear;
                    if (target != null && sx < target.width && sy < target.height) c = target.pixels[sx + sy * target.width];
                    else if (target == null && Engine.screenDrawn && sx < Screen.width && sy < Screen.height) c = ScreenColor();
                    SetPixel(destX + x, destY + y, c);
                }
            }
        }

        /// <summary>
        /// No drawn content exists here: every screen pixel reads as the first active camera's
        /// background color, or black when no camera is active.
        /// </summary>
        private static Color ScreenColor()
        {
            foreach (Camera cam in Engine.Live<Camera>())
            {
                if (cam.isActiveAndEnabled) return cam.backgroundColor;
            }
            return Color.black;
        }

        public byte[] EncodeToPNG()
        {
            byte[] data = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Color c = pixels[x + (height - 1 - y) * width];
                    int i = (x + y * width) * 4;
                    data[i] = ToByte(c.r);
                    data[i + 1] = ToByte(c.g);
                    data[i + 2] = ToByte(c.b);
                    data[i + 3] = ToByte(c.a);
                }
            }
            using var stream = new MemoryStream();
            new ImageWriter().WritePng(data, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
            return stream.ToArray();
        }

        public bool LoadImage(byte[] data)
        {
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            Allocate(image.Width, image.Height);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int i = (x + y * width) * 4;
                    byte[] d = image.Data;
                    pixels[x + (height - 1 - y) * width] = new Color(d[i] / 255f, d[i + 1] / 255f, d[i + 2] / 255f, d[i + 3] / 255f);
                }
            }
            return true;
        }

        private static byte ToByte(float v) => (byte)Math.Round(Mathf.Clamp01(v) * 255);
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;

        /// <summary>
        /// The depth argument is ignored.
        /// </summary>
        public RenderTexture(int width, int height, int depth) => Allocate(width, height);

        /// <summary>No GPU memory is held here, so there is nothing to free.</summary>
        public void Release()
        {
        }
    }

    public static class Graphics
    {
        public static void SetRenderTarget(RenderTexture target) => RenderTexture.active = target;

        /// <summary>Draws the texture scaled into screenRect of the active render texture, in the coordinates that GL.LoadPixelMatrix set.</summary>
        public static void DrawTexture(Rect screenRect, Texture2D texture)
        {
            RenderTexture target = RenderTexture.active;
            if (target == null) return;
            float[] m = GL.matrix;
            for (int py = 0; py < target.height; py++)
            {
                for (int px = 0; px < target.width; px++)
                {
                    float u = (m[0] + (px + 0.5f) / target.width * (m[1] - m[0]) - screenRect.x) / screenRect.width;
                    float v = 1 - (m[2] + (py + 0.5f) / target.height * (m[3] - m[2]) - screenRect.y) / screenRect.height;
                    if (u < 0 || u >= 1 || v < 0 || v >= 1) continue;
                    target.pixels[px + py * target.width] = texture.GetPixel((int)(u * texture.width), (int)(v * texture.height));
                }
            }
        }
    }

    public static class GL
    {
        internal static float[] matrix = { 0, 1, 0, 1 };

        public static void LoadPixelMatrix(float left, float right, float bottom, float top) => matrix = new[] { left, right, bottom, top };

        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
            if (clearColor && RenderTexture.active != null) Array.Fill(RenderTexture.active.pixels, backgroundColor);
        }
    }
}
