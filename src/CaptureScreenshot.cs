/*
 * Captures the screen into textures, either plain or with an icon blended into the bottom-left
 * corner. Awake scales the icon and its padding by the ratio of screen width to the CanvasScaler
 * reference width and caches the icon's pixels by column. Each capture runs as a coroutine that
 * waits for end of frame, reads the back buffer and replaces the previously held texture.
 * ScaledTexture resizes on the GPU by drawing into a temporary render texture and reading it back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CaptureScreenshot : MonoBehaviour
{
    public static CaptureScreenshot instance;

    public CanvasScaler cs;

    public Texture2D iconTexture;
    public int paddingX;
    public int paddingY;

    Texture2D screenshotWithLogoTexture;
    public Texture2D ScreenshotWithLogoTexture
    {
        get
        {
            return screenshotWithLogoTexture;
        }
    }

    Texture2D screenshotTexture;
    public Texture2D ScreenshotTexture
    {
        get
        {
            return screenshotTexture;
        }
    }

    private Color[][] iconPixels;

    void Awake()
    {
        // set instance
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
        }

        // With a reference width of 1080 on a 720-pixel-wide screen the ratio is 0.667, so a
        // padding of 30 becomes 20 and a 150×150 icon becomes 100×100.
        float ratio = (float)Screen.width / cs.referenceResolution.x;

        paddingX = (int)(paddingX * ratio);
        paddingY = (int)(paddingY * ratio);

        int icon_width = iconTexture.width;
        int icon_height = iconTexture.height;

        iconTexture = ScaledTexture(iconTexture, (int)(icon_width * ratio), (int)(icon_height * ratio));

        var pix = iconTexture.GetPixels();

        // Stored column first as [x][y]; GetPixels is row-major from the bottom row, hence the x +
        // y * width index.
        iconPixels = new Color[iconTexture.width][];

        for (int x = 0; x < iconTexture.width; x++)
        {
            // Allocate each column
            iconPixels[x] = new Color[iconTexture.height];
            for (int y = 0; y < iconTexture.height; y++)
            {
                // Set each pixel in the column
                iconPixels[x][y] = pix[x + y * iconTexture.width];
            }
        }
    }

    public void TakeScreenshotWithLogo()
    {
        StartCoroutine(TakeScreenshotWithLogoCoroutine());
    }

    public IEnumerator TakeScreenshotWithLogoCoroutine()
    {
        if (screenshotWithLogoTexture != null)
        {
            // The previous capture is destroyed before it is replaced, so only one screenshot
            // texture is held at a time.
            Destroy(screenshotWithLogoTexture);
        }

        // ReadPixels needs the frame fully rendered, which is only guaranteed after
        // WaitForEndOfFrame.
        yield return new WaitForEndOfFrame();

        int width = Screen.width;
        int height = Screen.height;

        screenshotWithLogoTexture = new Texture2D(width, height, TextureFormat.RGB24, false);
        screenshotWithLogoTexture.ReadPixels(new Rect(0, 0, width, height), 0, 0);

        for (int i = 0; i < iconPixels.Length; i++)
        {
            for (int j = 0; j < iconPixels[i].Length; j++)
            {
                // Texture y runs upward, so the icon sits paddingX and paddingY from the
                // bottom-left; alpha 1 gives the icon pixel, 0 keeps the screenshot and 0.5 mixes
                // them half and half.
                screenshotWithLogoTexture.SetPixel(paddingX + i, paddingY + j, Color.Lerp(screenshotWithLogoTexture.GetPixel(paddingX + i, paddingY + j), iconPixels[i][j], iconPixels[i][j].a / 1.0f));
            }
        }

        // Apply uploads the edited pixels so the texture can be drawn.
        screenshotWithLogoTexture.Apply();
    }

    public void TakeScreenshot()
    {
        StartCoroutine(TakeScreenshotCoroutine());
    }

    public IEnumerator TakeScreenshotCoroutine()
    {
        if (screenshotTexture != null)
        {
            Destroy(screenshotTexture);
        }

        yield return new WaitForEndOfFrame();

        int width = Screen.width;
        int height = Screen.height;

        screenshotTexture = new Texture2D(width, height, TextureFormat.RGB24, false);
        screenshotTexture.ReadPixels(new Rect(0, 0, width, height), 0, 0);

        screenshotTexture.Apply();
    }

    public static Texture2D ScaledTexture(Texture2D src, int width, int height, FilterMode mode = FilterMode.Trilinear)
    {
        Rect texR = new Rect(0, 0, width, height);
        // GPUScale leaves its render texture as the active target, which the ReadPixels below
        // copies from.
        GPUScale(src, width, height, mode);

        //Get rendered data back to a new texture
        Texture2D result = new Texture2D(width, height, TextureFormat.ARGB32, true);
        result.Resize(width, height);
        result.ReadPixels(texR, 0, 0, true);
        RenderTexture rtt = RenderTexture.active;
        // Clears the active target before releasing it so the released texture is no longer bound.
        RenderTexture.active = null;
        rtt.Release();
        return result;
    }

    static void GPUScale(Texture2D src, int width, int height, FilterMode fmode)
    {
        //We need the source texture in VRAM because we render with it
        src.filterMode = fmode;
        src.Apply(true);

        //Using RTT for best quality and performance. Thanks, Unity 5
        RenderTexture rtt = new RenderTexture(width, height, 32);

        //Set the RTT in order to render to it
        Graphics.SetRenderTarget(rtt);

        //Setup 2D matrix in range 0..1, so nobody needs to care about sized
        GL.LoadPixelMatrix(0, 1, 1, 0);

        //Then clear & draw the texture to fill the entire RTT.
        GL.Clear(true, true, new Color(0, 0, 0, 0));
        Graphics.DrawTexture(new Rect(0, 0, 1, 1), src);
    }
}
