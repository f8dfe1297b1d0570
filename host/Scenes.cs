// The scenes the scripts load (MainMenu, BattlefieldScene, WinScene, LossScene), built in code from the game's MonoBehaviours.
using System;
using DuloGames.UI;
using Shared;
using TMPro;
using Trackers;
using UI;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Scenes are built by creating objects and setting fields in code, and the names given here
    /// are what Paths resolves and what gestures and the screen use.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// Objects that open and close (panels, windows, markers); the screen says which are shown.
        /// </summary>
        public static readonly string[] Panels =
        {
            "AvatarSelectWindow", "MatchmakingWindow", "BuyPanel/Panel", "LockIcon", "UnlockIcon", "LockIn",
            "CameraControl", "PauseMenu", "LogPanel/Panel", "ErrorPanel", "NotificationMessagePanel",
            "Matchup/Frames", "AttackLimit/Text", "BlockLimit/Text", "AttackHighlight", "BlockHighlight",
            "Lights/AttackLight", "Lights/BlockLight", "UnitPreview", "UnitPreview/Sell", "UnitPreview/Cost",
        };

        /// <summary>
        /// Registers the four scenes and makes the prefabs; call after Engine.Reset.
        /// </summary>
        public static void Register()
        {
            // Prefabs must exist first because every builder reads them; builders are stored as
            // delegates and run only when their scene loads, as Program does with MainMenu right
            // after this call.
            Prefabs.Create();
            SceneManager.RegisterScene("MainMenu", BuildMainMenu);
            SceneManager.RegisterScene("BattlefieldScene", BuildBattlefield);
            // The win and loss scenes share one builder that differs by a flag.
            SceneManager.RegisterScene("WinScene", () => BuildEndScene(true));
            SceneManager.RegisterScene("LossScene", () => BuildEndScene(false));
        }

        /// <summary>
        /// Each scene gets its own AvatarOptions object over the shared avatar sprites.
        /// </summary>
        private static AvatarImageOptions AvatarOptions(GameObject parent)
        {
            var options = Build.Obj<AvatarImageOptions>("AvatarOptions", parent);
            options.avatars = Prefabs.Avatars;
            return options;
        }

        private static EndGameManager EndGame(GameObject parent, Button startButton)
        {
            // The server details text is a sibling under the same parent, not a child of the
            // manager.
            var endGame = Build.Obj<EndGameManager>("EndGameManager", parent);
            endGame.startGameButton = startButton;
            Build.Set(endGame, "serverDetailsText", Build.Tmp(parent, "ServerDetails"));
            return endGame;
        }

        private static void BuildMainMenu()
        {
            // The network manager is a root object with UnityTransport, and it uses the Player
            // prefab for connecting players.
            var network = Build.Obj<NetworkManager>("NetworkManager");
            network.gameObject.AddComponent<UnityTransport>();
            network.NetworkConfig.PlayerPrefab = Prefabs.Player;

            var canvas = Build.Obj<Canvas>("Canvas").gameObject;
            // Start is built unwired because EndGameManager takes the button as a field first; its
            // listener is then PlayAgain.
            var start = Build.Button(canvas, "Start", "Start", null);
            var endGame = EndGame(canvas, start);
            start.onClick.AddListener(endGame.PlayAgain);
            var nameInput = Build.Obj<InputField>("NameInput", canvas);
            // This fires on end of edit, the event the type gesture raises, and the handler
            // receives the input's own object instead of the typed text.
            nameInput.onEndEdit.AddListener(_ => endGame.SetPlayerName(nameInput.gameObject));
            Build.Button(canvas, "PlaySolo", "Play Solo", endGame.PlaySolo);
            Build.Button(canvas, "Host", "Host", endGame.StartHost);
            Build.Button(canvas, "Join", "Join", endGame.ConnectClient);
            Build.Text(canvas, "PlayersTicker").gameObject.AddComponent<ConnectedPlayersTicker>();
            Build.Text(canvas, "ConnectionState").gameObject.AddComponent<ConnectionStateDisplay>();

            var avatarOptions = AvatarOptions(canvas);
            // The avatar window has a CanvasGroup and UIWindow on one object with AvatarSelect as
            // its child, so the selector counts as off screen while that window is closed.
            var avatarWindow = Build.Obj<CanvasGroup>("AvatarSelectWindow", canvas).gameObject.AddComponent<UIWindow>();
            var avatarSelect = Build.Obj<AvatarSelect>("AvatarSelect", avatarWindow.gameObject);
            Build.Set(avatarSelect, "avatarImageOptions", avatarOptions);
            Build.Set(avatarSelect, "AvatarSelectionOptionPrefab", Prefabs.AvatarOption);
            // The player icon has its own image and holds a reference to the avatar window.
            var icon = Build.Obj<PlayerIconPreview>("PlayerIcon", canvas);
            Build.Set(icon, "avatarImageOptions", avatarOptions);
            icon.avatarImage = icon.gameObject.AddComponent<Image>();
            icon.AvatarSelectWindow = avatarWindow;

            // UIWindow and MatchmakingWindow share one object, and its window field points at that
            // same UIWindow.
            var matchmakingWindow = Build.Obj<CanvasGroup>("MatchmakingWindow", canvas).gameObject.AddComponent<UIWindow>();
            var matchmaking = matchmakingWindow.gameObject.AddComponent<MatchmakingWindow>();
            Build.Set(matchmaking, "window", matchmakingWindow);
            Build.Set(matchmaking, "stateText", Build.Tmp(matchmakingWindow.gameObject, "State"));
            // Cancel and StartNow live inside the window, while the Matchmaking button that calls
            // Open sits on the canvas.
            Build.Set(matchmaking, "cancelButton",
                Build.Button(matchmakingWindow.gameObject, "Cancel", "Cancel", matchmaking.CancelMatchmaking));
            Build.Set(matchmaking, "startNowButton",
                Build.Button(matchmakingWindow.gameObject, "StartNow", "Start now", matchmaking.StartWithAutoFill));
            Build.Button(canvas, "Matchmaking", "Matchmaking", matchmaking.Open);

            var settings = Build.Obj<SettingsManager>("Settings", canvas);
            settings.mixer = ScriptableObject.CreateInstance<AudioMixer>();
            var sliderNames = new[] { "Master", "Music", "Sfx" };
            var channels = (SettingsManager.VolumeChannel[])Enum.GetValues(typeof(SettingsManager.VolumeChannel));
            // One slider is made for each VolumeChannel value; the first three are named Master,
            // Music and Sfx, later values take their enum names, and "slide Master 0.5" reaches
            // the first.
            for (var i = 0; i < channels.Length; i++)
            {
                var slider = Build.Obj<Slider>(i < sliderNames.Length ? sliderNames[i] : channels[i].ToString(), settings.gameObject);
                slider.gameObject.AddComponent<VolumeSlider>().volumeChannel = channels[i];
            }

            // Each select field's onChange goes to the handler component on the same object.
            var resolution = Build.Obj<UISelectField>("Resolution", settings.gameObject);
            var resolutionSelect = resolution.gameObject.AddComponent<UIResolutionSelect>();
            resolution.onChange.AddListener(resolutionSelect.ResolutionSelected);
            var mode = Build.Obj<UISelectField>("WindowMode", settings.gameObject);
            var modeSelect = mode.gameObject.AddComponent<UIFullscreenModeSelect>();
            mode.onChange.AddListener(modeSelect.ModeSelected);
            // Here the PauseMenu object is named Menu, and the Quit button calls its QuitGame.
            var pauseMenu = Build.Obj<PauseMenu>("Menu", canvas);
            Build.Button(canvas, "Quit", "Quit", pauseMenu.QuitGame);
        }

        private static void BuildEndScene(bool won)
        {
            // The canvas name tells the two end scenes apart.
            var canvas = Build.Obj<Canvas>(won ? "WinCanvas" : "LossCanvas").gameObject;
            if (won)
            {
                Build.Text(canvas, "WinText", "You won!");
            }
            else
            {
                // The loss scene uses TextMeshPro and gives LossText its own text component, while
                // the win text is a fixed plain Text.
                var text = Build.Tmp(canvas, "LossText");
                text.gameObject.AddComponent<LossText>().text = text;
            }

            // The button is built unwired, then given PlayAgain on a new EndGameManager that also
            // receives this button.
            var playAgain = Build.Button(canvas, "PlayAgain", "Play again", null);
            playAgain.onClick.AddListener(EndGame(canvas, playAgain).PlayAgain);
        }

        private static void BuildBattlefield()
        {
            // HUD is the canvas for the overlays, while boards and managers are root objects.
            var hud = Build.Obj<Canvas>("HUD").gameObject;

            var cameraObj = Build.Obj("MainCamera");
            // The tag lets lookups by the MainCamera tag find this camera.
            cameraObj.tag = "MainCamera";
            cameraObj.AddComponent<Camera>();
            var mainCamera = cameraObj.AddComponent<MainCamera>();
            cameraObj.AddComponent<DragStateManager>();
            // The camera sits at (20, 250, -120), pitched 50 degrees about X, and the starting
            // fields receive the same pose.
            cameraObj.transform.SetPositionAndRotation(new Vector3(20, 250, -120), Quaternion.Euler(50, 0, 0));
            Build.Set(mainCamera, "startingPosition", cameraObj.transform.position);
            Build.Set(mainCamera, "startingRotation", new Vector3(50, 0, 0));
            // The pause menu starts hidden under the HUD, and its Quit button calls QuitGame.
            mainCamera.pauseMenu = Build.Obj("PauseMenu", hud, false);
            var pause = mainCamera.pauseMenu.AddComponent<PauseMenu>();
            Build.Button(mainCamera.pauseMenu, "Quit", "Quit", pause.QuitGame);

            // The market takes the offer prefab, Blank as its combinable highlight, the stats
            // prefab and the shared model database.
            var market = Build.Obj<MarketManager>("Market");
            market.slotPrefab = Prefabs.MarketSlot;
            market.unitCombinableHighlight = Prefabs.Blank;
            market.buyableUnitStatsPrefab = Prefabs.UnitStats;
            Build.Set(market, "unitModelDatabase", Prefabs.UnitModels);

            var buyPanel = Build.Obj<BuyPanel>("BuyPanel", hud);
            buyPanel.panel = Build.Obj("Panel", buyPanel.gameObject);
            // The refresh button gets Icon, Frame, Cost/Text and FreeRerolls/Text children before
            // RefreshButton is added.
            var refresh = Build.Button(buyPanel.panel, "Refresh", "Refresh", buyPanel.redraw).gameObject;
            Build.Obj("Icon", refresh);
            Build.Obj("Frame", refresh);
            Build.Text(Build.Obj("Cost", refresh), "Text");
            Build.Text(Build.Obj("FreeRerolls", refresh), "Text");
            refresh.AddComponent<RefreshButton>();
            Build.Button(buyPanel.panel, "BuyExp", "Buy Exp", buyPanel.buyExp);
            // LockIcon starts shown and UnlockIcon hidden, and both names are in Panels, so the
            // screen reports which one is showing.
            var lockButton = Build.Button(buyPanel.panel, "Lock", "Lock", buyPanel.toggleMarketLocked).gameObject;
            var lockUnlock = lockButton.AddComponent<LockUnlockButton>();
            lockUnlock.lockIcon = Build.Obj("LockIcon", lockButton);
            lockUnlock.unlockIcon = Build.Obj("UnlockIcon", lockButton, false);

            var hand = Build.Obj<HandManager>("Hand");
            hand.slotPrefab = Prefabs.HandSlot;
            hand.dragPanelPrefab = Prefabs.HandCard;
            hand.unitStatsPrefab = Prefabs.UnitStats;
            hand.levelUpFxPrefab = Prefabs.Blank;
            Build.Set(hand, "unitModelDatabase", Prefabs.UnitModels);
            // The hand sits at (-40, 0, -60) in world space.
            hand.transform.position = new Vector3(-40, 0, -60);

            var combatFx = Build.Obj<CombatFx>("CombatFx");
            // Fx indexes 0 to 3 are curse, buff, fireball and lightning, matching the order in
            // which Prefabs builds them.
            combatFx.curseFxPrefab = Prefabs.Fx[0];
            combatFx.buffFxPrefab = Prefabs.Fx[1];
            combatFx.fireballFxPrefab = Prefabs.Fx[2];
            combatFx.lightningStrikeFxPrefab = Prefabs.Fx[3];

            // The attack board: own attackers on rows 0-4, the opponent's blockers on rows 5-9 of the same grid.
            var attackLanes = Board("AttackLanes", new Vector3(-20, 0, 0));
            // Only the player's own managers get a limit text and a highlight; the opponent
            // managers below pass null for both.
            var attackers = Lanes<AttackerLaneManager>(attackLanes, combatFx, Limit(hud, "AttackLimit"), "AttackHighlight");
            attackers.attackerSlotPrefab = Prefabs.LaneSlot;
            // The reward manager shares the attack board object, and only it gets the reward
            // effect prefab.
            var rewards = attackLanes.AddComponent<RewardManager>();
            Rewards(rewards, "AttackRewards");
            rewards.rewardTextPrefab = Prefabs.FloatingText;
            rewards.rewardFxPrefab = Prefabs.RewardFx;
            // OpponentBlockers is a separate root object at the same position as AttackLanes;
            // Paths finds boards by manager type, so the key OpponentBlockers reaches it.
            var opponentBlockers = Lanes<OpponentDefendersManager>(Board("OpponentBlockers", new Vector3(-20, 0, 0)), combatFx, null, null);
            opponentBlockers.opponentSlotPrefab = Prefabs.OpponentSlot;

            // The block board: own blockers on rows 0-4 and the invading attackers on rows 5-9, on one object.
            var blockLanes = Board("BlockLanes", new Vector3(40, 0, 0));
            // DefenderLaneManager and InvadersManager share BlockLanes, so "BlockLanes/..." and
            // "Invaders/..." paths resolve through two managers on one object.
            var defenders = Lanes<DefenderLaneManager>(blockLanes, combatFx, Limit(hud, "BlockLimit"), "BlockHighlight");
            defenders.defenderSlotPrefab = Prefabs.LaneSlot;
            Lanes<InvadersManager>(blockLanes, combatFx, null, null).opponentSlotPrefab = Prefabs.OpponentSlot;
            // Defense rewards live on the block board, with the floating text but no effect
            // prefab.
            var defenseRewards = blockLanes.AddComponent<DefenseRewardManager>();
            Rewards(defenseRewards, "DefenseRewards");
            defenseRewards.rewardTextPrefab = Prefabs.FloatingText;

            // HealthBars is its own root canvas holding the health bar prefab.
            var healthBars = Build.Obj<Canvas>("HealthBars").gameObject.AddComponent<HealthBarsUI>();
            Build.Set(healthBars, "healthBarPrefab", Prefabs.HealthBar);

            BuildHud(hud, mainCamera);
            // The level-up listener gets its own AudioSource plus references to the hand and the
            // two own lane managers.
            var levelUp = Build.Obj<LevelUpListener>("LevelUpListener");
            Build.Set(levelUp, "audioSource", levelUp.gameObject.AddComponent<AudioSource>());
            Build.Set(levelUp, "handManager", hand);
            Build.Set(levelUp, "attackerLaneManager", attackers);
            Build.Set(levelUp, "defenderLaneManager", defenders);

            // AttackLight starts on and BlockLight off, and Panels lists both so the screen shows
            // which one is lit.
            var lights = Build.Obj<DynamicLightManager>("Lights").gameObject;
            Build.Obj("AttackLight", lights);
            Build.Obj("BlockLight", lights, false);

            // Last, so every listener has subscribed (Start runs in creation order) before the game starts.
            Build.Obj<GameManager>("GameManager").aiPlayerPrefab = Prefabs.Bot;
        }

        private static void BuildHud(GameObject hud, MainCamera mainCamera)
        {
            // The time bar gets a Fill image and a TextMeshPro percentage text.
            var timeBar = Build.Obj<TimeTrackerBar>("TimeBar", hud);
            timeBar.loadingBar = Build.Image(timeBar.gameObject, "Fill");
            timeBar.textPercent = Build.Tmp(timeBar.gameObject, "Text");
            // The Amount text exists before GoldTracker is added to its parent.
            var gold = Build.Obj("Gold", hud);
            Build.Text(gold, "Amount");
            gold.AddComponent<GoldTracker>();
            // Experience uses plain Text for its level and extra lines, unlike the time bar.
            var exp = Build.Obj<ExperienceTracker>("Experience", hud);
            exp.loadingBar = Build.Image(exp.gameObject, "Bar");
            exp.textPercent = Build.Text(exp.gameObject, "Level");
            exp.textExtra = Build.Text(exp.gameObject, "Extra");
            // Lock in calls the camera's lockInTurn, while CameraControl has no listener of its
            // own and carries a CameraControlButton component.
            Build.Button(hud, "LockIn", "Lock in", mainCamera.lockInTurn).gameObject.AddComponent<LockInButton>();
            Build.Button(hud, "CameraControl", "Camera", null).gameObject.AddComponent<CameraControlButton>();
            Build.Obj<SellPanel>("SellPanel", hud);

            var avatarOptions = AvatarOptions(hud);
            // The players panel gets the row prefab and this HUD's avatar options.
            var players = Build.Obj<PlayersStateManager>("Players", hud);
            Build.Set(players, "displayPrefab", Prefabs.PlayerStat);
            Build.Set(players, "avatarImageOptions", avatarOptions);

            var matchup = Build.Obj<MatchupPanel>("Matchup", hud);
            matchup.AvatarImageOptions = avatarOptions;
            // The matchup frames start hidden with the You and Opponent frames beneath, and
            // "Matchup/Frames" is in Panels.
            matchup.matchupFrames = Build.Obj("Frames", matchup.gameObject, false);
            matchup.playerPanel = Frame(matchup.matchupFrames, "You");
            matchup.opponentPanel = Frame(matchup.matchupFrames, "Opponent");
            var factions = Build.Obj<FactionDisplay>("Factions", hud);
            Build.Set(factions, "text", factions.gameObject.AddComponent<TextMeshProUGUI>());

            // UnitPreview is a CanvasGroup object listed in Panels, and the preview panel receives
            // that group as its canvasGroup.
            var preview = Build.Obj<CanvasGroup>("UnitPreview", hud).gameObject;
            var previewPanel = preview.AddComponent<UnitPreviewPanel>();
            var tierIcons = new Image[5];
            // With i = 0 the first image is named Tier1 and uses TierIcons[0], and so on up to
            // Tier5.
            for (var i = 0; i < tierIcons.Length; i++)
            {
                tierIcons[i] = Build.Image(preview, "Tier" + (i + 1), Prefabs.TierIcons[i]);
            }

            var levels = Build.Obj("Levels", preview);
            // Level1 to Level3 each hold a Pip child, and only Level1's pip starts active.
            for (var i = 1; i <= 3; i++)
            {
                Build.Obj("Pip", Build.Obj("Level" + i, levels), i == 1);
            }

            var cost = Build.Obj("Cost", preview);
            Build.Set(previewPanel, "tierIcons", tierIcons);
            Build.Set(previewPanel, "txtName", Build.Text(preview, "Name"));
            Build.Set(previewPanel, "txtStats", Build.Text(preview, "Stats"));
            Build.Set(previewPanel, "unitModelContainer", Build.Obj("Model", preview).transform);
            // The Sell button calls sellSelectedUnit and is also stored as the panel's sellButton;
            // "UnitPreview/Sell" and "UnitPreview/Cost" appear in Panels.
            Build.Set(previewPanel, "sellButton", Build.Button(preview, "Sell", "Sell", previewPanel.sellSelectedUnit).gameObject);
            Build.Set(previewPanel, "cost", cost);
            Build.Set(previewPanel, "costText", Build.Text(cost, "Text"));
            Build.Set(previewPanel, "levels", levels);
            Build.Set(previewPanel, "canvasGroup", preview.GetComponent<CanvasGroup>());
            Build.Set(previewPanel, "unitModelDatabase", Prefabs.UnitModels);

            var log = Build.Obj<LogPanel>("LogPanel", hud);
            // The log's Panel child starts hidden, and the LogToggle button on the HUD calls
            // togglePanel.
            log.panel = Build.Obj("Panel", log.gameObject, false);
            Build.Button(hud, "LogToggle", "Log", log.togglePanel);

            // ErrorPanel starts active with a MessageText child, and the handler sits on a
            // separate ErrorMessages object that reaches the panel through its field.
            var errorPanel = Build.Obj("ErrorPanel", hud);
            Build.Text(errorPanel, "MessageText");
            Build.Set(Build.Obj<ErrorMessageHandler>("ErrorMessages", hud), "panel", errorPanel);

            var notifications = Build.Obj("Notifications", hud);
            // The panel's Background, its Header with Icon, Frame and Title, and its Body all
            // exist before NotificationMessageHandler is added to their parent.
            var panel = Build.Obj("NotificationMessagePanel", notifications);
            Build.Obj("Background", panel);
            var header = Build.Obj("Header", panel);
            Build.Obj("Icon", header);
            Build.Obj("Frame", header);
            Build.Text(header, "Title");
            Build.Text(panel, "Body");
            notifications.AddComponent<NotificationMessageHandler>();
        }

        /// <summary>
        /// Each matchup frame has a Name text and an Avatar image as children.
        /// </summary>
        private static MatchupFrame Frame(GameObject parent, string name)
        {
            var frame = Build.Obj<MatchupFrame>(name, parent);
            frame.playerText = Build.Text(frame.gameObject, "Name");
            frame.playerImage = Build.Image(frame.gameObject, "Avatar");
            return frame;
        }

        /// <summary>
        /// A board is a root object with a Grid of 10 by 10 by 10 cells and a BattlefieldGrid, and
        /// the lane managers are added to it afterwards.
        /// </summary>
        private static GameObject Board(string name, Vector3 position)
        {
            var board = Build.Obj(name);
            board.transform.position = position;
            board.AddComponent<Grid>().cellSize = new Vector3(10, 10, 10);
            board.AddComponent<BattlefieldGrid>();
            return board;
        }

        /// <summary>
        /// The TextMeshPro child is named Text, which gives the "AttackLimit/Text" and
        /// "BlockLimit/Text" paths listed in Panels.
        /// </summary>
        private static BattlefieldUnitLimitText Limit(GameObject hud, string name)
        {
            var limit = Build.Obj<BattlefieldUnitLimitText>(name, hud);
            Build.Set(limit, "text", Build.Tmp(limit.gameObject, "Text"));
            return limit;
        }

        /// <summary>
        /// Every lane manager gets the same container, stats, floating text and model prefabs,
        /// Blank as its level-up effect, and the shared CombatFx.
        /// </summary>
        private static T Lanes<T>(GameObject board, CombatFx combatFx, BattlefieldUnitLimitText limit, string highlight)
            where T : LaneManager
        {
            var lanes = board.AddComponent<T>();
            lanes.unitContainerPrefab = Prefabs.UnitContainer;
            lanes.unitStatsPrefab = Prefabs.UnitStats;
            lanes.damageTextPrefab = Prefabs.FloatingText;
            lanes.levelUpFxPrefab = Prefabs.Blank;
            lanes.combatFx = combatFx;
            Build.Set(lanes, "unitModelDatabase", Prefabs.UnitModels);
            Build.Set(lanes, "unitLimitText", limit);
            // The highlight is a new inactive root object named after the argument, such as
            // AttackHighlight; a null argument makes no object and leaves the field null.
            Build.Set(lanes, "highlightObject", highlight == null ? null : Build.Obj(highlight, null, false));
            return lanes;
        }

        /// <summary>
        /// The container is a new root object named by containerName, and both reward managers
        /// share the same chest prefab array.
        /// </summary>
        private static void Rewards(Managers.BaseRewardManager rewards, string containerName)
        {
            Build.Set(rewards, "rewardContainer", Build.Obj(containerName).transform);
            Build.Set(rewards, "chestPrefabs", Prefabs.Chests);
            rewards.rewardSlotPrefab = Prefabs.RewardSlot;
        }
    }
}
