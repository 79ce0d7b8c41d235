/*
 * Load creates every root inactive, wires the references between components, then activates the
 * roots together and runs a frame. This way no component wakes before its fields are set.
 * PlayerController.Awake, for one, adds listeners to shootButton and dashButton, which are
 * assigned late in Load. The player and the ninja prefab are built outside the roots list, so Load
 * leaves them inactive. GameManager.Play activates the player, and the prefab serves only as the
 * template GameManager.Start copies for each AI. The private helpers build hierarchies, prefabs
 * and placeholder data: axe line-ups, tilts, palettes and a white texture.
 */
using System.Collections.Generic;
using System.Reflection;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The game's scene, as the editor would hold it: the project's classes with placeholder values
/// and blank art. Load builds it, wakes it and runs its first frame; the example and the tests
/// share it.
/// </summary>
public sealed class Scene
{
    /// <summary>
    /// There are 16 names. Load takes the first aiCount of them with names[..aiCount], so aiCount
    /// must be between 0 and 16, or the slice throws ArgumentOutOfRangeException.
    /// </summary>
    private static readonly string[] names =
    {
        "Shadow", "Ronin", "Kunai", "Hanzo", "Blossom", "Whirlwind Master", "Tiger", "Viper",
        "Raven", "Storm", "Lotus", "Ember", "Frost", "Ghost", "Blade", "Sakura",
    };

    public GameManager gameManager;
    public PoolManager poolManager;
    public AIManager aiManager;
    public AdManager adManager;
    public Utils utils;
    public CrossPromotionHandler crossPromotion;
    public CaptureScreenshot screenshot;
    public Camera camera;
    public Ninja player;
    public PlayerController playerController;

