// Builds the level as its scene and prefabs would hold it: the objects, their components and field
// values, with blank placeholder art and clips. Prefabs are kept under an inactive parent.
using System.Collections.Generic;
using UnityEngine;

public class Level
{
    /// <summary>
    /// Build writes this index into Application.loadedLevel. GameState's firstLevel and lastLevel
    /// default to 1, so IsFirstLevel and IsLastLevel both hold for this level.
    /// </summary>
    public const int LEVEL_INDEX = 1;

    public Camera camera;
    public GameState gameState;
    public LevelState levelState;
    public Player player;
    public Zone zone;
    public TreeNode treeNode;
    public StarsScore starsScore;
    public Obstacle rock, ceiling, wall, pebble;
    public Switch leverSwitch;
    public CameraFocusPoint focusPoint;
    public TextURL link;

    /// <summary>
    /// scene parents every live object while the level is built, and Make empties and destroys it
    /// at the end. prefabs parents the templates that are spawned later and stays inactive.
    /// </summary>
    Transform scene, prefabs;

    /// <summary>
    /// Resets the engine before anything is created, then sets the loaded level index and name that
    /// GameState reads. Neither name equals the main menu name, so IsLevelMainMenu is false in both
    /// modes.
    /// </summary>
    public static Level Build(bool trailer = false)
    {
        Engine.Reset();
        Application.loadedLevel = LEVEL_INDEX;
        Application.loadedLevelName = trailer ? "Trailer" : "Garden";
        var level = new Level();
        level.Make(trailer);
        return level;
    }

