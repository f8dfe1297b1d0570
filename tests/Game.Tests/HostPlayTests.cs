/*
 * HostGame drives the host's Unity scenes the way a player would. Start resets the test game,
 * registers the scenes and loads the main menu. Gesture runs one text gesture and then steps a
 * frame. Readers such as Text, Cards, Board, Shown and Line parse the dump that ScreenText.Render
 * returns. HostPlayTests plays solo games through these gestures and mixes in direct PlayerState
 * and GameState calls (Offer, SetGold, AddGold, takeDamage, skipToNextPhase) to reach exact
 * states. PlaySolo and LockIn end with TestGame.Hold. Most tests finish by requiring
 * TestGame.Problems to be empty, and one expects a single specific entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Host;
using model;
using Shared;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Game.Tests.HostGame;

namespace Game.Tests
{
    /// <summary>
    /// The host's scenes driven by gestures as a player would, read back from the screen text.
    /// </summary>
    public static class HostGame
    {
        /// <summary>
        /// A fresh start at the main menu (freshPrefs: without the saved settings of earlier runs).
        /// </summary>
        public static void Start(bool freshPrefs = false)
        {
            // The test game is reset before anything loads, and deleting the saved preferences
            // file makes the menu start without an earlier run's settings.
            TestGame.Reset();
            if (freshPrefs)
            {
                File.Delete(PlayerPrefs.FilePath);
            }

            Scenes.Register();
            SceneManager.LoadScene("MainMenu");
            // Two frames of 1/60 s run after the scene load, before anything reads the menu.
            Engine.Step(1f / 60);
            Engine.Step(1f / 60);
        }

        /// <summary>
        /// Runs one gesture and then a frame, as the program does; a line the host answers with "error:" fails the test.
        /// </summary>
        public static string Gesture(string line)
        {
            // The output is the gesture's own reply. The frame that follows lets the scene react
            // before the caller reads the screen, and the error check applies only to that reply.
            var output = Gestures.Run(line);
            Engine.Step(1f / 60);
            Assert.DoesNotContain("error:", output);
            return output;
        }

        public static string Showing => ScreenText.Render();

        /// <summary>
        /// The text shown at a path ("Amount", "TimeBar/Text"), or null when it is not on screen.
        /// </summary>
        public static string Text(string path)
        {
            // Screen entries have the form "  path: value". Skipping two spaces, the path and ": "
            // is path.Length + 4 characters, so "  Amount: 5" yields "5". A path that is not on
            // screen gives null.
            var line = Showing.Split('\n').FirstOrDefault(l => l.StartsWith("  " + path + ": "));
            return line?.Substring(path.Length + 4).TrimEnd();
        }

        /// <summary>
        /// Throws rather than returning a value when Amount is not shown, because int.Parse rejects
        /// null.
        /// </summary>
        public static int Gold => int.Parse(Text("Amount"));

        /// <summary>
        /// The "shown: " line lists the active panels separated by ", ", and Substring(7) drops
        /// that prefix. Line throws when no line starts with the prefix.
        /// </summary>
        public static bool Shown(string panel) => Line("shown: ").Substring(7).Split(", ").Contains(panel);

        public static string Line(string prefix) => Showing.Split('\n').First(l => l.StartsWith(prefix));

        /// <summary>
        /// The cards of "market" or "hand" as the screen lists them ("Squire L1 tier 1", "-").
        /// </summary>
        public static List<string> Cards(string title)
        {
            var screen = Showing;
            // Finds the section header "title (" at the start of a line. Searching for the
            // preceding newline keeps it from matching the title in the middle of another line.
            var start = screen.IndexOf("\n" + title + " (", StringComparison.Ordinal);
            var section = screen.Substring(start + 1).Split('\n').First(l => l.StartsWith(title + " ("));
            // Market cards sit on the indented lines after the header, up to the first unindented
            // line. Hand cards sit on the header line itself, after its first colon.
            var rest = title == "market"
                ? screen.Substring(start + 1).Split('\n').Skip(1).TakeWhile(l => l.StartsWith("  ")).ToList()
                : new List<string> { section.Substring(section.IndexOf(':') + 1) };
            // Splits on "N: " index labels found at the start or after two spaces, then drops the
            // empty pieces. For example, "0: Squire L1 tier 1  1: -" becomes ["Squire L1 tier 1",
            // "-"].
            return rest.SelectMany(l => Regex.Split(l.Trim(), @"(?:^|\s{2})\d+: ")).Where(c => c.Length > 0).ToList();
        }

        /// <summary>
        /// The rows a board lists ("AttackLanes": four lines of "Type L1 hp 100% | - | ...").
        /// </summary>
        public static string Board(string key)
        {
            // Takes the four lines that follow the board's "key (" header. If there is no such
            // header the result is empty.
            var lines = Showing.Split('\n').SkipWhile(l => !l.StartsWith(key + " (")).Skip(1).Take(4);
            return string.Join("\n", lines);
        }

        public static void PlaySolo()
        {
            Start();
            Gesture("click PlaySolo");
            Gesture("wait 0.5");
            TestGame.Hold();
        }

        /// <summary>
        /// The lock-in button, then frames until the phase ticker has moved on. The button is hidden during
        /// playback, whose end is its timer's: skipped to here as the timer would end it.
        /// </summary>
        public static void LockIn()
        {
            // The lock-in button is hidden in playback, so the phase is skipped directly instead.
            if (Shown("LockIn"))
            {
                Gesture("click LockIn");
            }
            else
            {
                GameState.Instance.skipToNextPhase();
            }

            // 0.6 s of frames lets the phase ticker move on before the caller reads the new phase.
            Gesture("wait 0.6");
            TestGame.Hold();
        }

        public static PlayerState Me => LocalGameManager.Instance.PlayerState;
    }

    /// <summary>
    /// What a player does in the game, one test each, played through the host's scenes.
    /// </summary>
    public class HostPlayTests
    {
        [Fact]
        public void PlaySoloStartsABattleWithSevenNamedBots()
        {
            Start();
            Gesture("click PlaySolo");
            Gesture("wait 0.5");
            var screen = Showing;
            Assert.StartsWith("== screen: BattlefieldScene", screen);
            // Captures the name from each player row that still shows life 40 and level 1; eight
            // such rows mean every player starts alike.
            var rows = Regex.Matches(screen, @"^  \d: (\S*)  life 40  level 1", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToList();
            Assert.Equal(8, rows.Count);
            Assert.Contains("(you)", screen);
            // Ignoring the first row, names of one character or less, and "Player", seven distinct
            // bot names must remain.
            Assert.Equal(7, rows.Skip(1).Where(n => n.Length > 1 && n != "Player").Distinct().Count());
            Assert.Equal(5, Cards("market").Count(c => c != "-"));
            Assert.Equal(5, Gold);
            var timer = Text("TimeBar/Text");
            Assert.Matches(@"^Buy Phase: \d seconds left$", timer);
            Gesture("wait 1.1");
            // The timer text reads "Buy Phase: N seconds left", so word 2 is N. After 1.1 s it
            // must have dropped by exactly one.
            Assert.Equal(int.Parse(timer.Split(' ')[2]) - 1, int.Parse(Text("TimeBar/Text").Split(' ')[2]));
            Assert.Empty(TestGame.Problems);
        }

        [Fact]
        public void TheChosenNameAndAvatarShowInThePlayerList()
        {
            Start();
            (GameConfig.playerName, GameConfig.avatarIx) = ("Player", 0);
            // The row below is expected to show "Bartholome", ten characters of the first entry,
            // while the later "X" does not appear.
            Gesture("type NameInput Bartholomew the Bold");
            Gesture("type NameInput X");
            Gesture("click PlayerIcon");
            Assert.True(Shown("AvatarSelectWindow"));
            Gesture("click AvatarSelect/3");
            // Only the chosen avatar's highlight is active.
            Assert.True(Paths.Find("AvatarSelect/3/Highlight").activeSelf);
            Assert.False(Paths.Find("AvatarSelect/0/Highlight").activeSelf);
            Assert.Contains("PlayerIcon=Avatar3", Line("images: "));

            Gesture("click PlaySolo");
            Gesture("wait 0.5");
            Assert.Matches(@"^  0: Bartholome  life 40  level 1  avatar Avatar3 \(you\)", Line("  0: "));
            // GameConfig's name and avatar are static, so the following line restores them for the
            // tests that run after this one.
            Assert.Empty(TestGame.Problems);
            (GameConfig.playerName, GameConfig.avatarIx) = ("Player", 0);
        }

        [Fact]
        public void MarketBuysRefreshesLocksAndRefusesWithoutGold()
        {
            PlaySolo();
            var offer = Cards("market")[0];
            // A market card reads like "Squire L1 tier 1", so the last word is the price paid.
            var tier = int.Parse(offer.Split(' ').Last());
            Gesture("doubleclick Market/0");
            Assert.Equal(offer.Substring(0, offer.IndexOf(" tier")), Cards("hand")[0]);
            Assert.Equal(5 - tier, Gold);

            // Brings gold to exactly 2, which covers one paid refresh and leaves 0, so the buy and
            // the experience purchase that follow are refused.
            Me.AddGold(2 - Gold);
            var before = Cards("market");
            Gesture("click Refresh");
            Assert.Equal(0, Gold);
            Assert.Equal(5, Cards("market").Count);
            Assert.NotEqual(before, Cards("market"));
            Gesture("doubleclick Market/0");
            Assert.Equal("Not enough gold to buy unit", Text("MessageText"));
            Gesture("click BuyExp");
            Assert.Equal("Not enough gold to buy exp", Text("MessageText"));

            Gesture("click Lock");
            Assert.True(Shown("UnlockIcon"));
            var locked = Cards("market");
            // Four lock-ins walk through Attack, Block, Combat and back to Buy, where the locked
            // offers must still be shown.
            for (var i = 0; i < 4; i++)
            {
                LockIn();
            }

            Assert.StartsWith("Buy Phase", Text("TimeBar/Text"));
            Assert.Equal(locked, Cards("market"));
            Assert.Empty(TestGame.Problems);
        }

        [Fact]
        public void UnitsMoveFromHandToAnAttackLaneAndBack()
        {
            PlaySolo();
            Gesture("doubleclick Market/0");
            LockIn();
            var unit = Cards("hand")[0];
            Gesture("drag Hand/0 AttackLanes/1/4");
            Assert.Equal("-", Cards("hand")[0]);
            Assert.StartsWith(unit, Board("AttackLanes").Split('\n')[1].Split(" | ")[4]);
            // One unit is now counted against the shown limit of three.
            Assert.Equal("1/3", Text("AttackLimit/Text"));

            Gesture("doubleclick AttackLanes/1/4");
            Assert.Equal(unit, Cards("hand")[0]);
            Assert.DoesNotContain(unit, Board("AttackLanes"));
            Assert.Empty(TestGame.Problems);
        }

        [Fact]
        public void TheAttackRewardShowsGreenOnceTheLanesWouldTakeIt()
        {
            PlaySolo();
            Gesture("doubleclick Market/0");
            LockIn();
            // The reward label is found by name among the AttackRewards texts and held on to, so
            // later reads see its live colour.
            var health = GameObject.Find("AttackRewards").GetComponentsInChildren<TMPro.TMP_Text>().Single(t => t.name == "HealthAmount");
            Assert.Equal(Me.Rewards().Single().Health.ToString(), health.text);
            Assert.Equal(Color.red, health.color);

            Gesture("drag Hand/0 AttackLanes/0/0");
            Gesture("wait 0.1");
            // After one unit is dragged in and a short wait, the label turns from red to green.
            Assert.Equal(Color.green, health.color);
            Assert.Empty(TestGame.Problems);
        }

        [Fact]
        public void AClickedUnitShowsItsStatsAndSellsForItsPrice()
        {
            PlaySolo();
            // The second offer's click leaves it in the preview; a drag no slot takes in the buy phase
            // leaves the first card clickable.
            TestGame.Offer(Me, TestGame.Unit(UnitType.Scout), TestGame.Unit(UnitType.Militia));
            Gesture("wait 0.1");
            Gesture("doubleclick Market/0");
            Gesture("doubleclick Market/0");
            // The first word of a hand card is the unit type, which the preview name and faction
            // list are checked against.
            var unit = Cards("hand")[0].Split(' ')[0];
            Gesture("drag Hand/0 AttackLanes/0/0");
            Gesture("click Hand/0");
            Assert.True(Shown("UnitPreview") && Shown("UnitPreview/Sell"));
            Assert.Equal(unit, Text("UnitPreview/Name"));
            Assert.Contains("Factions: " + string.Join(", ", UnitDatabase.Instance.GetByType(Enum.Parse<UnitType>(unit)).factions), Text("Stats"));
            var price = int.Parse(Text("UnitPreview/Cost/Text"));
            var gold = Gold;

            Gesture("click Sell");
            // Selling pays the price the preview showed. It empties hand slot 0 and leaves the
            // Militia in slot 1, and the preview closes.
            Assert.Equal(gold + price, Gold);
            Assert.Equal(new[] { "-", "Militia L1" }, Cards("hand").Take(2));
            Assert.False(Shown("UnitPreview"));
            Assert.Empty(TestGame.Problems);
        }

        [Fact]
        public void ThreeAlikeCombineIntoOneUnitALevelHigher()
        {
            PlaySolo();
            TestGame.Offer(Me, TestGame.Unit(UnitType.Slinger), TestGame.Unit(UnitType.Slinger), TestGame.Unit(UnitType.Slinger));
            // The market draws one offer a frame, so each gesture waits for the whole market.
            Gesture("wait 0.1");
            // Each buy waits for the market to redraw its offers, so Market/0 is the next slinger
            // every time.
            for (var i = 0; i < 3; i++)
            {
                Gesture("doubleclick Market/0");
                Gesture("wait 0.1");
            }

            // Exactly one non-empty hand card remains, the combined unit, marked as levelled up.
            Assert.Equal("Slinger L2 levelled-up", Assert.Single(Cards("hand"), c => c != "-"));
            Assert.Equal(5 - 3, Gold);
            Assert.Empty(TestGame.Problems);
        }

        [Fact]
        public void LockInWalksTheRoundAndTheHudFollows()
        {
            PlaySolo();
            // Setting 23 gold makes the income of one round 23 + 5 + 2, since 23 holds two full
            // tens.
            Me.AddGold(23 - Gold);
            Assert.Equal("1", Text("Experience/Level"));
            foreach (var phase in new[] { "Attack Phase", "Block Phase", "Combat Phase", "Buy Phase" })
            {
                LockIn();
                Assert.StartsWith(phase + ": ", Text("TimeBar/Text"));
            }

            Assert.Equal(23 + 5 + 2, Gold);
            // One full round adds enough experience to show level 2.
            Assert.Equal("2", Text("Experience/Level"));
            Assert.Empty(TestGame.Problems);
        }

        [Fact]
        public void CombatReplaysOnTheBoardsAndEndsWithASummary()
        {
            PlaySolo();
            // Two Reapers: strong enough to beat any first-round blocker and take the chest; a Squire to block.
            TestGame.SetGold(Me, 11);
            TestGame.Offer(Me, TestGame.Unit(UnitType.Reaper), TestGame.Unit(UnitType.Reaper), TestGame.Unit(UnitType.Squire));
            Gesture("wait 0.1");
            Gesture("doubleclick Market/0");
            Gesture("doubleclick Market/0");
            Gesture("doubleclick Market/0");
            LockIn();
            Gesture("drag Hand/0 AttackLanes/0/0");
            Gesture("drag Hand/1 AttackLanes/1/0");
            // The opponent blocks lane 0 (its lane 3 faces it) with one of its units, and a Reaper
            // comes down this player's unguarded lanes.
            var opponent = Me.OpponentState.RealState;
            // The opponent's AI is cleared before the test places its block unit and its Reaper.
            opponent.AI = null;
            opponent.TrySendUnitToLane(opponent.OwnedUnits().First(), BattlefieldState.Type.Block, 3, 0);
            TestGame.SetGold(opponent, 5);
            var reaper = TestGame.Offer(opponent, TestGame.Unit(UnitType.Reaper))[0];
            opponent.TryBuyingUnitToBattlefield(reaper, BattlefieldState.Type.Attack, 3, 4);
            LockIn();
            Gesture("drag Hand/2 BlockLanes/0/0");
            LockIn();
            var replay = "";
            // Forty frames of 0.25 s give 10 s of replay; every screen is concatenated so the
            // patterns below can appear at any moment.
            for (var i = 0; i < 40; i++)
            {
                replay += Showing;
                Gesture("wait 0.25");
            }

            // The checks look for unit labels with health, floating damage numbers on units, and
            // the chest's "gained" text.
            Assert.Matches(@"L\d tier \d hp \d+%", replay);
            Assert.Matches(@"UnitContainer\(Clone\)/\w+\(Clone\)/FloatingText\(Clone\)/Text: \d+\r?\n", replay);
            Assert.Matches(@"Chest\(Clone\)/FloatingText\(Clone\)/Text: .* gained\r?\n", replay);
            // Each Reaper ends its walk on the cell its last move reached; the block board shows the opponent's
            // lanes and rows mirrored (its lane x is this player's lane 3 - x, its row y is row 9 - y).
            var walks = new[] { ("AttackLanes", Me.LastAttackCombatResult, false), ("BlockLanes", Me.LastBlockCombatResult, true) };
            foreach (var (board, result, mirrored) in walks)
            {
                var grid = GameObject.Find(board).GetComponent<BattlefieldGrid>();
                foreach (var model in GameObject.Find(board).GetComponentsInChildren<UnitController>().Where(m => m.name.StartsWith("Reaper")))
                {
                    var unit = model.GetComponentInParent<UnitData>().unit;
                    // The unit's final move in the combat result gives the cell where its model
                    // must stand.
                    var to = result.turns.SelectMany(t => t.unitMoves).Last(m => m.unit.Equals(unit)).To;
                    Assert.Equal(grid.cellPos(mirrored ? new GridPosition(3 - to.x, 9 - to.y) : to), model.transform.position);
                }
            }

            LockIn();
            Assert.True(Shown("NotificationMessagePanel"));
            Assert.Equal("Combat finished", Text("Title"));
            // The life lost is read from the summary body, and the player's own row must show 40
            // minus that amount.
            var lost = int.Parse(Regex.Match(Text("Body"), @"(\d+) life lost").Groups[1].Value);
            Assert.Matches($@"(?m)^  \d: \S+  life {40 - lost}  .*\(you\)", Showing);
            Assert.Empty(TestGame.Problems);
        }

        [Fact]
        public void PlayersAreListedInMatchupOrderWithTheOpponentMarked()
        {
            PlaySolo();
            Gesture("doubleclick Market/0");
            var unit = Enum.Parse<UnitType>(Cards("hand")[0].Split(' ')[0]);
            // Taking 10 damage leaves this player at 30, the lowest life in the list after the
            // first lock-in.
            Me.takeDamage(10);
            LockIn();
            var rows = Regex.Matches(Showing, @"^  (\d): (\S+)  life (\d+)  level \d+  avatar Avatar\d(.*)$", RegexOptions.Multiline).ToList();
            Assert.Equal(8, rows.Count);
            // The rows must already be sorted by life from highest to lowest.
            Assert.Equal(rows.Select(r => int.Parse(r.Groups[3].Value)).OrderByDescending(l => l), rows.Select(r => int.Parse(r.Groups[3].Value)));
            var me = rows.Single(r => r.Groups[4].Value.Trim() == "(you)");
            var opponent = rows.Single(r => r.Groups[4].Value.Trim() == "(opponent)");
            // Positions are grouped in pairs by index / 2. This player and the opponent both fall
            // in pair 3, that is, positions 6 and 7.
            Assert.Equal(("30", 3), (me.Groups[3].Value, int.Parse(me.Groups[1].Value) / 2));
            Assert.Equal(3, int.Parse(opponent.Groups[1].Value) / 2);
            Assert.True(Shown("Matchup/Frames"));
            Assert.Equal((me.Groups[2].Value, opponent.Groups[2].Value), (Text("You/Name"), Text("Opponent/Name")));

            Gesture("doubleclick Hand/0");
            // Each faction appears wrapped in ">" and "<" inside the Factions text.
            Assert.All(UnitDatabase.Instance.GetByType(unit).factions, f => Assert.Contains($">{f}<", Text("Factions")));
            Assert.Empty(TestGame.Problems);
        }

        [Fact]
        public void APlayerAtNoLifeIsToldItsPlace()
        {
            PlaySolo();
            // Three lock-ins reach the combat phase. Draining all life there means the fourth
            // lock-in ends the round with this player out, last of eight.
            LockIn();
            LockIn();
            LockIn();
            Me.takeDamage(Me.Life);
            LockIn();
            Assert.StartsWith("== screen: BattlefieldScene + LossScene", Showing);
            Assert.Equal("Eliminted in 8. Place", Text("LossText"));
            Assert.Empty(TestGame.Problems);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TheLastOneStandingWinsAndTheHostShutsDown(bool allFallTogether)
        {
            PlaySolo();
            LockIn();
            LockIn();
            LockIn();
            // When allFallTogether is set, this player is drained too, so no one is left standing
            // and the loss screen is expected instead of the win.
            foreach (var other in TestGame.State.allPlayerStates().Where(p => p != Me || allFallTogether))
            {
                other.takeDamage(other.Life);
            }

            // The first skip ends the round and shows the result screen; the second skip then
            // stops the host.
            TestGame.State.skipToNextPhase();
            Gesture("wait 0.6");
            if (allFallTogether)
            {
                Assert.StartsWith("== screen: BattlefieldScene + LossScene", Showing);
            }
            else
            {
                Assert.StartsWith("== screen: BattlefieldScene + WinScene", Showing);
                Assert.Equal("You won!", Text("WinText"));
            }

            TestGame.State.skipToNextPhase();
            Gesture("wait 0.6");
            Assert.False(Unity.Netcode.NetworkManager.Singleton.IsListening);
            // Stopping the host logs exactly this one problem, so the usual empty check is
            // replaced.
            Assert.Equal(new[] { "Error: Stopping host" }, TestGame.Problems);
        }

        [Fact]
        public void BotsSendTheirUnitsIntoTheLanes()
        {
            PlaySolo();
            // Six lock-ins reach the second round's block phase, by which time the bots have had a
            // buy phase to send units.
            for (var i = 0; i < 6; i++)
            {
                LockIn();
            }

            Assert.StartsWith("Block Phase", Text("TimeBar/Text"));
            // Each card in a bot's hand is played on a coin flip, so one bot may send nothing; all seven together do.
            var bots = TestGame.State.allPlayerStates().Where(p => p.isAI()).ToList();
            Assert.Contains(bots, b => b.AttackerLaneState().AllUnits().Any());
            // Every unit in the opponent's attack lanes appears on the Invaders board as "Type
            // L{level}".
            Assert.All(Me.OpponentState.RealState.AttackerLaneState().AllUnits(), u => Assert.Contains($"{u.Type} L{u.Level}", Board("Invaders")));
            Assert.Empty(TestGame.Problems);
        }

        [Fact]
        public void SettingsAreRememberedThePauseMenuQuitsAndMessagesHideOnTime()
        {
            Start(freshPrefs: true);
            Gesture("slide Master 0.3");
            Gesture("select Resolution 1280x720 (60Hz)");
            Gesture("select WindowMode Windowed");
            UnityEngine.Audio.AudioMixer Mixer() => Paths.Find("Settings").GetComponent<UI.SettingsManager>().mixer;
            Assert.True(Mixer().GetFloat("MasterVolume", out var volume));
            // A slider value of 0.3 is expected as a mixer level of 20·log10(0.3) ≈ -10.46,
            // compared to three decimal places.
            Assert.Equal(20 * Math.Log10(0.3), volume, 3);
            Assert.Equal((1280, 720, FullScreenMode.Windowed), (UnityEngine.Screen.width, UnityEngine.Screen.height, UnityEngine.Screen.fullScreenMode));

            // Restarting without freshPrefs must restore the saved resolution, window mode and
            // volume.
            Start();
            Assert.Equal((1280, 720, FullScreenMode.Windowed), (UnityEngine.Screen.width, UnityEngine.Screen.height, UnityEngine.Screen.fullScreenMode));
            Assert.Equal("slider 0.3", Text("Master"));
            Assert.StartsWith("[1280x720 (60Hz)]", Text("Resolution"));
            Assert.StartsWith("[Windowed]", Text("WindowMode"));
            Assert.True(Mixer().GetFloat("MasterVolume", out volume));
            Assert.Equal(20 * Math.Log10(0.3), volume, 3);

            // A resolution saved on another display, past the end of this one's list: the last entry.
            PlayerPrefs.SetInt("resolution", UnityEngine.Screen.resolutions.Length);
            // The saved index is one past the end of this display's list, so the last resolution
            // is expected.
            Start();
            var last = UnityEngine.Screen.resolutions.Last();
            Assert.Equal((last.width, last.height, FullScreenMode.Windowed), (UnityEngine.Screen.width, UnityEngine.Screen.height, UnityEngine.Screen.fullScreenMode));
            Assert.Empty(TestGame.Problems);
            // The preferences file is deleted so these settings do not reach later tests.
            File.Delete(PlayerPrefs.FilePath);

            PlaySolo();
            var quit = false;
            Action onQuit = () => quit = true;
            // Quitting is observed through Application.quitting, and the handler is removed in
            // finally even if an assertion fails.
            Application.quitting += onQuit;
            try
            {
                Gesture("key escape");
                Assert.True(Shown("PauseMenu"));
                Gesture("click Quit");
                Assert.True(quit);
                Gesture("key escape");
                Assert.False(Shown("PauseMenu"));
            }
            finally
            {
                Application.quitting -= onQuit;
            }

            // From the starting 5 gold, two refreshes at 2 each leave 1, so the third is refused
            // with a message.
            Gesture("click Refresh");
            Gesture("click Refresh");
            Gesture("click Refresh");
            Assert.Equal("Not enough gold to refresh market", Text("MessageText"));
            // The error panel is still shown after 1.5 s and hidden after a further 0.6 s.
            Gesture("wait 1.5");
            Assert.True(Shown("ErrorPanel"));
            Gesture("wait 0.6");
            Assert.False(Shown("ErrorPanel"));
            Assert.Empty(TestGame.Problems);
        }
    }
}