    public static Scene Load(int aiCount = 12)
    {
        var scene = new Scene();
        var roots = new List<GameObject>();
        // Every root goes into roots inactive; the activation loop near the end turns them all on
        // at once.
        GameObject Root(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            roots.Add(go);
            return go;
        }

        scene.camera = Root("Main Camera").AddComponent<Camera>();
        scene.camera.orthographicSize = 12;
        scene.aiManager = Root("AIManager").AddComponent<AIManager>();

        GameObject pool = Root("PoolManager");
        scene.poolManager = pool.AddComponent<PoolManager>();
        // The pool names must match the strings PoolManager's callers pass, because getPool
        // returns null for an unknown name. Each holder is a child of the pool object.
        scene.poolManager.pools.Add(new PoolManager.Pool { name = "Axe", prefab = AxePrefab(), holder = Child(pool, "AxePool").transform });
        scene.poolManager.pools.Add(new PoolManager.Pool { name = "Piece", prefab = PiecePrefab(), holder = Child(pool, "PiecePool").transform });

        // The player is not a root, so it stays asleep until GameManager.Play activates it.
        GameObject playerObject = Ninja("Player", true);
        scene.player = playerObject.GetComponent<Ninja>();
        scene.playerController = playerObject.GetComponent<PlayerController>();

        GameManager gm = scene.gameManager = Root("GameManager").AddComponent<GameManager>();
        gm.idleAxesParent = Root("IdleAxes").transform;
        // The arena spans -50 to 50 on both axes.
        gm.min_x_position = gm.min_y_position = -50;
        gm.max_x_position = gm.max_y_position = 50;
        gm.colorList = Palette(0.9f, 8);
        gm.ColorListShadow = Palette(0.55f, 8);
        gm.skinColorList = Palette(0.8f, 7);
        gm.skinColorListShadow = Palette(0.45f, 7);
        gm.maxLevel = 10;
        // Level L needs L + 2 progress, so the ten targets run 3, 4, …, 12.
        for (int level = 1; level <= gm.maxLevel; level++) gm.levelTargetProgresses.Add(level + 2);
        gm.initialRageCooldown = 5;
        gm.initialMoveSpeed = 7;
        // The prefab stays inactive; GameManager.Start instantiates one copy per AI name and
        // enables each copy once.
        gm.ninjaPrefab = Ninja("Ninja", false);
        gm.aiNames.AddRange(names[..aiCount]);
        gm.playerNickname = "You";
        gm.aiRespawnDelay = 3;
        gm.player = playerObject;

        scene.adManager = Root("AdManager").AddComponent<AdManager>();
        // Inspect reaches private instance fields by name, so a name that does not match an
        // AdManager field makes GetField return null, and SetValue then throws.
        Inspect(scene.adManager, "interstitialWaitTime", 30f);
        Inspect(scene.adManager, "interstitialMinPlayTime", 20f);
        Inspect(scene.adManager, "interstitialAdWaitIntervals", new[] { 1f, 5f, 10f, 30f });
        Inspect(scene.adManager, "rewardedAdWaitIntervals", new[] { 1f, 5f, 10f });
        Inspect(scene.adManager, "rewardedAdShowGaps", new[] { 1, 2, 3 });
        scene.utils = Root("Utils").AddComponent<Utils>();
        scene.crossPromotion = Root("CrossPromotion").AddComponent<CrossPromotionHandler>();

        GameObject canvas = Root("Canvas");
        CanvasScaler scaler = canvas.AddComponent<CanvasScaler>();
        scaler.referenceResolution = new Vector2(1920, 1080);
        scene.screenshot = Child(canvas, "Screenshot").AddComponent<CaptureScreenshot>();
        // The screenshot component reads the scaler set to 1920×1080 above.
        scene.screenshot.cs = scaler;
        scene.screenshot.iconTexture = Blank(128, 64);
        scene.screenshot.paddingX = scene.screenshot.paddingY = 40;

        PlayerController pc = scene.playerController;
        Image Img(string name) => Child(canvas, name).AddComponent<Image>();
        pc.gameCamera = scene.camera;
        pc.shootButtonImage = Img("ShootButton");
        // The Button sits on the same object as its Image, so the image is the clickable area.
        pc.shootButton = pc.shootButtonImage.gameObject.AddComponent<Button>();
        pc.dashCooldownImage = Img("DashButton");
        pc.dashButton = pc.dashCooldownImage.gameObject.AddComponent<Button>();
        pc.rageBarFillerSprite = Img("RageBar");
        pc.rageBarDudeHead = Img("RageBarHead");
        pc.rageBarDudeShadow = Img("RageBarHeadShadow");
        SkeletonAnimation flame = Child(canvas, "RageBarFlame").AddComponent<SkeletonAnimation>();
        pc.rageBarFlame = flame.Skeleton.FindSlot("flame");
        pc.rageBarFlameShadow = flame.Skeleton.FindSlot("flame_shadow");
        pc.levelProgressBar = Img("LevelBar");
        // The HUD starts as at level 1 with an empty bar. The dead and info texts stay hidden
        // until PlayerController shows them; infoTexter, for example, shows the info text for 0.7
        // s.
        pc.levelProgressBar.fillAmount = 0;
        pc.levelText = Child(canvas, "LevelText").AddComponent<Text>();
        pc.levelText.text = "Level  1";
        pc.deadText = Child(canvas, "DeadText").AddComponent<Text>();
        pc.deadText.gameObject.SetActive(false);
        pc.infoText = Child(canvas, "InfoText").AddComponent<Text>();
        pc.infoText.gameObject.SetActive(false);
        // There is one slot per level, ten here. updateAxeSlots shows only the first slotCount of
        // them and draws the held ones in full white.
        pc.axeSlots = new Image[gm.maxLevel];
        for (int i = 0; i < gm.maxLevel; i++) pc.axeSlots[i] = Img("AxeSlot" + i);
        pc.lowAlphaWhite = new Color(1, 1, 1, 0.35f);
        // The rage bar fills as ragePoint / 10, and reaching 10 triggers rage.
        pc.targetRagePoint = 10;

        // The roots are activated in the order they were created, then one frame runs. That frame
        // gives Start methods their turn, such as GameManager's, which creates and registers the
        // AIs that Program reads right after Play.
        foreach (GameObject root in roots) root.SetActive(true);
        Engine.RunFrame();
        return scene;
    }