    void Make(bool trailer)
    {
        // Scene stays inactive while it is built, so components added under it do not wake until
        // every field below is filled. GameState.Awake, for one, loads saved progress only at
        // activation.
        scene = Add("Scene", null, Vector3.zero).transform;
        scene.gameObject.SetActive(false);
        prefabs = Add("Prefabs", null, Vector3.zero).transform;
        prefabs.gameObject.SetActive(false);

        // GameState and LevelState come first because MakeCamera writes levelState.background and
        // the player is handed to gameState.
        gameState = Add("GameState", scene, Vector3.zero).AddComponent<GameState>();
        levelState = Add("LevelState", scene, Vector3.zero).AddComponent<LevelState>();
        MakeGUI();
        Add("EventSystem", scene, Vector3.zero).AddComponent<UnityEngine.EventSystems.EventSystem>();
        Add("EasyTouch", scene, Vector3.zero).AddComponent<EasyTouch>();
        MakeCamera(trailer);

        player = Add("Player", scene, Vector3.zero).AddComponent<Player>();
        player.gameObject.AddComponent<AudioSource>();
        player.zoomCurve = AnimationCurve.Linear(0, 0, 1, 1);
        player.playerSwipePrefab = Add("PlayerSwipe", prefabs, Vector3.zero).AddComponent<PlayerSwipe>();
        player.seedPrefab = MakeSeed();
        gameState.player = player;

        zone = Add("Ground", scene, Vector3.zero).AddComponent<Zone>();
        var ground = zone.gameObject.AddComponent<BoxCollider2D>();
        // A 6 by 2 box shifted down by 1 spans x from -3 to 3 and y from -2 to 0. Its top edge
        // therefore matches surfaceLine from (-3, 0) to (3, 0).
        ground.size = new Vector2(6, 2);
        ground.offset = new Vector2(0, -1);
        zone.seeds = 2;
        zone.surfaceLine = new Vector4(-3, 0, 3, 0);
        treeNode = Add("Node", scene, new Vector3(3.6f, 1.5f, 0)).AddComponent<TreeNode>();
        treeNode.radius = 0.6f;
        treeNode.gameObject.AddComponent<CircleCollider2D>().radius = treeNode.radius;

        // MakeObstacle gives a gray sprite and sets the shape. Each obstacle then gets the
        // collider that matches that shape: circle, edge or box.
        rock = MakeObstacle("Rock", new Vector3(1.4f, 3, 0), SHAPE.CIRCLE);
        rock.gameObject.AddComponent<CircleCollider2D>().radius = 0.5f;
        rock.gameObject.AddComponent<RockNode>();
        rock.isDynamic = true;
        rock.repelBufferDist = 0.6f;
        ceiling = MakeObstacle("Ceiling", new Vector3(0, 4.6f, 0), SHAPE.LINE);
        // Edge points are local, so the ceiling runs from x -12 to 12 at height 4.6.
        ceiling.gameObject.AddComponent<EdgeCollider2D>().points = new[] { new Vector2(-12, 0), new Vector2(12, 0) };
        ceiling.strongRepel = true;
        ceiling.repelBufferDist = 0.8f;
        wall = MakeObstacle("Wall", new Vector3(-1.7f, 2, 0), SHAPE.RECT);
        wall.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(0.4f, 3);
        wall.reflectOnContact = true;
        wall.breakOnContact = false;
        wall.repelBufferDist = 0.5f;
        pebble = MakeObstacle("Pebble", new Vector3(0, 0.5f, 0), SHAPE.CIRCLE);
        pebble.gameObject.AddComponent<CircleCollider2D>().radius = 0.15f;
        pebble.repelBufferDist = 0.1f;
        // The pebble sits at y 0.5, half a unit above the ground's top edge, and is the only entry
        // in the zone's obstaclesForTrunkToIgnore.
        zone.obstaclesForTrunkToIgnore = new[] { pebble };

        // MakeSwitch must run before MakeTree, which wires the tree template's onPruned to
        // leverSwitch and would otherwise read a null field.
        MakeStars();
        MakeSwitch();
        MakeLink();

        // The same TreeParms instance goes to gameState as the only chapter entry and to the tree
        // template.
        TreeParms parms = MakeTreeParms();
        gameState.perChapterTreeParms = new[] { parms };
        player.treePrefab = MakeTree(parms);

        levelState.camController = camera.GetComponent<CameraController>();
        levelState.zones = new List<Zone> { zone };
        levelState.starsScore = starsScore;
        levelState.goalFruitScore = 60;
        levelState.isGround = true;
        // A trailer build marks the level as both trailer and cutscene; GameGUI.TrySkip clears
        // only isCutscene.
        levelState.isTrailer = levelState.isCutscene = trailer;
        levelState.fruitClips = new[] { Clip("bloom0"), Clip("bloom1"), Clip("bloom2") };
        levelState.fruitBonusClips = new[] { Clip("bonus") };
        levelState.fruitSecretClips = new[] { Clip("secret") };
        levelState.fruitBlowClip = Clip("blow");

        // Activating Scene wakes its components with all fields set. Each child is then moved to
        // the root, always taking child 0 because reparenting shrinks childCount, and the empty
        // Scene object is destroyed. Prefabs is never activated.
        scene.gameObject.SetActive(true);
        while (scene.childCount > 0)
        {
            scene.GetChild(0).SetParent(null);
        }
        Object.Destroy(scene.gameObject);
    }

    /// <summary>
    /// With a null parent the object sits at the root, so localPosition is its world position.
    /// </summary>
    static GameObject Add(string name, Transform parent, Vector3 position)
    {
        var go = new GameObject(name);
        go.transform.parent = parent;
        go.transform.localPosition = position;
        return go;
    }

    /// <summary>
    /// Each sprite is a blank Sprite named after its object, so only the tint tells sprites apart.
    /// </summary>
    static SpriteRenderer MakeSprite(string name, Transform parent, Vector3 position, Color color)
    {
        SpriteRenderer sprite = Add(name, parent, position).AddComponent<SpriteRenderer>();
        sprite.sprite = new Sprite { name = name };
        sprite.color = color;
        return sprite;
    }

    /// <summary>
    /// 22050 samples of one channel at 44100 Hz make a half-second clip.
    /// </summary>
    static AudioClip Clip(string name)
    {
        return AudioClip.Create(name, 22050, 1, 44100, false);
    }

    void MakeGUI()
    {
        GameGUI gui = Add("GameGUI", scene, Vector3.zero).AddComponent<GameGUI>();
        gui.message = Add("Message", gui.transform, Vector3.zero).AddComponent<UnityEngine.UI.Text>();
        // The treenglish arrow starts hidden until ShowTreenglishEffect, and the tutorial hint
        // starts shown until StopTutorialTreenglish.
        gui.treenglishEffect = MakeSprite("TreenglishArrow", gui.transform, Vector3.zero, Color.white).transform;
        gui.treenglishEffect.gameObject.SetActive(false);
        gui.tutorialTreenglish = MakeSprite("TreenglishHint", gui.transform, Vector3.zero, Color.white).gameObject;
        gui.exitMenu = Add("ExitMenu", gui.transform, Vector3.zero);
        // While the exit menu is inactive, HandleExitMenu returns false and lets the touch
        // through.
        gui.exitMenu.SetActive(false);
    }

