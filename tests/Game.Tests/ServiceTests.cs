/*
 * Tests for screenshot capture and cross-promotion. Launch loads the scene, keeps the static
 * success handler attached for 0.1 s, and returns the app it delivered. The other tests check
 * image caching, server errors, click reporting and session counting against the shared server,
 * whose address SceneTest puts in CROSS_PROMOTION_URL.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ServiceTests : SceneTest
{
    /// <summary>
    /// Two colours match when the differences of their four channels sum to less than 1e-4.
    /// </summary>
    private static void Same(Color expected, Color actual) =>
        Assert.True(Mathf.Abs(expected.r - actual.r) + Mathf.Abs(expected.g - actual.g) + Mathf.Abs(expected.b - actual.b) + Mathf.Abs(expected.a - actual.a) < 1E-4f, expected + " != " + actual);

    /// <summary>Loads the scene and returns the app that the launch's session brought, if any.</summary>
    private CrossPromotionResult Launch()
    {
        CrossPromotionResult app = null;
        CrossPromotionHandler.CrossPromotionEvent onApp = result => app = result;
        CrossPromotionHandler.OnCrossPromotionSuccess += onApp;
        Load(1);
        Run(0.1f);
        CrossPromotionHandler.OnCrossPromotionSuccess -= onApp;
        return app;
    }

    [Fact]
    public void A_screenshot_copies_the_screen_and_the_logo_one_has_the_logo_scaled_to_the_screen_at_the_padding()
    {
        Load(1);
        // Both shots are RGB24, so the camera's clear alpha reads as opaque.
        Color background = scene.camera.backgroundColor;
        background.a = 1;
        scene.screenshot.TakeScreenshot();
        scene.screenshot.TakeScreenshotWithLogo();
        Engine.RunFrame();
        Texture2D plain = scene.screenshot.ScreenshotTexture, logo = scene.screenshot.ScreenshotWithLogoTexture;
        Assert.Equal((Screen.width, Screen.height), (plain.width, plain.height));
        Same(background, plain.GetPixel(20, 20));
        // 960 / 1920 halves the 128 x 64 logo and the 40-pixel padding.
        Same(Color.white, logo.GetPixel(20, 20));
        // At half scale the logo is 64 × 32 with a 20-pixel padding, so it covers x 20 to 83 and y
        // 20 to 51; the next three reads sit just outside it.
        Same(Color.white, logo.GetPixel(83, 51));
        Same(background, logo.GetPixel(19, 20));
        Same(background, logo.GetPixel(84, 51));
        Same(background, logo.GetPixel(83, 52));
    }

    [Fact]
    public void The_logo_is_blended_over_the_screen_by_its_alpha()
    {
        new GameObject("Camera").AddComponent<Camera>().backgroundColor = Color.black;
        var canvas = new GameObject("Canvas");
        // The canvas stays inactive while its fields are set, so the component's setup on
        // activation sees them.
        canvas.SetActive(false);
        CaptureScreenshot capture = canvas.AddComponent<CaptureScreenshot>();
        capture.cs = canvas.AddComponent<CanvasScaler>();
        // A reference resolution equal to the screen keeps the scale at 1, so the 2 × 2 logo
        // covers x 3 to 4 and y 4 to 5.
        capture.cs.referenceResolution = new Vector2(Screen.width, Screen.height);
        capture.iconTexture = new Texture2D(2, 2);
        for (int i = 0; i < 4; i++) capture.iconTexture.SetPixel(i % 2, i / 2, new Color(1, 0, 0, 0.5f));
        capture.paddingX = 3;
        capture.paddingY = 4;
        canvas.SetActive(true);
        capture.TakeScreenshotWithLogo();
        Engine.RunFrame();
        // Half-alpha red over black gives (0.5, 0, 0, 1) inside the logo; (5, 5) lies outside it.
        Same(new Color(0.5f, 0, 0, 1), capture.ScreenshotWithLogoTexture.GetPixel(4, 5));
        Same(Color.black, capture.ScreenshotWithLogoTexture.GetPixel(5, 5));
    }

    [Fact]
    public void A_new_session_brings_another_app_to_promote_with_its_image()
    {
        CrossPromotionResult app = Launch();
        Assert.NotNull(app);
        // The promoted app must differ from this app.
        Assert.NotEqual(Application.bundleIdentifier, app.appBundleId);
        Assert.Equal(8, app.texture.width);
        Assert.True(CrossPromotionHandler.CrosspromoLoaded);

        // A device that reports no advertising identifier still gets its app.
        Engine.Teardown();
        Application.advertisingId = null;
        Assert.NotNull(Launch());
    }

    [Fact]
    public void An_image_is_downloaded_once_then_taken_from_the_PlayerPrefs_cache()
    {
        Load(1);
        int downloads = server.ImageDownloads;
        Texture2D texture = null;
        for (int i = 0; i < 2; i++)
        {
            texture = null;
            // This runs twice, and both passes end with the count one above the start, so the
            // second image comes from the cache. Its key joins the bundle id, the file name
            // without extension and the number 3.
            scene.crossPromotion.StartCoroutine(CrossPromotionHandler.DownloadImageOrLoadFromCache(server.Url + "/images/x.png", "com.example.x", 3, t => texture = t));
            Run(0.1f);
            Assert.Equal(8, texture.width);
            Assert.Equal(downloads + 1, server.ImageDownloads);
        }
        Assert.True(PlayerPrefs.HasKey("com.example.x-x-3"));
    }

    [Fact]
    public void A_server_error_brings_nothing()
    {
        // A path the server does not serve makes the launch deliver no app.
        Environment.SetEnvironmentVariable("CROSS_PROMOTION_URL", server.Url + "/missing");
        Assert.Null(Launch());
        Assert.False(CrossPromotionHandler.CrosspromoLoaded);
    }

    [Fact]
    public void A_click_reaches_the_server_and_then_opens_the_apps_address()
    {
        Load(1);
        scene.crossPromotion.StartCoroutine(CrossPromotionHandler.SendClickToServer("https://apps.example.com/x", "com.example.x", 5));
        Run(0.1f);
        // The click is posted to the server before the address is opened, which the captured log
        // shows.
        Assert.Contains("\"type\":\"click\",\"appBundleId\":\"com.example.x\"", server.Clicks.Last());
        Assert.Contains("Application.OpenURL: https://apps.example.com/x", log.ToString());
    }

    [Fact]
    public void Each_launch_raises_the_session_count_and_restarts_the_ads_and_the_cross_promotion()
    {
        int restarts = 0;
        AdManager.RewardedAdRemoveAction onRestart = () => restarts++;
        AdManager.OnRewardedAdRemoved += onRestart;
        Load(1);
        Run(0.1f);
        string firstApp = CrossPromotionHandler.Result.appBundleId;
        Engine.Teardown();
        Load(1);
        Run(0.1f);
        AdManager.OnRewardedAdRemoved -= onRestart;
        // Two loads make two sessions; each load fires OnRewardedAdRemoved once and promotes a
        // different app.
        Assert.Equal(2, scene.utils.SessionCount);
        Assert.Equal(2, restarts);
        Assert.NotEqual(firstApp, CrossPromotionHandler.Result.appBundleId);
    }
}