    /// <summary>The ninja's hierarchy: body, axes, a collider tagged "Ninja" as a direct child, rage, glow, trail and name.</summary>
    private static GameObject Ninja(string name, bool isPlayer)
    {
        var root = new GameObject(name);
        root.SetActive(false);
        root.AddComponent<Rigidbody2D>();
        Ninja ninja = root.AddComponent<Ninja>();
        // The player gets PlayerController input; each AI gets a Brain that revisits its movement
        // every 1.5 seconds.
        if (isPlayer) root.AddComponent<PlayerController>();
        else root.AddComponent<Brain>().movementDecisionRate = 1.5f;

        ninja.body = Child(root, "Body").transform;
        ninja.bodyAnimation = ninja.body.gameObject.AddComponent<SkeletonAnimation>();
        ninja.axesParent = Child(root, "Axes").transform;
        GameObject hit = Child(root, "BodyCollider");
        hit.tag = "Ninja";
        ninja.bodyCollider = hit.AddComponent<BoxCollider2D>();
        ninja.bodyCollider.size = new Vector2(1.6f, 1.6f);
        ninja.rageAnimObject = Child(root, "Rage");
        ninja.rageAnimation = ninja.rageAnimObject.AddComponent<SkeletonAnimation>();
        ninja.glowSprite = Child(root, "Glow").AddComponent<SpriteRenderer>();
        ninja.dashTrail = Child(root, "Trail").AddComponent<TrailRenderer>();
        GameObject label = Child(root, "Name");
        label.AddComponent<MeshRenderer>();
        ninja.playerName = label.AddComponent<TextMesh>();
        ninja.nameColor = Color.white;
        ninja.throwPosition = new Vector2(0, 0.9f);

        // These are preset lists of axe positions and tilts for one to six carried axes, all
        // computed by LineUp and Turns.
        ninja.oneAxedLineUp = LineUp(1);
        ninja.twoAxedLineup = LineUp(2);
        ninja.threeAxedLineup = LineUp(3);
        ninja.fourAxedLineup = LineUp(4);
        ninja.fiveAxedLineup = LineUp(5);
        ninja.sixAxedLineup = LineUp(6);
        ninja.oneAxedLineUpRotations = Turns(1);
        ninja.twoAxedLineupRotations = Turns(2);
        ninja.threeAxedLineupRotations = Turns(3);
        ninja.fourAxedLineupRotations = Turns(4);
        ninja.fiveAxedLineupRotations = Turns(5);
        ninja.sixAxedLineupRotations = Turns(6);
        return root;
    }

    private static GameObject AxePrefab()
    {
        var axe = new GameObject("Axe");
        axe.SetActive(false);
        axe.AddComponent<SpriteRenderer>();
        // The throw-mode collider (0.8) is smaller than the idle one (1.2), so an axe on the
        // ground is easier to touch.
        axe.AddComponent<BoxCollider2D>().isTrigger = true;
        axe.AddComponent<Rigidbody2D>();
        Axe script = axe.AddComponent<Axe>();
        script.throwModeSprite = new Sprite { name = "axe_throw" };
        script.idleSprites = new[] { new Sprite { name = "axe_idle_0" }, new Sprite { name = "axe_idle_1" } };
        script.thorModeColliderSize = new Vector2(0.8f, 0.8f);
        script.idleModeColliderSize = new Vector2(1.2f, 1.2f);
        return axe;
    }

    private static GameObject PiecePrefab()
    {
        var piece = new GameObject("Piece");
        piece.SetActive(false);
        piece.AddComponent<SpriteRenderer>();
        piece.AddComponent<Rigidbody2D>().drag = 4;
        return piece;
    }

    /// <summary>
    /// The child itself stays active, so it wakes together with its root.
    /// </summary>
    private static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go;
    }

    private static List<Vector2> LineUp(int count)
    {
        var list = new List<Vector2>();
        // The positions are centred on x = 0 in steps of 0.35 at height 0.6. For count 3, i − 1
        // gives x = −0.35, 0, 0.35; for count 2, x = −0.175 and 0.175.
        for (int i = 0; i < count; i++) list.Add(new Vector2((i - (count - 1) / 2f) * 0.35f, 0.6f));
        return list;
    }

    private static List<Vector3> Turns(int count)
    {
        var list = new List<Vector3>();
        // The tilts mirror the line-up. For count 3 they are z = 12, 0, −12 degrees, so the
        // leftmost axe leans the opposite way to the rightmost.
        for (int i = 0; i < count; i++) list.Add(new Vector3(0, 0, (i - (count - 1) / 2f) * -12f));
        return list;
    }

    private static List<Color> Palette(float brightness, int count)
    {
        var list = new List<Color>();
        // i % 3 picks which channel is at full brightness, and the other two get 0.4 of it. For
        // brightness 0.9 and i = 1 that gives (0.36, 0.9, 0.36). The pattern repeats every three
        // entries, so colours 0 and 3 are equal.
        for (int i = 0; i < count; i++) list.Add(new Color(brightness * (i % 3 == 0 ? 1 : 0.4f), brightness * (i % 3 == 1 ? 1 : 0.4f), brightness * (i % 3 == 2 ? 1 : 0.4f)));
        return list;
    }

    private static Texture2D Blank(int width, int height)
    {
        var texture = new Texture2D(width, height);
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++) texture.SetPixel(x, y, Color.white);
        }
        return texture;
    }

    /// <summary>Sets a private serialized field, as the editor's inspector does.</summary>
    private static void Inspect(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
}