    void MakeCamera(bool trailer)
    {
        // Trailer cameras start at y 0.5 and others at 2.5; z comes from
        // CameraController.DEFAULT_Z.
        camera = Add("Main Camera", scene, new Vector3(0, trailer ? 0.5f : 2.5f, CameraController.DEFAULT_Z)).AddComponent<Camera>();
        camera.orthographicSize = 3.5f;
        CameraController controller = camera.gameObject.AddComponent<CameraController>();
        controller.lineRenderer = camera.gameObject.AddComponent<SimpleLineRenderer>();
        // The background is a child of the camera, 20 units along its local z, so it moves with
        // the camera. LevelState.UpdateBackgroundSize rescales it.
        levelState.background = MakeSprite("Background", camera.transform, new Vector3(0, 0, 20), new Color(0.1f, 0.1f, 0.2f)).transform;
        // A trailer camera gets the Trailer component and no CameraStart or CameraEnd markers.
        if (trailer)
        {
            camera.gameObject.AddComponent<Trailer>();
            return;
        }
        CameraStart start = Add("CameraStart", scene, new Vector3(0, 4.5f, 0)).AddComponent<CameraStart>();
        start.transform.localScale = Vector3.one * 5.4f;
        CameraEnd end = Add("CameraEnd", scene, new Vector3(0, 5, 0)).AddComponent<CameraEnd>();
        end.transform.localScale = Vector3.one * 8;
    }

    Obstacle MakeObstacle(string name, Vector3 position, SHAPE type)
    {
        Obstacle obstacle = MakeSprite(name, scene, position, Color.gray).gameObject.AddComponent<Obstacle>();
        obstacle.type = type;
        return obstacle;
    }

    void MakeStars()
    {
        starsScore = Add("Stars", scene, Vector3.zero).AddComponent<StarsScore>();
        var stars = new List<Star>();
        foreach (float x in new[] { -1.5f, 0, 1.5f })
        {
            // Star height is 6.5 minus 0.3 per unit of |x|. An x of -1.5 or 1.5 gives 6.05 and an
            // x of 0 gives 6.5, so the three stars form a shallow arch.
            stars.Add(MakeSprite("Star", starsScore.transform, new Vector3(x, 6.5f + Mathf.Abs(x) * -0.3f, 0), new Color(1, 1, 0.8f, 0.3f)).gameObject.AddComponent<Star>());
        }
        starsScore.stars = stars.ToArray();
        Star secret = MakeSprite("SecretStar", starsScore.transform, new Vector3(-2, 7.5f, 0), new Color(1, 0.8f, 1, 0.3f)).gameObject.AddComponent<Star>();
        // The secret star is built with its renderer off, so it is hidden at start.
        secret.GetComponent<SpriteRenderer>().enabled = false;
        starsScore.secretStars = new[] { secret };
    }

    void MakeSwitch()
    {
        leverSwitch = MakeSprite("Switch", scene, new Vector3(2, 0.4f, 0), Color.gray).gameObject.AddComponent<Switch>();
        leverSwitch.lever = MakeSprite("Lever", leverSwitch.transform, Vector3.zero, Color.white).transform;
        focusPoint = Add("FocusPoint", scene, new Vector3(-1, 6, 0)).AddComponent<CameraFocusPoint>();
        focusPoint.isActive = false;
        // Each target is added together with its method name, so the on event pairs the focus
        // point with TurnOn and the off event pairs it with TurnOff. The point starts inactive.
        leverSwitch.onOn.targets.Add(focusPoint.gameObject);
        leverSwitch.onOn.methods.Add("TurnOn");
        leverSwitch.onOff.targets.Add(focusPoint.gameObject);
        leverSwitch.onOff.methods.Add("TurnOff");
    }

