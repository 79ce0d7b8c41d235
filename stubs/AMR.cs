// Stand-in for the AMR ad mediation SDK (AMR, AMR.Enums): an ad service, so no network is asked; a load fills unless the host says there is no fill, and a show ends at once.
using System;
using UnityEngine;

namespace AMR.Enums
{
    public enum AMRSDKBannerPosition { BannerPositionTop, BannerPositionBottom }
}

namespace AMR
{
    public class AMRSdkConfig
    {
        public string ApplicationIdAndroid;
        public string ApplicationIdIOS;
        public string BannerIdAndroid;
        public string BannerIdIOS;
        public string InterstitialIdAndroid;
        public string InterstitialIdIOS;
        public string RewardedVideoIdAndroid;
        public string RewardedVideoIdIOS;
    }

    public static class AMRSDK
    {
        /// <summary>Set by the host: loads fail while there is no fill.</summary>
        public static bool NoFill;

        /// <summary>Set by the host: the user closes rewarded videos before they end.</summary>
        public static bool SkipRewardedVideo;

        private static Action interstitialReady, interstitialFail, interstitialDismiss;
        private static Action rewardedReady, rewardedFail, rewardedDismiss, rewardedComplete;
        private static Action bannerReady;
        private static bool interstitialLoaded, rewardedLoaded, bannerLoaded;

        public static void startWithConfig(AMRSdkConfig config)
        {
            interstitialLoaded = rewardedLoaded = bannerLoaded = false;
            Debug.Log("AMR: started for " + config.ApplicationIdAndroid);
        }

        public static void setOnInterstitialReady(Action callback) => interstitialReady = callback;
        public static void setOnInterstitialFail(Action callback) => interstitialFail = callback;
        public static void setOnInterstitialDismiss(Action callback) => interstitialDismiss = callback;
        public static void setOnRewardedVideoReady(Action callback) => rewardedReady = callback;
        public static void setOnRewardedVideoFail(Action callback) => rewardedFail = callback;
        public static void setOnRewardedVideoDismiss(Action callback) => rewardedDismiss = callback;
        public static void setOnRewardedVideoComplete(Action callback) => rewardedComplete = callback;
        public static void setOnBannerReady(Action callback) => bannerReady = callback;

        public static bool isInterstitialReady() => interstitialLoaded;
        public static bool isRewardedVideoReady() => rewardedLoaded;

        public static void loadInterstitial() => Load("interstitial", ref interstitialLoaded, interstitialReady, interstitialFail);
        public static void loadRewardedVideo() => Load("rewarded video", ref rewardedLoaded, rewardedReady, rewardedFail);

        /// <summary>
        /// Ready or fail fires inside the load call itself, before loadInterstitial or
        /// loadRewardedVideo returns, so the caller's handler runs during its own load request. The
        /// real SDK reports the outcome later, once its network request ends.
        /// </summary>
        private static void Load(string kind, ref bool loaded, Action ready, Action fail)
        {
            Debug.Log("AMR: load " + kind + (NoFill ? ": no fill" : ": ready"));
            loaded = !NoFill;
            (NoFill ? fail : ready)?.Invoke();
        }

        public static void showInterstitial()
        {
            if (!interstitialLoaded) return;
            interstitialLoaded = false;
            Debug.Log("AMR: show interstitial");
            interstitialDismiss?.Invoke();
        }

        public static void showRewardedVideo()
        {
            if (!rewardedLoaded) return;
            rewardedLoaded = false;
            Debug.Log("AMR: show rewarded video" + (SkipRewardedVideo ? ", closed early" : ", watched"));
            if (!SkipRewardedVideo) rewardedComplete?.Invoke();
            rewardedDismiss?.Invoke();
        }

        public static void loadBanner(Enums.AMRSDKBannerPosition position, bool offset)
        {
            Debug.Log("AMR: load banner at " + position + (NoFill ? ": no fill" : ": ready"));
            bannerLoaded = !NoFill;
            if (bannerLoaded) bannerReady?.Invoke();
        }

        public static void showBanner() => Debug.Log(bannerLoaded ? "AMR: show banner" : "AMR: no banner to show");
        public static void hideBanner() => Debug.Log("AMR: hide banner");
        public static void onPause() => Debug.Log("AMR: onPause");
        public static void onStop() => Debug.Log("AMR: onStop");
        public static void onStart() => Debug.Log("AMR: onStart");
        public static void onResume() => Debug.Log("AMR: onResume");
        public static void onDestroy() => Debug.Log("AMR: onDestroy");
    }
}
