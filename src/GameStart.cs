/*
 * Runs the game from the console and holds the build helpers used by every scene. Main calls
 * Setup, runs the engine's frame loop on standard input, and sends OnApplicationQuit once that
 * loop returns. Setup sets the duel server address and registers Build and a popup query with the
 * engine. Build picks a scene builder by index. Small helpers make named objects, components,
 * labels, arrays, popups, dressed figures and loading objects. The main menu first builds the
 * objects that persist across scenes, so the shop and managers exist before its own objects look
 * them up.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start: builds each scene's objects in code, as the engine would load them from the scene
/// files, then runs the frame loop with the typed commands (see README).
/// </summary>
public static partial class GameStart
{
    public static void Main()
    {
        // Setup runs first so the engine has its scene builder before it builds any scene.
        Setup();
        Engine.Run(Console.In, true);
        // OnApplicationQuit is sent only after Engine.Run has returned.
        Engine.Send("OnApplicationQuit");
    }

    public static void Setup()
    {
        SetupManager.duelIp = Environment.GetEnvironmentVariable("GAME_SERVER") is string server && server != "" ? server : "127.0.0.1";
        Engine.sceneBuilder = Build;
        // Only popups that are open and also active in the hierarchy are listed, so an open popup
        // under an inactive parent is left out.
        Engine.openPopups = () => Engine.Find<PopUp>().Where(p => p.isOpen && p.gameObject.activeInHierarchy).Select(p => p.name);
    }

    static void Build(int index)
    {
        // An index outside 0 to 6 builds nothing.
        switch (index)
        {
            case 0: Add<OpeningSceneManager>("OpeningSceneManager"); break;
            case 1: MainMenu(); break;
            case 2: Items(); break;
            case 3: Survival(); break;
            case 4: Duel(); break;
            case 5: Packs(); break;
            case 6: Leaderboards(); break;
        }
    }

    /// <summary>
    /// The object is made, parented and then set active or inactive; a null parent leaves it at the
    /// root.
    /// </summary>
    static GameObject Obj(string name, Transform parent = null, bool active = true)
    {
        GameObject g = new GameObject(name);
        g.transform.SetParent(parent);
        g.SetActive(active);
        return g;
    }

    static T Add<T>(string name, Transform parent = null, bool active = true) where T : Component
    {
        // The component is added after the object's active state is set, so with active false it
        // is added to an inactive object.
        return Obj(name, parent, active).AddComponent<T>();
    }

    static Text Label(string name, Transform parent, string text = "")
    {
        // A label's text is empty unless one is given.
        Text t = Add<Text>(name, parent);
        t.text = text;
        return t;
    }

    static T[] Many<T>(int count, Func<int, T> make)
    {
        // ToArray forces make to run once for each index, 0 to count - 1 in order; a count of 0
        // gives an empty array, and a negative count makes Enumerable.Range throw.
        return Enumerable.Range(0, count).Select(make).ToArray();
    }

    static Sprite[] Sprites(int count)
    {
        // Each sprite is a new, empty Sprite.
        return Many(count, i => new Sprite());
    }

    static AudioClip[] Clips(int count)
    {
        return Many(count, i => new AudioClip());
    }

    // A closed popup: its canvas group is transparent and its first Update hides it.
    static T Popup<T>(string name, Transform parent, bool titled = false) where T : PopUp
    {
        T p = Add<T>(name, parent);
        p.canvasGroup = p.gameObject.AddComponent<CanvasGroup>();
        // The canvas group is transparent from the start.
        p.canvasGroup.alpha = 0;
        if (titled)
        {
            // Only a titled popup gets the Title and Description labels.
            p.title = Label("Title", p.transform);
            p.description = Label("Description", p.transform);
        }
        return p;
    }

    // A dressed figure: its skeleton, renderer, cloak (ten nodes drawn by a line), weapon effects and
    // trails. The player's one is named "Character", which makes it dress itself when it starts.
    static Dresser MakeDresser(string name, Transform parent, bool showcase)
    {
        Dresser dresser = Add<Dresser>(name, parent);
        dresser.isShowcase = showcase;
        // The skeleton animation and renderer sit on the dresser's own object.
        dresser.anim = dresser.gameObject.AddComponent<Spine.Unity.SkeletonAnimation>();
        dresser.renderer = dresser.gameObject.AddComponent<MeshRenderer>();
        dresser.defaultTexture = new Texture();

        dresser.cloak = Add<Cloak>("Cloak", dresser.transform);
        dresser.cloak.lineRenderer = dresser.cloak.gameObject.AddComponent<LineRenderer>();
        Transform previous = null;
        // The lambda uses the previous node, so this depends on Many running in index order: node
        // 0 gets a null parent and each later node gets the one before it, while all nodes sit in
        // the hierarchy under the cloak.
        dresser.cloak.nodes = Many(10, i =>
        {
            CloakPart part = Add<CloakPart>("CloakNode" + i, dresser.cloak.transform);
            part.parent = previous;
            previous = part.transform;
            return part;
        });
        // The cloak's sprite renderer sits on the first node.
        dresser.cloak.cloakSprite = dresser.cloak.nodes[0].gameObject.AddComponent<SpriteRenderer>();

        WeaponEffectAssigner effects = Add<WeaponEffectAssigner>("WeaponEffects", dresser.transform);
        effects.shinyEffect = effects.gameObject.AddComponent<_2dxFX_Shiny_Reflect>();
        effects.shinyEffect2 = effects.gameObject.AddComponent<_2dxFX_GoldFX>();
        effects.lightningEffect = effects.gameObject.AddComponent<_2dxFX_Lightning>();
        effects.materials = Many(4, i => new Material());
        // The weapon effects share the dresser's renderer and do not get their own.
        effects.renderer = dresser.renderer;
        dresser.weaponEffectAssigner = effects;

        // Both trails start inactive, and each has a child named "Tip".
        dresser.weaponTrail = Add<XftWeapon.XWeaponTrail>("WeaponTrail", dresser.transform, false).gameObject;
        dresser.weaponTrailTip = Obj("Tip", dresser.weaponTrail.transform);
        dresser.weaponTrail2 = Add<XftWeapon.XWeaponTrail>("WeaponTrail2", dresser.transform, false).gameObject;
        dresser.weaponTrailTip2 = Obj("Tip", dresser.weaponTrail2.transform);
        return dresser;
    }

    static GameObject Loading(Transform parent)
    {
        // The loading object starts inactive.
        return Add<LoadingObject>("Loading", parent, false).gameObject;
    }

    // Objects of a scene that use ToolManager, HttpManager and the reward popup.
    static void SceneTools(Transform canvas)
    {
        // ToolManager and HttpManager sit at the root, not under the canvas.
        Add<ToolManager>("ToolManager");
        Add<HttpManager>("HttpManager");
        GotRewardPopup reward = Popup<GotRewardPopup>("GotRewardPopup", canvas);
        reward.rewardImage = Add<Image>("Image", reward.transform);
        reward.amountText = Label("Amount", reward.transform);
        reward.descText = Label("Description", reward.transform);
        // The reward popup gets six empty sprites.
        reward.sprites = Sprites(6);
    }

    // The objects that keep themselves across scenes; the main menu is the first scene using them.
    static void Kept()
    {
        Add<SetupManager>("SetupManager");

        AudioManager audio = Add<AudioManager>("AudioManager");
        audio.gameObject.AddComponent<AudioSource>();
        audio.hitSource = Add<AudioSource>("HitSource", audio.transform);
        audio.swingSource = Add<AudioSource>("SwingSource", audio.transform);
        audio.weaponEffectSource = Add<AudioSource>("WeaponEffectSource", audio.transform);
        audio.soundtrackSource = Add<AudioSource>("SoundtrackSource", audio.transform);
        audio.effect1Source = Add<AudioSource>("Effect1Source", audio.transform);
        audio.effect2Source = Add<AudioSource>("Effect2Source", audio.transform);
        // The chained assignment gives all six hit-clip fields the same single array of three
        // clips.
        audio.axeHitClips = audio.swordHitClips = audio.unarmedHitClips = audio.clawHitClips = audio.daggerHitClips = audio.polearmHitClips = Clips(3);
        // The same applies here: the scream and swing fields share one array of three clips.
        audio.thugScreamClips = audio.blinkerScreamClips = audio.bruteScreamClips = audio.swingClips = Clips(3);
        audio.soundtrackList = Clips(9);

        GameObject loadingCanvas = Obj("LoadingCanvas");
        SceneLoader loader = Add<SceneLoader>("SceneLoader", loadingCanvas.transform);
        loader.cg = loadingCanvas.AddComponent<CanvasGroup>();
        // The loading canvas starts transparent.
        loader.cg.alpha = 0;
        loader.bgPicker = Add<BackgroundPicker>("Background", loadingCanvas.transform);
        loader.bgPicker.image = loader.bgPicker.gameObject.AddComponent<Image>();
        loader.bgPicker.bgSprites = Sprites(3);
        loader.loadingText = Label("LoadingText", loadingCanvas.transform);
        loader.pingPongEffect = loader.loadingText.gameObject.AddComponent<PingPongEffect>();

        GameObject shopCanvas = Obj("ShopCanvas");
        ShopManager shop = Add<ShopManager>("ShopManager", shopCanvas.transform);
        shop.popup = Popup<PopUp>("ShopPopup", shopCanvas.transform);
        shop.loader = Loading(shop.popup.transform);
        // The buy button is a template that starts inactive under a "Products" object inside the
        // shop popup.
        shop.prefab = Add<ShopBuyButton>("ShopBuyButton", Obj("Products", shop.popup.transform).transform, false);
        shop.prefab.discountObject = Obj("Discount", shop.prefab.transform);
        shop.prefab.discountText = Label("DiscountText", shop.prefab.discountObject.transform);
        shop.prefab.jadeAmountText = Label("JadeAmount", shop.prefab.transform);
        shop.prefab.priceText = Label("Price", shop.prefab.transform);
        shop.prefab.image = shop.prefab.gameObject.AddComponent<Image>();
        shop.prefab.sprites = Sprites(4);

        GameObject achievementCanvas = Obj("AchievementCanvas");
        AchievementManager achievements = Add<AchievementManager>("AchievementManager", achievementCanvas.transform);
        achievements.popup = Popup<PopUp>("AchievementPopup", achievementCanvas.transform, true);
        achievements.duration = 3;

        Add<AdManager>("AdManager");
        Add<MatchmakingManager>("MatchmakingManager");
    }

    static void MainMenu()
    {
        // Kept runs every time scene 1 is built, before the menu's own objects are made.
        Kept();
        GameObject canvas = Obj("MainMenu");
        SceneTools(canvas.transform);
        MainMenuPanel menu = Add<MainMenuPanel>("MainMenuPanel", canvas.transform);
        menu.singleRanking = Label("SingleRanking", menu.transform);
        menu.multiRanking = Label("MultiRanking", menu.transform);
        // When ShopManager.instance is not set, the first ShopManager that Engine.Find returns is
        // used instead.
        menu.storePop = ShopManager.instance != null ? ShopManager.instance.popup : Engine.Find<ShopManager>()[0].popup;
        menu.loadingObject = Loading(menu.transform);
        // The settings popup is built here, but its return value is not kept.
        Settings(canvas.transform);
        Label("Souls", canvas.transform).gameObject.AddComponent<SoulsText>();
        Label("Jades", canvas.transform).gameObject.AddComponent<JadesText>();
        Label("BestScore", canvas.transform).gameObject.AddComponent<BestScoreText>();
        Badge badge = Add<Badge>("Badge", canvas.transform);
        badge.badgeImage = Add<Image>("BadgeImage", badge.transform);
        badge.bannerImage = Add<Image>("BannerImage", badge.transform);
        badge.multiplierText = Label("Mastery", badge.transform, "0");
        badge.ratingText = Label("Rating", badge.transform);
        DuelPopups(canvas.transform);
    }
}