    void MakeLink()
    {
        link = Add("Link", scene, new Vector3(0, -1.2f, -1)).AddComponent<TextURL>();
        link.gameObject.AddComponent<GUIText>().text = "example.org/credits";
        link.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(2, 0.4f);
        link.url = "https://example.org/credits";
        link.underline = Add("Underline", link.transform, Vector3.zero).AddComponent<GUIText>();
        link.underline.text = "___________________";
        link.underline.enabled = false;
    }

    Seed MakeSeed()
    {
        Seed seed = MakeSprite("Seed", prefabs, Vector3.zero, new Color(0.5f, 0.35f, 0.2f)).gameObject.AddComponent<Seed>();
        // The kernel is a child sprite that Seed.ShowKernel and HideKernel toggle; Seed.Setup
        // shows it again on each placement.
        seed.kernel = MakeSprite("Kernel", seed.transform, Vector3.zero, new Color(0.9f, 0.8f, 0.5f)).gameObject;
        return seed;
    }

    Tree MakeTree(TreeParms parms)
    {
        Tree tree = Add("Tree", prefabs, Vector3.zero).AddComponent<Tree>();
        tree.gameObject.AddComponent<AudioSource>();
        tree.parms = parms;
        // The onPruned event of trees spawned from this template is wired to the switch's On
        // method. Seed.Setup spawns this template through player.treePrefab.
        tree.onPruned.targets.Add(leverSwitch.gameObject);
        tree.onPruned.methods.Add("On");
        return tree;
    }

    TreeParms MakeTreeParms()
    {
        TreeBranch branch = Add("Branch", prefabs, Vector3.zero).AddComponent<TreeBranch>();
        // The branch template nests Container, then Visual. The mesh renderer becomes
        // branch.visual, and CurvedTreeBranch links back to the branch.
        branch.containerTransform = Add("Container", branch.transform, Vector3.zero).transform;
        GameObject visual = Add("Visual", branch.containerTransform, Vector3.zero);
        visual.AddComponent<MeshFilter>();
        branch.visual = visual.AddComponent<MeshRenderer>();
        visual.AddComponent<CurvedTreeBranch>().thisBranch = branch;

        FruitParms fruitParms = ScriptableObject.CreateInstance<FruitParms>();
        fruitParms.fruitPrefab = MakeFlower();
        // The fruit depth range is 5 to 6, inside the seven depths set below.
        fruitParms.minFruitDepth = 5;
        fruitParms.maxFruitDepth = 6;

        BranchParms branchParms = ScriptableObject.CreateInstance<BranchParms>();
        branchParms.heliotropism = 0.1f;
        // Curves run over 0 to 1. Angles fall linearly from 60 to 40, lengths from 1.1 to 0.45 and
        // widths from 1 to 0.25, while the skip chance holds at 0.1.
        branchParms.branchAngles = AnimationCurve.Linear(0, 60, 1, 40);
        branchParms.angleRandom = 8;
        branchParms.minAngleRelativeToSister = 20;
        branchParms.chanceSkipBranch = AnimationCurve.Constant(0, 1, 0.1f);
        branchParms.branchLengths = AnimationCurve.Linear(0, 1.1f, 1, 0.45f);
        branchParms.branchWidths = AnimationCurve.Linear(0, 1, 1, 0.25f);
        branchParms.lengthVariance = 0.15f;
        branchParms.branchBreakClips = new[] { Clip("snap") };
        branchParms.pollenClips = new[] { Clip("pollen") };
        branchParms.branchDepths = Depths(2.5f, 2.2f, 2, 1.8f, 1.6f, 1.5f, 1.4f);
        branchParms.miniBranchChance = 0.3f;
        branchParms.miniBranchMinDepth = 2;
        branchParms.miniBranchFruitChance = 0.5f;

        TreeParms parms = ScriptableObject.CreateInstance<TreeParms>();
        parms.branchParms = branchParms;
        parms.fruitParms = fruitParms;
        parms.branchPrefab = branch;
        parms.randomSeed = 7;
        parms.plantClips = new[] { Clip("plant") };
        parms.growLoopClip = Clip("growLoop");
        parms.pruneEffectPrefab = Add("PruneEffect", prefabs, Vector3.zero).AddComponent<ParticleSystem>();
        parms.pollenEffectPrefab = Add("PollenEffect", prefabs, Vector3.zero).AddComponent<ParticleSystem>();
        parms.fruitRedistEffectPrefab = Add("RedistEffect", prefabs, Vector3.zero).AddComponent<FruitRedistEffect>();
        // The redist effect gets its ParticleSystem on the same object, since
        // FruitRedistEffect.Setup plays particleSystem there.
        parms.fruitRedistEffectPrefab.gameObject.AddComponent<ParticleSystem>();

        // The roots reuse the branch template and fruit parms but set hasFruit false and isRoots
        // and autoGrow true. They use three depths of growth time 2 at a constant 70 angle, with
        // no skipped branches and no mini branches.
        BranchParms rootParms = ScriptableObject.CreateInstance<BranchParms>();
        rootParms.branchAngles = AnimationCurve.Constant(0, 1, 70);
        rootParms.chanceSkipBranch = AnimationCurve.Constant(0, 1, 0);
        rootParms.branchLengths = AnimationCurve.Linear(0, 0.5f, 1, 0.25f);
        rootParms.branchWidths = AnimationCurve.Linear(0, 0.6f, 1, 0.15f);
        rootParms.branchDepths = Depths(2, 2, 2);
        rootParms.miniBranchChance = 0;
        parms.rootsParms = ScriptableObject.CreateInstance<TreeParms>();
        parms.rootsParms.branchParms = rootParms;
        parms.rootsParms.fruitParms = fruitParms;
        parms.rootsParms.branchPrefab = branch;
        parms.rootsParms.isRoots = parms.rootsParms.autoGrow = true;
        parms.rootsParms.hasFruit = false;
        parms.rootsParms.randomSeed = 3;
        return parms;
    }

