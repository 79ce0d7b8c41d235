/*
 * Fetches one cross-promotion offer from a server at the start of each session and caches its
 * image. Awake requests the advertising identifier; DataFromServer waits for it, posts encrypted
 * device and session data, decrypts the reply and loads the offer image from PlayerPrefs or the
 * web. A successful load sets the static Result and CrosspromoLoaded and raises
 * OnCrossPromotionSuccess. SendClickToServer posts a click record the same way and then opens the
 * offer link.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class CrossPromotionResult
{
    public string appName;
    public string appUrl;
    public string appBundleId;
    public Texture2D texture;

    public CrossPromotionResult(string appName, string appUrl, string appBundleId, Texture2D texture)
    {
        this.appName = appName;
        this.appUrl = appUrl;
        this.appBundleId = appBundleId;
        this.texture = texture;
    }
}

public class CrossPromotionHandler : MonoBehaviour
{
    /// <summary>
    /// Read from the CROSS_PROMOTION_URL environment variable each time it is used, with a fixed
    /// fallback.
    /// </summary>
    private static string crossPromotionURL => Environment.GetEnvironmentVariable("CROSS_PROMOTION_URL") ?? "http://203.0.113.10";
    private static bool crosspromoLoaded;
    private static CrossPromotionResult result;

    public delegate void CrossPromotionEvent(CrossPromotionResult result);
    public static event CrossPromotionEvent OnCrossPromotionSuccess;

    public void CrossPromotionSuccess(CrossPromotionResult result)
    {
        if (OnCrossPromotionSuccess != null)
        {
            OnCrossPromotionSuccess(result);
        }
    }

    public static bool CrosspromoLoaded
    {
        get
        {
            return crosspromoLoaded;
        }
    }

    public static CrossPromotionResult Result
    {
        get
        {
            return result;
        }
    }

    static Dictionary<string, string> headers = new Dictionary<string, string>();

    /// <summary>
    /// Null means the identifier is still pending; DataFromServer waits until it becomes a string,
    /// possibly empty.
    /// </summary>
    static string advertisingId = null;

    void Awake()
    {
        advertisingId = null;

        headers["Content-Type"] = "application/json";

        // A false return means no callback will arrive, so the empty string ends the wait in
        // DataFromServer.
        if (!Application.RequestAdvertisingIdentifierAsync(HandleAdvertisingIdentifierCallback))
        {
            advertisingId = string.Empty;
        }
    }

    void HandleAdvertisingIdentifierCallback(string advertisingID, bool trackingEnabled, string errorMsg)
    {
        // Normalised to empty so a failed lookup still releases the waiting coroutine.
        if (advertisingID == null)
        {
            advertisingID = string.Empty;
        }

        advertisingId = advertisingID;
    }

    void OnEnable()
    {
        Utils.OnSessionCountChanged += Handle_OnSessionCountChanged;
    }

    void OnDisable()
    {
        Utils.OnSessionCountChanged -= Handle_OnSessionCountChanged;
    }

    private void Handle_OnSessionCountChanged()
    {
        // Each new session drops any running fetch and starts one with a 5-second timeout.
        StopAllCoroutines();
        StartCoroutine(DataFromServer(5.0f));
    }

    IEnumerator DataFromServer(float timeOut)
    {
        // WAIT FOR ADVERTISINGID

        if (advertisingId == null)
        {
            yield return new WaitUntil(() => (advertisingId != null));
        }

        // Cleared before the request, so a failed or timed-out fetch leaves CrosspromoLoaded false
        // for this session.
        crosspromoLoaded = false;
        result = null;

        string data = JsonUtility.ToJson(new CrossPromotionGetData(
            SystemInfo.deviceUniqueIdentifier,
            advertisingId,
            Application.platform.ToString(),
            Application.bundleIdentifier,
            Utils.instance.SessionCount));

        // The JSON payload is encrypted and wrapped in a {"data": ...} envelope, the same shape as
        // the Data struct used to read the reply.
        string dataString = "{\"data\":\"" + Security.EncryptStringAES(data) + "\"}";

        byte[] dataBytes = System.Text.Encoding.UTF8.GetBytes(dataString);

        WWW www = new WWW(crossPromotionURL + "/api/ads", dataBytes, headers);

        float time = 0;
        bool timedOut = false;

        // Accumulates Time.deltaTime, which follows Time.timeScale; at 60 fps a 5-second timeout
        // is about 300 frames.
        while (!www.isDone)
        {
            time += Time.deltaTime;
            yield return null;
            if (time > timeOut)
            {
                timedOut = true;
                break;
            }
        }

        if (timedOut)
        {
            www.Dispose();
        }
        else
        {
            if (string.IsNullOrEmpty(www.error))
            {
                if (!string.IsNullOrEmpty(www.text))
                {
                    // The reply is unwrapped twice: the outer JSON yields the encrypted string,
                    // which is decrypted and parsed as the offer.
                    CrossPromotionServiceResult cpsr = JsonUtility.FromJson<CrossPromotionServiceResult>(Security.DecryptStringAES(JsonUtility.FromJson<Data>(www.text).data));
                    yield return StartCoroutine(DownloadImageOrLoadFromCache(cpsr.imageUrl, cpsr.appBundleId, cpsr.version, texture =>
                    {
                        if (texture != null)
                        {
                            crosspromoLoaded = true;
                            result = new CrossPromotionResult(cpsr.appName, cpsr.appUrl, cpsr.appBundleId, texture);
                            // The stored Result and the object passed to listeners are separate
                            // instances with the same values.
                            CrossPromotionSuccess(new CrossPromotionResult(cpsr.appName, cpsr.appUrl, cpsr.appBundleId, texture));
                        }
                    }));
                }
            }
            www.Dispose();
        }
    }

    [Serializable]
    struct CrossPromotionGetData
    {
        public string udid;
        public string os;
        public string bundleId;
        public int sessionId;
        public string advertisingID;

        /// <summary>
        /// advertisingID is the second argument even though it is declared last.
        /// </summary>
        public CrossPromotionGetData(string udid, string advertisingID, string os, string bundleId, int sessionId)
        {
            this.udid = udid;
            this.os = os;
            this.bundleId = bundleId;
            this.sessionId = sessionId;
            this.advertisingID = advertisingID;
        }
    }

    [Serializable]
    struct CrossPromotionPostData
    {
        public string udid;
        public string os;
        public string bundleId;
        public int sessionId;
        /// <summary>
        /// Set to "click" by SendClickToServer.
        /// </summary>
        public string type;
        public string appBundleId;
        public string advertisingID;

        public CrossPromotionPostData(string udid, string advertisingID, string os, string bundleId, int sessionId, string type, string appBundleId)
        {
            this.udid = udid;
            this.os = os;
            this.bundleId = bundleId;
            this.sessionId = sessionId;
            this.type = type;
            this.appBundleId = appBundleId;
            this.advertisingID = advertisingID;
        }
    }

    [Serializable]
    struct CrossPromotionServiceResult
    {
        public string imageUrl;
        public string appName;
        public string appUrl;
        public string appBundleId;
        public int version;
    }

    [Serializable]
    struct Data
    {
        public string data;
    }

    public static IEnumerator DownloadImageOrLoadFromCache(string url, string bundleId, int version, Action<Texture2D> callback)
    {
        Texture2D texture = new Texture2D(2, 2);

        // Bundle id, image file name and version form the key; for bundle "a.b", an image
        // "promo.png" and version 3 it is "a.b-promo-3", so a new version forces a fresh download.
        string filename = bundleId + "-" + Path.GetFileNameWithoutExtension(url) + "-" + version;

        if (PlayerPrefs.HasKey(filename))
        {
            // Cached images are kept in PlayerPrefs as base64-encoded PNG data.
            texture.LoadImage(Convert.FromBase64String(PlayerPrefs.GetString(filename)));
            while (texture == null)
            {
                yield return 0;
            }
            callback(texture);
        }
        else
        {
            // The 2×2 texture is only needed for the cached path; the download supplies its own
            // texture.
            Destroy(texture);
            WWW www = new WWW(url);
            yield return www;

            if (string.IsNullOrEmpty(www.error) && www.texture != null)
            {
                texture = www.texture;
                // The downloaded image is cached before the callback, so later sessions read it
                // from PlayerPrefs.
                PlayerPrefs.SetString(filename, Convert.ToBase64String(texture.EncodeToPNG()));
                callback(texture);
            }
            else
            {
                Debug.Log(www.error);
                // Callers receive null on failure; DataFromServer then leaves the offer unloaded.
                callback(null);
            }
            www.Dispose();
        }
    }

    public static IEnumerator SendClickToServer(string url, string appBundleId, float timeOut)
    {
        string data = JsonUtility.ToJson(new CrossPromotionPostData(
            SystemInfo.deviceUniqueIdentifier,
            advertisingId,
            Application.platform.ToString(),
            Application.bundleIdentifier,
            Utils.instance.SessionCount,
            "click",
            appBundleId));

        string dataString = "{\"data\":\"" + Security.EncryptStringAES(data) + "\"}";

        byte[] dataBytes = System.Text.Encoding.UTF8.GetBytes(dataString);

        WWW www = new WWW(crossPromotionURL + "/api/action", dataBytes, headers);

        float time = 0;
        bool timedOut = false;

        while (!www.isDone)
        {
            time += Time.deltaTime;
            yield return null;
            if (time > timeOut)
            {
                timedOut = true;
                break;
            }
        }

        www.Dispose();
        // The link opens whether the click post finished, failed or timed out.
        Application.OpenURL(url);
    }
}
