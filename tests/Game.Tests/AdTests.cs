/*
 * Checks AdManager's interstitial, rewarded and banner flow. AMRSDK.NoFill and
 * AMRSDK.SkipRewardedVideo steer the outcomes, GameAnalytics.DesignEvents records the design
 * events in order, and log is read for the SDK's text lines. Time advances with Run, and game.Play
 * starts rounds.
 */
using System;
using System.Linq;
using AMR;
using GameAnalyticsSDK;
using UnityEngine;
using Xunit;

public class AdTests : SceneTest
{
    private AdManager ads => scene.adManager;

    private static int Sent(string designEvent) => GameAnalytics.DesignEvents.Count(e => e == designEvent);

    /// <summary>
    /// The result callback must fire during ShowRewardedAd because the handler is removed right
    /// after; otherwise NONE comes back. Unsubscribing also keeps the static event from holding
    /// this handler in later tests.
    /// </summary>
    private AdManager.RewardedVideoResult ShowRewarded()
    {
        AdManager.RewardedVideoResult result = AdManager.RewardedVideoResult.NONE;
        AdManager.RewardedAdResultAction onResult = (placement, status, r) => result = r;
        AdManager.OnRewardedAdResult += onResult;
        ads.ShowRewardedAd();
        AdManager.OnRewardedAdResult -= onResult;
        return result;
    }

    [Fact]
    public void An_interstitial_is_loaded_shown_when_allowed_and_loaded_again_and_a_rewarded_video_pays_out()
    {
        Load(1);
        // A second manager, as on a scene reload, leaves the ad events with the first.
        UnityEngine.Object.Instantiate(ads.gameObject);
        int shown = 0;
        AdManager.InterstitialAdResultAction onShown = (placement, status) => shown++;
        AdManager.OnInterstitialAdResult += onShown;
        Run(31);
        ads.ShowInterstitialAd();
        AdManager.OnInterstitialAdResult -= onShown;
        // One call even though two managers exist, so only the first manager raised the event.
        Assert.Equal(1, shown);
        Assert.False(ads.IsInterstitialAdLoaded());
        Run(1.1f);
        Assert.True(ads.IsInterstitialAdLoaded());
        // Exactly these three events: the second manager sent none, and a fresh fill follows the
        // show.
        Assert.Equal(new[] { "AD_INT_REQ_FILLED", "AD_INT_SHOW_OK", "AD_INT_REQ_FILLED" }, GameAnalytics.DesignEvents);

        game.Play();
        Run(1.1f);
        Assert.True(ads.CanShowRewardedAd());
        Assert.Equal(AdManager.RewardedVideoResult.CLOSE_FINISHED, ShowRewarded());
        Assert.Equal(1, Sent("AD_REW_SHOW_CLOSE_FINISHED"));
    }

    [Fact]
    public void An_interstitial_is_allowed_after_the_wait_time_for_a_long_enough_round_once_loaded()
    {
        Load(1);
        Run(2);
        Assert.True(ads.IsInterstitialAdLoaded());
        Assert.False(ads.CanShowInterstitialAd(25));
        Run(29);
        // After 31 s in total, a 25-second round allows the ad but a 20-second one does not.
        Assert.True(ads.CanShowInterstitialAd(25));
        Assert.False(ads.CanShowInterstitialAd(20));
        AMRSDK.NoFill = true;
        ads.ShowInterstitialAd();
        Run(31);
        // With NoFill set, the show uses up the loaded ad and no request fills again, so 31 s
        // later it still cannot be shown.
        Assert.False(ads.CanShowInterstitialAd(25));
    }

    [Fact]
    public void Interstitial_requests_wait_for_the_network_and_retry_after_a_fail_at_the_next_interval()
    {
        Application.internetReachability = NetworkReachability.NotReachable;
        AMRSDK.NoFill = true;
        Load(1);
        Run(4.5f);
        // No request, and so no event, is made while the network is unreachable.
        Assert.Empty(GameAnalytics.DesignEvents);
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Run(2.1f);
        Assert.Equal(1, Sent("AD_INT_REQ_ERROR"));
        AMRSDK.NoFill = false;
        Run(3.5f);
        // The ad is filled again only between 10.1 and 11.1 s of total time, at the next retry
        // after the error.
        Assert.False(ads.IsInterstitialAdLoaded());
        Run(1);
        Assert.Equal(1, Sent("AD_INT_REQ_FILLED"));
    }

    [Fact]
    public void Loaded_ads_time_out_and_are_requested_again()
    {
        Load(1);
        game.Play();
        AI(0).GetComponent<Brain>().enabled = false;
        Run(250);
        // With the AI's Brain off, 250 s pass, and the interstitial has timed out once after its
        // single fill.
        Assert.Equal(1, Sent("AD_INT_TIMEOUT"));
        Assert.Equal(1, Sent("AD_INT_REQ_FILLED"));
        Run(8);
        Assert.Equal(2, Sent("AD_INT_REQ_FILLED"));
        Assert.Equal(1, Sent("AD_REW_TIMEOUT"));
        Assert.Equal(2, Sent("AD_REW_REQ_FILLED"));
    }

    [Fact]
    public void A_rewarded_video_comes_after_the_next_gap_of_rounds_and_may_be_closed_early()
    {
        Load(1);
        game.Play();
        Run(1.1f);
        ads.ShowRewardedAd();
        game.Play();
        Run(2);
        // The round right after a rewarded show falls inside the gap; the round after that does
        // not.
        Assert.False(ads.CanShowRewardedAd());
        game.Play();
        Run(1.1f);
        Assert.True(ads.CanShowRewardedAd());

        AMRSDK.SkipRewardedVideo = true;
        // Closing the video early reports CLOSE_ABORTED.
        Assert.Equal(AdManager.RewardedVideoResult.CLOSE_ABORTED, ShowRewarded());
    }

    [Fact]
    public void A_banner_shows_only_once_loaded_and_hides()
    {
        Load(1);
        ads.ShowBannerAd();
        // Before RequestBannerAd nothing is loaded, so showing the banner writes nothing.
        Assert.DoesNotContain("AMR: show banner", log.ToString());
        ads.RequestBannerAd();
        ads.ShowBannerAd();
        Assert.Contains("AMR: show banner", log.ToString());
        ads.HideBannerAd();
        Assert.EndsWith("AMR: hide banner" + Environment.NewLine, log.ToString());
    }

    [Fact]
    public void Pause_resume_and_quit_reach_the_ad_sdk()
    {
        Load(1);
        Engine.SendApplicationPause(true);
        Engine.SendApplicationPause(false);
        Engine.Quit();
        string[] calls = { "AMR: onPause", "AMR: onStop", "AMR: onStart", "AMR: onResume", "AMR: onDestroy" };
        // Pause sends onPause then onStop, resume sends onStart then onResume, and Quit sends
        // onDestroy, in that order and as the last lines of the log.
        Assert.EndsWith(string.Join(Environment.NewLine, calls) + Environment.NewLine, log.ToString());
    }
}