    /// <summary>
    /// Returns one entry per argument, in order, with only growthTime set: Depths(2, 2, 2) gives
    /// three entries of 2.
    /// </summary>
    static BranchDepthParms[] Depths(params float[] growthTimes)
    {
        var depths = new BranchDepthParms[growthTimes.Length];
        for (int i = 0; i < depths.Length; i++)
        {
            depths[i] = new BranchDepthParms { growthTime = growthTimes[i] };
        }
        return depths;
    }

    Fruit MakeFlower()
    {
        Fruit fruit = MakeSprite("Flower", prefabs, Vector3.zero, Color.white).gameObject.AddComponent<Fruit>();
        fruit.gameObject.AddComponent<AudioSource>();
        // The flower is scaled to 0.3, and its child offsets shrink with it.
        fruit.transform.localScale = Vector3.one * 0.3f;
        var petals = new List<SpriteRenderer>();
        for (int i = 0; i < 4; i++)
        {
            // Rotating Vector3.left by 90, 0, -90 and -180 degrees puts the four petals 0.3 below,
            // left of, above and right of the centre.
            Vector3 offset = Quaternion.Euler(0, 0, 90 - 90 * i) * Vector3.left * 0.3f;
            petals.Add(MakeSprite("Petal", fruit.transform, offset, new Color(1, 0.6f, 0.7f)));
        }
        fruit.petals = petals.ToArray();
        fruit.stamenBase = MakeSprite("Stamen", fruit.transform, Vector3.zero, new Color(1, 0.85f, 0.2f));
        fruit.stamenFilaments = new[] { MakeSprite("Filament", fruit.transform, Vector3.up * 0.1f, Color.yellow), MakeSprite("Filament", fruit.transform, Vector3.down * 0.1f, Color.yellow) };
        fruit.bonusColor = new Color(1, 0.9f, 0.3f);
        fruit.bonusGrowthColor = new Color(0.6f, 1, 0.5f);
        fruit.reserveColor = new Color(0.7f, 0.6f, 1);
        fruit.dropColor = new Color(0.4f, 0.3f, 0.3f);
        fruit.stamenDropColor = new Color(0.3f, 0.25f, 0.2f);
        fruit.secretColor = new Color(0.5f, 0.9f, 1);
        fruit.secretStamenColor = Color.white;
        fruit.secretFilamentColor = Color.white;
        fruit.petalScaleCurve = AnimationCurve.Linear(0, 0, 1, 1);
        return fruit;
    }
}
