/*
 * Builds the duel scene. It adds the shared scene tools and fight objects, then a DuelManager that
 * gets a PhotonView and is handed to Engine.Prefab under "Photon/DuelManager". It then makes the
 * duel HUD, whose fields are filled with labels, images, name-only sprites and two showcase
 * dressers, most of them parented under the end-game popup. DuelPopups makes the name popup and
 * the search popup, and each one keeps a reference to the other.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static partial class GameStart
{
    // Scene 4: the fight, the duel HUD with its end screen, and the DuelManager prefab that the master
    // client makes on both clients.
    static void Duel()
    {
        GameObject canvas = Obj("Duel");
        SceneTools(canvas.transform);
        Fight(canvas.transform);

        DuelManager manager = Add<DuelManager>("DuelManager");
        // The view is added before the object goes to Engine.Prefab, so the object registered
        // under that path already has it.
        manager.photonView = manager.gameObject.AddComponent<PhotonView>();
        Engine.Prefab(manager.gameObject, "Photon/DuelManager");

        DuelHud hud = Add<DuelHud>("DuelHud", canvas.transform);
        hud.canvasGroup = hud.gameObject.AddComponent<CanvasGroup>();
        // Many(2, ...) makes one label for index 0 and one for index 1, named "Name0" and "Name1";
        // the other pairs below follow the same indexing.
        hud.names = Many(2, i => Label("Name" + i, hud.transform));
        hud.scores = Many(2, i => Label("Score" + i, hud.transform));
        hud.ratings = Many(2, i => Label("Rating" + i, hud.transform));
        hud.multipliers = Many(2, i => Label("Mastery" + i, hud.transform));
        hud.countdownText = Label("Countdown", hud.transform);
        hud.loadingObject = Loading(canvas.transform);

        // The assignment inside the expression stores the popup on the HUD and keeps its transform
        // as the parent for every end-screen object below.
        Transform end = (hud.endgamePopup = Popup<PopUp>("EndGamePopup", canvas.transform)).transform;
        hud.endGameName = Many(2, i => Label("Name" + i, end));
        hud.endGameScore = Many(2, i => Label("Score" + i, end));
        hud.endGameJade = Many(2, i => Label("Jade" + i, end));
        hud.endGameWinOrLose = Label("Result", end);
        hud.endGameRating = Label("Rating", end);
        hud.soulsCollectedText = Label("Souls", end);
        hud.rankContainerImage = Add<Image>("RankContainer", end);
        // The rank arrow starts inactive; the rank container beside it starts active.
        hud.rankArrowImage = Add<Image>("RankArrow", end, false);
        hud.playerScoreContainerImages = Many(2, i => Add<Image>("ScoreContainer" + i, end));
        // Each sprite is an empty Sprite told apart only by its name.
        Func<string, Sprite> sprite = name => new Sprite { name = name };
        hud.rankContainerWin = sprite("rankWin");
        hud.rankContainerLose = sprite("rankLose");
        hud.rankContainerDraw = sprite("rankDraw");
        hud.scoreContainerWin = sprite("scoreWin");
        hud.scoreContainerLose = sprite("scoreLose");
        hud.arrowWin = sprite("arrowWin");
        hud.arrowLose = sprite("arrowLose");
        hud.dressers = Many(2, i => MakeDresser("Showcase" + i, end, true));
        // The animations are read from the dressers in array order, so playerShowcaseAnimations[i]
        // is the animation of dressers[i].
        hud.playerShowcaseAnimations = hud.dressers.Select(d => d.anim).ToArray();
        hud.offerWallPanel = Obj("OfferWallPanel", end, false);
        hud.videoPanel = Obj("VideoPanel", end, false);
        // The button is a child of the inactive video panel, so it stays hidden until that panel
        // is activated.
        Add<Button>("DoubleJadeButton", hud.videoPanel.transform);
    }

    // The main menu's duel popups: the name to fight under, then the search for an opponent.
    static void DuelPopups(Transform canvas)
    {
        MultiplayerInfoPopup search = Popup<MultiplayerInfoPopup>("MultiplayerInfoPopup", canvas);
        search.infoText = Label("Info", search.transform);
        // The loading object is parented to the canvas, not to the search popup, so hiding the
        // popup does not hide it.
        search.loadingObject = Loading(canvas);
        NameSetPopup name = Popup<NameSetPopup>("NameSetPopup", canvas);
        name.nameText = Label("Name", name.transform);
        name.duelPopup = search;
        search.namePopup = name;
    }
}
