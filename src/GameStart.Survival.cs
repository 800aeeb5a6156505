/*
 * Builds the survival scene: the scene tools, the shared fight objects, and a SurvivalManager with
 * its HUD, settings, three stone popups, a buff bar with three buffs, a souls counter and a
 * game-over popup. Fight is also used by the duel scene. It makes the combo and input managers, a
 * camera with a shake component, the player as a dressed figure with a CharacterController, an
 * NpcManager with tap hints and three enemy prefabs, and two cooldown timers. Enemy builds one NPC
 * with its renderers, audio, particles and head, and returns what Engine.Prefab gives back for it.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

public static partial class GameStart
{
    static void Survival()
    {
        GameObject canvas = Obj("Survival");
        SceneTools(canvas.transform);
        Fight(canvas.transform);

        SurvivalManager survival = Add<SurvivalManager>("SurvivalManager");
        survival.hudPopUp = Popup<PopUp>("Hud", canvas.transform);
        // The score and souls texts start at "0".
        survival.soulsGainedText = Label("SoulsGained", survival.hudPopUp.transform, "0");
        survival.scoreText = Label("Score", survival.hudPopUp.transform, "0");
        survival.settingsPop = Settings(canvas.transform);
        survival.soulStonePop = Popup<PopUp>("SoulStonePopup", canvas.transform);
        survival.progressStonePop = Popup<PopUp>("ProgressStonePopup", canvas.transform);
        survival.scoreStonePop = Popup<PopUp>("ScoreStonePopup", canvas.transform);
        survival.buffBar = Popup<PopUp>("BuffBar", canvas.transform);
        // The buffs are in the order progress, score, soul at indexes 0, 1 and 2.
        survival.buffs = new[] { Obj("ProgressBuff", survival.buffBar.transform), Obj("ScoreBuff", survival.buffBar.transform), Obj("SoulBuff", survival.buffBar.transform) };
        survival.loadingObject = Loading(canvas.transform);

        SoulsTextSurvival souls = Label("SoulsTextSurvival", canvas.transform, "0").gameObject.AddComponent<SoulsTextSurvival>();
        // The counter is linked to the manager.
        souls.survivalManager = survival;

        GameOverPopup gameOver = Popup<GameOverPopup>("GameOverPopup", canvas.transform);
        // The game-over popup keeps the manager, and the manager keeps the popup (see below).
        gameOver.survivalManager = survival;
        gameOver.playerShowcase = Obj("PlayerShowcase", gameOver.transform);
        gameOver.dresser = MakeDresser("Showcase", gameOver.playerShowcase.transform, true);
        // The offer wall, review and video panels all start inactive.
        gameOver.offerWallPanel = Obj("OfferWallPanel", gameOver.transform, false);
        gameOver.reviewPanel = Obj("ReviewPanel", gameOver.transform, false);
        gameOver.videoPanel = Obj("VideoPanel", gameOver.transform, false);
        // The button is a child of the inactive video panel, so it is hidden until that panel is
        // activated.
        Add<Button>("DoubleSoulButton", gameOver.videoPanel.transform);
        Label("LastScore", gameOver.transform, "0").gameObject.AddComponent<ScoreText>();
        Label("BestScore", gameOver.transform, "0").gameObject.AddComponent<BestScoreText>();
        survival.gameOverPopUp = gameOver;
    }

    // The fight of the survival and duel scenes: the player, the enemies, combos, input and cooldowns.
    static void Fight(Transform canvas)
    {
        // These objects have no parent, so they sit at the root.
        Add<ComboManager>("ComboManager");
        Add<InputManager>("InputManager");
        // The shake component is added to the camera object, and the player gets it below as
        // cameraShaker.
        ProCamera2DShake shaker = Add<Camera>("Main Camera").gameObject.AddComponent<ProCamera2DShake>();

        // The player's figure sits at the root and is not a showcase.
        Dresser dresser = MakeDresser("Character", null, false);
        CharacterController player = dresser.gameObject.AddComponent<CharacterController>();
        player.anim = dresser.anim;
        player.dresser = dresser;
        player.cameraShaker = shaker;
        player.head = Obj("Head", dresser.transform);
        // Only the head is moved, 1.5 units up; the other points stay at the figure's origin.
        player.head.transform.localPosition = new Vector3(0, 1.5f, 0);
        player.shadow = Obj("Shadow", dresser.transform);
        player.hip = Obj("Hip", dresser.transform);
        // The lightning, block and slow-time effects all start inactive.
        player.lightningEffect = Obj("LightningEffect", dresser.transform, false);
        player.blockEffect = Obj("BlockEffect", dresser.transform, false);
        player.slowTimeEffect = Obj("SlowTimeEffect", dresser.transform, false);
        player.cameraTarget = Obj("CameraTarget", dresser.transform);

        NpcManager npcs = Add<NpcManager>("NpcManager");
        npcs.anchor = Obj("Anchor");
        // The tap hints start inactive under the canvas, each with its text label.
        npcs.tapLeft = Obj("TapLeft", canvas, false);
        Label("Hint", npcs.tapLeft.transform, "Tap left");
        npcs.tapRight = Obj("TapRight", canvas, false);
        Label("Hint", npcs.tapRight.transform, "Tap right");
        // Thug has neither flag, Brute has only isBrute, and Blinker has only isBlinker.
        npcs.thugPrefab = Enemy("Thug", false, false);
        npcs.brutePrefab = Enemy("Brute", false, true);
        npcs.blinkerPrefab = Enemy("Blinker", true, false);

        // There are two timers, with type 0 and type 1.
        for (int type = 0; type < 2; type++)
        {
            CooldownTimer timer = Add<CooldownTimer>("CooldownTimer" + type, canvas);
            timer.type = type;
            timer.fill = Add<Image>("Fill", timer.transform);
            timer.fillSlow = Add<Image>("FillSlow", timer.transform);
        }
    }

    static GameObject Enemy(string name, bool blinker, bool brute)
    {
        Npc npc = Add<Npc>(name);
        npc.isBlinker = blinker;
        npc.isBrute = brute;
        // The skeleton, renderer and audio source sit on the NPC's own object, while its effects
        // are children.
        npc.anim = npc.gameObject.AddComponent<SkeletonAnimation>();
        npc.rend = npc.gameObject.AddComponent<MeshRenderer>();
        npc.audioSource = npc.gameObject.AddComponent<AudioSource>();
        npc.blood = Add<ParticleSystem>("Blood", npc.transform);
        // Two blink particle systems, named Blink0 and Blink1.
        npc.blinkParticles = Many(2, i => Add<ParticleSystem>("Blink" + i, npc.transform));
        npc.rangeMarker = Add<SpriteRenderer>("RangeMarker", npc.transform);
        npc.shadow = Obj("Shadow", npc.transform);
        npc.hip = Obj("Hip", npc.transform);
        // The hit effect starts inactive.
        npc.hitEffect = Obj("HitEffect", npc.transform, false);
        NpcHead head = Add<NpcHead>("Head", npc.transform);
        // The head shares the NPC's skeleton animation.
        head.anim = npc.anim;
        npc.head = head.gameObject;
        // The stored prefab is the object that Engine.Prefab returns for the built NPC.
        return Engine.Prefab(npc.gameObject);
    }
}
