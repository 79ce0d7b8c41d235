using System;
using System.IO;
using System.Linq;
using AMR;
using GameAnalyticsSDK;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from a torn-down engine, empty PlayerPrefs, a seeded Random and the engine's
/// log captured, and loads the example's scene; the cross-promotion stand-in runs once.
/// </summary>
public abstract class SceneTest : IDisposable
{
    protected static readonly CrossPromotionServer server;
    protected readonly StringWriter log = new StringWriter();
    private readonly TextWriter console = Console.Out;
    protected Scene scene;

    static SceneTest()
    {
        server = new CrossPromotionServer(Security.EncryptStringAES, Security.DecryptStringAES);
    }

    protected SceneTest()
    {
        Engine.Teardown();
        PlayerPrefs.DeleteAll();
        GameAnalytics.DesignEvents.Clear();
        UnityEngine.Random.InitState(11);
        AMRSDK.NoFill = AMRSDK.SkipRewardedVideo = false;
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Application.advertisingId = Guid.NewGuid().ToString();
        Input.SetAxis("Horizontal", 0);
        Input.SetAxis("Vertical", 0);
        Environment.SetEnvironmentVariable("CROSS_PROMOTION_URL", server.Url);
        Console.SetOut(log);
    }

    protected GameManager game => scene.gameManager;
    protected Ninja player => scene.player;

    protected Scene Load(int aiCount = 12) => scene = Scene.Load(aiCount);

    protected static void Run(float seconds) => Engine.RunSeconds(seconds);

    protected Ninja AI(int index) => game.ninjas[index + 1].GetComponent<Ninja>();

    /// <summary>Spawns an AI with no bonus, standing still (its Brain off) at (x, y).</summary>
    protected Ninja Spawn(int index, float x, float y)
    {
        Ninja ai = AI(index);
        do
        {
            ai.gameObject.SetActive(false);
            ai.gameObject.SetActive(true);
        }
        while (ai.level != 1);
        ai.GetComponent<Brain>().enabled = false;
        ai.transform.position = new Vector3(x, y);
        scene.aiManager.updatePosition(ai.transform);
        return ai;
    }

    /// <summary>An axe lying idle on the ground at (x, y).</summary>
    protected Axe IdleAxe(float x, float y)
    {
        Axe axe = scene.poolManager.Spawn("Axe", new Vector3(x, y), Quaternion.identity).GetComponent<Axe>();
        axe.transform.parent = game.idleAxesParent;
        axe.isIdle = true;
        return axe;
    }

    protected int ActivePieces() => Enumerable.Range(0, scene.poolManager.pools[1].holder.childCount).Count(i => scene.poolManager.pools[1].holder.GetChild(i).gameObject.activeSelf);

    public void Dispose()
    {
        Engine.Teardown();
        Console.SetOut(console);
    }
}
