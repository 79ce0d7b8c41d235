/*
 * Runs a single persistent ad controller on the AMR SDK for interstitial, rewarded video and
 * banner ads. Awake configures the SDK and wires its callbacks to the request-result fields and
 * the public result events. Coroutines poll for a fill with growing wait intervals, stop at the
 * first fill and then arm a realtime timeout that requests again. Game start and end events from
 * GameManager gate rewarded requests through a per-game countdown. A session-count change resets
 * all state and restarts the interstitial request.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using AMR;
using AMR.Enums;

public class AdManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; later copies destroy themselves, so Instance refers to the first
    /// component created.
    /// </summary>
    private static AdManager instance;

    /// <summary>
    /// Analytics names are built from these plus a result, for example "AD_INT_REQ_FILLED" or
    /// "AD_REW_SHOW_CLOSE_ABORTED".
    /// </summary>
    private enum AdAnalyticEvents
    {
        AD_INT_REQ,
        AD_INT_SHOW,
        AD_INT_TIMEOUT,
        AD_REW_REQ,
        AD_REW_SHOW,
        AD_REW_TIMEOUT
    }

    /// <summary>
    /// NONE marks a pending load; the request routines block until an SDK callback replaces it with
    /// another value.
    /// </summary>
    private enum AdRequestResult
    {
        NONE,
        NO_FILL,
        FILLED,
        ERROR
    }

    public enum AdStatus
    {
        OK,
        ERROR
    }

    public enum RewardedVideoResult
    {
        NONE,
        CLOSE_FINISHED,
        CLOSE_ABORTED,
        ERROR
    }

    public delegate void InterstitialAdResultAction(string placementId, AdStatus status);
    /// <summary>
    /// Raised from the interstitial dismiss callback, which passes an empty placement id and
    /// AdStatus.OK.
    /// </summary>
    public static event InterstitialAdResultAction OnInterstitialAdResult;

    public delegate void RewardedAdResultAction(string placementId, AdStatus status, RewardedVideoResult result);
    public static event RewardedAdResultAction OnRewardedAdResult;

    public delegate void RewardedAdRemoveAction();
    /// <summary>
    /// Raised from Restart, at the start of each rewarded request routine, and when a filled
    /// rewarded ad times out while no game is playing.
    /// </summary>
    public static event RewardedAdRemoveAction OnRewardedAdRemoved;

    private void RemoveRewardedAd()
    {
        if (OnRewardedAdRemoved != null)
        {
            OnRewardedAdRemoved();
        }
    }

    public static AdManager Instance
    {
        get
        {
            return instance;
        }
    }

    /// <summary>
    /// Minimum seconds of unscaled time since interstitialCountDownStart before
    /// CanShowInterstitialAd can return true.
    /// </summary>
    [SerializeField] private float interstitialWaitTime;
    [SerializeField] private float interstitialMinPlayTime;

    /// <summary>
    /// Per-attempt delays in seconds before each load call; the index grows by one per attempt and
    /// sticks at the last entry, so each array needs at least one element.
    /// </summary>
    [SerializeField] private float[] interstitialAdWaitIntervals;
    [SerializeField] private float[] rewardedAdWaitIntervals;
    /// <summary>
    /// Number of game starts to wait before the next rewarded request; entry n is used after the
    /// nth show, and the last entry repeats once the array runs out.
    /// </summary>
    [SerializeField] private int[] rewardedAdShowGaps;

    /// <summary>
    /// Uses unscaled time, so Time.timeScale changes do not stretch the interstitial wait.
    /// </summary>
    private float interstitialCountDownStart;
    private AdRequestResult interstitialAdRequestResult;
    private Coroutine waitUntilInterstitialAdTimeOut;
    private Coroutine requestInterstitialAdRoutine;
    private bool interstitialRequesting;
    private AdRequestResult rewardedAdRequestResult;
    private Coroutine waitUntilRewardedAdTimeOut;
    private Coroutine requestRewardedAdRoutine;
    private bool rewardedAdRequesting;
    /// <summary>
    /// Zero means a rewarded ad may be requested and shown; GameManager_OnGameStart counts it down
    /// by one per game.
    /// </summary>
    private int countDownForIncentivizedAd;
    private int watchAdClickCount;
    private bool bannerLoaded;
    private bool gamePlaying;
    /// <summary>
    /// Set by the completion callback so the following dismiss does not also report CLOSE_ABORTED
    /// for the same video.
    /// </summary>
    private bool startBiggerSuccess = false;
    /// <summary>
    /// Realtime seconds a filled ad may sit unused before a new request: 240 for interstitials, 255
    /// for rewarded.
    /// </summary>
    private float INT_AD_TIMEOUT_SEC = 120f * 2;
    private float REW_AD_TIMEOUT_SEC = 255;

    /// <summary>
    /// One cached instance is yielded on every one-second reachability poll instead of allocating a
    /// new wait each time.
    /// </summary>
    private WaitForSeconds wfs1sec = new WaitForSeconds(1);

    public float InterstitialWaitTime
    {
        get
        {
            return interstitialWaitTime;
        }
    }

    public float InterstitialMinPlayTime
    {
        get
        {
            return interstitialMinPlayTime;
        }
    }

    void Awake()
    {
        // set instance
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            // The duplicate returns here so it neither reconfigures the SDK nor starts its own
            // request routines.
            Destroy(gameObject);
            return;
        }

        // AMRSDK initialize
        AMRSDK.startWithConfig(new AMRSdkConfig
        {
            ApplicationIdAndroid = "YOUR_AMR_ANDROID_APP_ID",
            ApplicationIdIOS = string.Empty,
            BannerIdAndroid = string.Empty,
            BannerIdIOS = string.Empty,
            InterstitialIdAndroid = "YOUR_AMR_ANDROID_INTERSTITIAL_ID",
            InterstitialIdIOS = string.Empty,
            RewardedVideoIdAndroid = "YOUR_AMR_ANDROID_REWARDED_VIDEO_ID",
            RewardedVideoIdIOS = string.Empty
        });

        // Ready and fail callbacks only record the outcome; the waiting request routine wakes on
        // the next frame and decides whether to retry.
        AMRSDK.setOnRewardedVideoReady(() =>
        {
            HandleRewardedRequestResult(AdRequestResult.FILLED);
        });

        AMRSDK.setOnRewardedVideoFail(() =>
        {
            HandleRewardedRequestResult(AdRequestResult.ERROR);
        });

        AMRSDK.setOnRewardedVideoDismiss(() =>
        {
            // Completion fires before dismiss for a finished video, so only a dismiss without a
            // prior completion counts as aborted; the flag is cleared for the next show.
            if (!startBiggerSuccess)
            {
                HandleRewardedAdResultCallback(string.Empty, AdStatus.OK, RewardedVideoResult.CLOSE_ABORTED);
            }
            startBiggerSuccess = false;
        });

        AMRSDK.setOnRewardedVideoComplete(() =>
        {
            startBiggerSuccess = true;
            HandleRewardedAdResultCallback(string.Empty, AdStatus.OK, RewardedVideoResult.CLOSE_FINISHED);
        });

        AMRSDK.setOnInterstitialReady(() =>
        {
            HandleInterstitialRequestResult(AdRequestResult.FILLED);
        });

        AMRSDK.setOnInterstitialFail(() =>
        {
            HandleInterstitialRequestResult(AdRequestResult.ERROR);
        });

        AMRSDK.setOnInterstitialDismiss(() =>
        {
            HandleInterstitialAdResultCallback(string.Empty, AdStatus.OK);
        });

        AMRSDK.setOnBannerReady(() =>
        {
            bannerLoaded = true;
        });

        // Cleared before the first routine starts, because the routine exits at once if it sees
        // the flag set.
        interstitialRequesting = false;

        interstitialCountDownStart = Time.unscaledTime;
        requestInterstitialAdRoutine = StartCoroutine(RequestInterstitialAdRoutine());

        // With rewardedAdShowGaps = [0, 2, 3], the first value is 0, so a rewarded request starts
        // at the first game start; the click count moves on to 1 for the next show.
        countDownForIncentivizedAd = watchAdClickCount < rewardedAdShowGaps.Length ? rewardedAdShowGaps[watchAdClickCount] : rewardedAdShowGaps[rewardedAdShowGaps.Length - 1];
        watchAdClickCount++;
    }

    void OnEnable()
    {
        GameManager.OnGameStart += GameManager_OnGameStart;
        GameManager.OnGameEnd += GameManager_OnGameEnd;

        Utils.OnSessionCountChanged += Utils_OnSessionCountChanged;
    }

    private void Utils_OnSessionCountChanged()
    {
        // A new session resets both ad types from scratch.
        Restart();
    }

    void OnDisable()
    {
        GameManager.OnGameStart -= GameManager_OnGameStart;
        GameManager.OnGameEnd -= GameManager_OnGameEnd;

        Utils.OnSessionCountChanged -= Utils_OnSessionCountChanged;
    }

    // New session
    void Restart()
    {
        // Stop all
        StopAllCoroutines();

        // Reset rewarded ad
        countDownForIncentivizedAd = 0;
        watchAdClickCount = 0;
        // StopAllCoroutines also kills the timeout and request routines before they reach their
        // own cleanup, so their handles and the requesting flags are cleared by hand; a stale flag
        // would make the next request routine log and exit.
        waitUntilRewardedAdTimeOut = null;
        requestRewardedAdRoutine = null;
        rewardedAdRequesting = false;
        rewardedAdRequestResult = AdRequestResult.NONE;

        // Delete existing Ad
        RemoveRewardedAd();

        // Reset interstitial ad
        waitUntilInterstitialAdTimeOut = null;
        requestInterstitialAdRoutine = null;
        interstitialRequesting = false;
        interstitialAdRequestResult = AdRequestResult.NONE;

        // interstitial request
        interstitialCountDownStart = Time.unscaledTime;
        requestInterstitialAdRoutine = StartCoroutine(RequestInterstitialAdRoutine());

        // Rewarded request
        countDownForIncentivizedAd = watchAdClickCount < rewardedAdShowGaps.Length ? rewardedAdShowGaps[watchAdClickCount] : rewardedAdShowGaps[rewardedAdShowGaps.Length - 1];
        watchAdClickCount++;
    }

    private void HandleNativeExceptionReceivedFromSDK(string message)
    {
        Debug.Log("native exception : " + message);
    }

    private void GameManager_OnGameStart()
    {
        Debug.Log("Game Started");
        // Counts games, not time: with a countdown of 2, the second game start after a show brings
        // it to 0 and triggers the request below.
        if (countDownForIncentivizedAd > 0)
            countDownForIncentivizedAd--;

        // Skips the request while a routine is already polling or an ad is already loaded.
        if (countDownForIncentivizedAd == 0 && !rewardedAdRequesting && !IsRewardedAdLoaded())
        {
            requestRewardedAdRoutine = StartCoroutine(RequestRewardedAdRoutine());
        }

        gamePlaying = true;
    }

    private void GameManager_OnGameEnd()
    {
        // Stopping the routine leaves rewardedAdRequesting set, so it is cleared below to let the
        // next game start request again.
        if (requestRewardedAdRoutine != null)
        {
            StopCoroutine(requestRewardedAdRoutine);
            requestRewardedAdRoutine = null;
        }

        rewardedAdRequesting = false;
        gamePlaying = false;
    }

    void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            // Forwards Unity's pause and resume to the SDK's lifecycle hooks in stop-after-pause
            // and start-before-resume order.
            AMRSDK.onPause();
            AMRSDK.onStop();
        }
        else
        {
            AMRSDK.onStart();
            AMRSDK.onResume();
        }
    }

    void OnApplicationQuit()
    {
        AMRSDK.onDestroy();
    }

    private void HandleInterstitialRequestResult(AdRequestResult result)
    {
        // The enum value is formatted by name, so a fill sends "AD_INT_REQ_FILLED".
        GameManager.Instance.SendAnalyticEvent(string.Format("{0}_{1}", AdAnalyticEvents.AD_INT_REQ.ToString(), result));
        interstitialAdRequestResult = result;
    }

    private void HandleInterstitialAdResultCallback(string placementId, AdStatus status)
    {
        GameManager.Instance.SendAnalyticEvent(string.Format("{0}_{1}", AdAnalyticEvents.AD_INT_SHOW.ToString(), status));
        // A dismissed interstitial is spent, so loading the next one starts at once and the wait
        // window restarts from now.
        requestInterstitialAdRoutine = StartCoroutine(RequestInterstitialAdRoutine());
        interstitialCountDownStart = Time.unscaledTime;

        if (OnInterstitialAdResult != null)
        {
            OnInterstitialAdResult(placementId, status);
        }
    }

    private void HandleRewardedRequestResult(AdRequestResult result)
    {
        GameManager.Instance.SendAnalyticEvent(string.Format("{0}_{1}", AdAnalyticEvents.AD_REW_REQ.ToString(), result));
        rewardedAdRequestResult = result;
    }

    private void HandleRewardedAdResultCallback(string placementId, AdStatus status, RewardedVideoResult result)
    {
        // The name carries the video result, not the status, e.g. "AD_REW_SHOW_CLOSE_FINISHED".
        GameManager.Instance.SendAnalyticEvent(string.Format("{0}_{1}", AdAnalyticEvents.AD_REW_SHOW.ToString(), result));
        if (OnRewardedAdResult != null)
        {
            OnRewardedAdResult(placementId, status, result);
        }
    }

    #region REWARDED
    public bool CanShowRewardedAd()
    {
        // Both the per-game countdown and an SDK-ready ad are required.
        if (countDownForIncentivizedAd == 0 && IsRewardedAdLoaded())
        {
            return true;
        }
        return false;
    }

    public bool IsRewardedAdLoaded()
    {
        return AMRSDK.isRewardedVideoReady();
    }

    public void RequestRewardedAd(string placementId = null)
    {
        // Cleared before loading so the request routine does not read the outcome of an earlier
        // load.
        rewardedAdRequestResult = AdRequestResult.NONE;
        if (string.IsNullOrEmpty(placementId))
        {
            AMRSDK.loadRewardedVideo();
        }
        else
        {
            AMRSDK.loadRewardedVideo();
        }
    }

    public void ShowRewardedAd()
    {
        startBiggerSuccess = false;
        if (AMRSDK.isRewardedVideoReady())
        {
            // The gap for the following ad is set before showing, using the same clamped lookup as
            // Awake, and the click count moves on.
            countDownForIncentivizedAd = watchAdClickCount < rewardedAdShowGaps.Length ? rewardedAdShowGaps[watchAdClickCount] : rewardedAdShowGaps[rewardedAdShowGaps.Length - 1];
            watchAdClickCount++;
            AMRSDK.showRewardedVideo();
            // The loaded ad is being used, so its expiry timer must not trigger a fresh request.
            if (waitUntilRewardedAdTimeOut != null)
            {
                StopCoroutine(waitUntilRewardedAdTimeOut);
                waitUntilRewardedAdTimeOut = null;
            }
        }
        else
        {
            Debug.Log("rewarded ad not loaded");
        }
    }
    #endregion

    #region INTERSTITIAL

    public bool CanShowInterstitialAd(float playLength)
    {
        // With a wait time of 60, a countdown start of 100 and a current time of 170, 70 ≥ 60
        // passes; playLength must also strictly exceed the minimum play time.
        return Time.unscaledTime - interstitialCountDownStart >= interstitialWaitTime && playLength > interstitialMinPlayTime && IsInterstitialAdLoaded();
    }

    public bool IsInterstitialAdLoaded()
    {
        return AMRSDK.isInterstitialReady();
    }

    public void RequestInterstitialAd(string placementId = null)
    {
        // Reset so RequestInterstitialAdRoutine waits for the SDK callback belonging to this load.
        interstitialAdRequestResult = AdRequestResult.NONE;
        if (string.IsNullOrEmpty(placementId))
        {
            AMRSDK.loadInterstitial();
        }
        else
        {
            AMRSDK.loadInterstitial();
        }
        
    }

    public void ShowInterstitialAd()
    {
        if (IsInterstitialAdLoaded())
        {
            AMRSDK.showInterstitial();
            if (waitUntilInterstitialAdTimeOut != null)
            {
                // The shown ad no longer needs its expiry timer; the next request is started by
                // the dismiss callback instead.
                StopCoroutine(waitUntilInterstitialAdTimeOut);
                waitUntilInterstitialAdTimeOut = null;
            }
        }
        else
        {
            Debug.Log("interstitialAd null");
        }
    }

    #endregion

    #region BANNER
    public void RequestBannerAd()
    {
        // Hides any current banner before loading a new one at the bottom; ShowBannerAd only works
        // after the ready callback sets bannerLoaded.
        AMRSDK.hideBanner();
        AMRSDK.loadBanner(AMRSDKBannerPosition.BannerPositionBottom, false);
    }

    public void ShowBannerAd()
    {
        if (bannerLoaded)
        {
            AMRSDK.showBanner();
        }
    }

    public void HideBannerAd()
    {
        AMRSDK.hideBanner();
    }
    #endregion

    #region ROUTINES
    /// <summary>
    /// Retries interstitial loads until one fills. With intervals [5, 10, 30] it waits 5 s, then 10
    /// s, then 30 s for every later attempt, skipping offline time, then arms the expiry timer and
    /// ends.
    /// </summary>
    IEnumerator RequestInterstitialAdRoutine(int intervalIndex = 0)
    {
        // A second caller finds the flag set and only logs, so one polling loop runs at a time.
        if (!interstitialRequesting)
        {
            interstitialRequesting = true;

            int requestCount = 1;

            // Clamps a starting index past the end, such as the 2 passed after a timeout, to the
            // last interval.
            if (intervalIndex >= interstitialAdWaitIntervals.Length)
            {
                intervalIndex = interstitialAdWaitIntervals.Length - 1;
            }

            interstitialAdRequestResult = AdRequestResult.NONE;

            while (true)
            {
                // Holds off while the device reports no network, checking once a second.
                while (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    yield return wfs1sec;
                }

                yield return new WaitForSeconds(interstitialAdWaitIntervals[intervalIndex]);

                RequestInterstitialAd(null);

                requestCount++;
                intervalIndex++;
                if (intervalIndex >= interstitialAdWaitIntervals.Length)
                {
                    intervalIndex = interstitialAdWaitIntervals.Length - 1;
                }

                // Resumes once HandleInterstitialRequestResult stores any non-NONE outcome;
                // NO_FILL and ERROR fall through to another attempt.
                yield return new WaitUntil(() => (interstitialAdRequestResult != AdRequestResult.NONE));

                switch (interstitialAdRequestResult)
                {
                    case AdRequestResult.FILLED:
                        waitUntilInterstitialAdTimeOut = StartCoroutine(WaitUntilInterstitialAdTimeOut());
                        break;
                    case AdRequestResult.NO_FILL:
                        break;
                    case AdRequestResult.ERROR:
                        break;
                }

                if (interstitialAdRequestResult == AdRequestResult.FILLED)
                {
                    break;
                }
            }

            // Reached only after a fill; a stopped coroutine never gets here.
            interstitialRequesting = false;
        }
        else
        {
            Debug.Log("Interstitial already requesting");
        }
    }

    IEnumerator WaitUntilInterstitialAdTimeOut()
    {
        // Realtime wait, so it keeps counting even when Time.timeScale is zero.
        yield return new WaitForSecondsRealtime(INT_AD_TIMEOUT_SEC);
        GameManager.Instance.SendAnalyticEvent(AdAnalyticEvents.AD_INT_TIMEOUT.ToString());
        // Restarts polling from index 2, so an expired interstitial is re-requested with the
        // longer delays.
        requestInterstitialAdRoutine = StartCoroutine(RequestInterstitialAdRoutine(2));
    }

    /// <summary>
    /// Same retry loop as the interstitial routine, driven by rewardedAdWaitIntervals and
    /// rewardedAdRequestResult.
    /// </summary>
    IEnumerator RequestRewardedAdRoutine(int intervalIndex = 0)
    {
        if (!rewardedAdRequesting)
        {
            rewardedAdRequesting = true;

            int requestCount = 1;

            if (intervalIndex >= rewardedAdWaitIntervals.Length)
            {
                intervalIndex = rewardedAdWaitIntervals.Length - 1;
            }

            // Listeners are told to drop any shown rewarded offer before the new load begins.
            RemoveRewardedAd();

            rewardedAdRequestResult = AdRequestResult.NONE;
            

            while (true)
            {
                while (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    yield return wfs1sec;
                }

                yield return new WaitForSeconds(rewardedAdWaitIntervals[intervalIndex]);

                RequestRewardedAd(null);

                requestCount++;
                intervalIndex++;
                if (intervalIndex >= rewardedAdWaitIntervals.Length)
                {
                    intervalIndex = rewardedAdWaitIntervals.Length - 1;
                }

                // Resumes when HandleRewardedRequestResult records the SDK outcome.
                yield return new WaitUntil(() => (rewardedAdRequestResult != AdRequestResult.NONE));

                switch (rewardedAdRequestResult)
                {
                    case AdRequestResult.FILLED:
                        waitUntilRewardedAdTimeOut = StartCoroutine(WaitUntilRewardedAdTimeOut());
                        break;
                    case AdRequestResult.NO_FILL:
                        break;
                    case AdRequestResult.ERROR:
                        break;
                }

                if (rewardedAdRequestResult == AdRequestResult.FILLED)
                {
                    break;
                }
            }

            rewardedAdRequesting = false;
        }
        else
        {
            Debug.Log("Rewarded already requesting");
        }
    }

    IEnumerator WaitUntilRewardedAdTimeOut()
    {
        yield return new WaitForSecondsRealtime(REW_AD_TIMEOUT_SEC);
        // During a game the expired ad is replaced at once; otherwise listeners are only told it
        // is gone, and a new request waits for the next game start with a zero countdown.
        if (gamePlaying)
        {
            requestRewardedAdRoutine = StartCoroutine(RequestRewardedAdRoutine());
        }
        else
        {
            RemoveRewardedAd();
        }
        GameManager.Instance.SendAnalyticEvent(AdAnalyticEvents.AD_REW_TIMEOUT.ToString());
    }
    #endregion
}
