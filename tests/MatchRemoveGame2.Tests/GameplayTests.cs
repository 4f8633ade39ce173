/*
 * Drives real levels through GameplayScreen on the shared GameFixture game and checks the results
 * in the kept score list and in private screen fields. The helpers turn player actions (boxing,
 * flicking, pressing the box, tapping popup buttons) into frames of synthetic mouse input, with
 * fixed stretches of simulated time between them. Reflection reads the fields the screens do not
 * expose. Each test starts from cleared scores and no hint, and leaves an empty screen stack
 * behind, because every test shares one game.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using FarseerPhysics.Dynamics;
using GameStateManagement;
using MatchRemoveGame2NameSpace;
using MatchRemoveGame2NameSpace.Screens;
using MatchRemoveGame2NameSpace.Screens.GamePlayScreen;
using MatchRemoveGame2NameSpace.Screens.SplashScreen;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Xunit;

namespace MatchRemoveGame2.Tests
{
    /// <summary>
    /// Playing levels through GameplayScreen: picking, boxing, falling, scoring, the pack rules, the
    /// pause, cleared and failed popups, hints, awards, and the physics and level data they rest on.
    /// </summary>
    [Collection("Game")]
    public class GameplayTests : IDisposable
    {
        // Popup button rows (y 450, 540, 630) once the popup has slid 46 px up into place.
        const int FirstButton = 434, SecondButton = 524, ThirdButton = 614;

        /// <summary>
        /// The one game is shared by every test class in the "Game" collection, so anything changed
        /// here outlives the test unless it is reset.
        /// </summary>
        readonly GameFixture fixture;

        /// <summary>
        /// xUnit builds a new instance for each test, so this constructor and Dispose wrap every
        /// test.
        /// </summary>
        public GameplayTests(GameFixture fixture)
        {
            this.fixture = fixture;
            // Scores and the static hint counter would otherwise carry over from earlier tests.
            // Play counts and stars both steer which popups and awards appear.
            fixture.Service<ILevelHandler>().clearScores();
            GameplayScreen.showHint = 0;
        }

        public void Dispose()
        {
            // Clear empties the screen stack. The next test then starts from nothing, whichever
            // popups this test left open.
            fixture.Clear();
            fixture.Service<ILevelHandler>().clearScores();
        }

        /// <summary>
        /// Read fresh from the service on each use, so asserts see what the screens have written
        /// since the last read.
        /// </summary>
        LevelScoreList Scores
        {
            get { return fixture.Service<ILevelHandler>().getScoreList(); }
        }

        /// <summary>
        /// Walks from the runtime type up through its base types until one declares the field,
        /// public or not. This reaches private state such as counters and bodies that the screens
        /// keep to themselves.
        /// </summary>
        static object Get(object o, string name)
        {
            for (Type t = o.GetType(); ; t = t.BaseType)
            {
                // Only fields declared on this exact type are returned, which is why the loop
                // climbs the hierarchy itself.
                FieldInfo field = t.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (field != null)
                    return field.GetValue(o);
            }
        }

        static Vector2 BodyPosition(object o)
        {
            // Farseer bodies keep their positions in physics units, so the result is converted to
            // pixels to compare with screen coordinates and speeds.
            return Global.ToPixel(((Body)Get(o, "body")).Position);
        }

        /// <summary>
        /// How far the match is from where the level puts it.
        /// </summary>
        static float Moved(Match m)
        {
            // m.x and m.y hold the placement from the level data. A result near zero means the
            // match has not drifted from where the level puts it.
            return Vector2.Distance(m.GetPosition(), new Vector2(m.x, m.y));
        }

        GameplayScreen Play(int pack, int level)
        {
            // Show empties the stack first, so the gameplay screen is the only screen.
            GameplayScreen screen = fixture.Show(new GameplayScreen(pack, level));
            // Ten frames (about 0.17 s at 60 fps) let the screen come on before any input arrives.
            fixture.Frames(10);
            return screen;
        }

        /// <summary>
        /// Picks the match, drags it onto the box, holds still and releases it there.
        /// </summary>
        void Box(GameplayScreen s, int index)
        {
            // The press goes to wherever the match is now, which may differ from its level
            // placement.
            Vector2 p = s.level.matches[index].GetPosition();
            // One InputState is reused for the whole gesture so that each frame sees the previous
            // one. Press, hold and release then read as one continuous drag and not as separate
            // taps.
            InputState input = new InputState();
            fixture.Input(s, input, (int)p.X, (int)p.Y, true);
            // Ten held frames at (420, 70) over the box keep the pointer still there before it
            // lets go.
            for (int i = 0; i < 10; i++)
                fixture.Input(s, input, 420, 70, true);
            fixture.Input(s, input, 420, 70, false);
        }

        void Flick(GameplayScreen s, int index)
        {
            Vector2 p = s.level.matches[index].GetPosition();
            InputState input = new InputState();
            // Pressing on the match and moving 100 px up within one frame gives a fast upward
            // drag. The release follows at once, so the match is let go while moving.
            fixture.Input(s, input, (int)p.X, (int)p.Y, true);
            fixture.Input(s, input, (int)p.X, (int)p.Y - 100, true);
            fixture.Input(s, input, (int)p.X, (int)p.Y - 100, false);
        }

        /// <summary>
        /// Holds a press on the match box for two frames, then lets go.
        /// </summary>
        void PressBox(GameplayScreen s)
        {
            InputState input = new InputState();
            // The Frames call runs while the press is held, so the box sees a press that lasts
            // across frames.
            fixture.Input(s, input, 420, 70, true);
            fixture.Frames(2);
            fixture.Input(s, input, 420, 70, false);
            // Time enough for the flicked matches to travel and be counted.
            fixture.Seconds(1.5);
        }

        /// <summary>
        /// The screen on top, once its transition has moved its buttons into place.
        /// </summary>
        T Popup<T>() where T : GameScreen
        {
            T popup = fixture.Top<T>();
            // Fails at once if no screen of that type is on top, before time is spent waiting.
            Assert.NotNull(popup);
            // 0.6 s covers the transition during which the popup slides 46 px into place. Only
            // after it can the button constants be hit.
            fixture.Seconds(0.6);
            return popup;
        }

        /// <summary>
        /// Whether the match's hint glow steps on in the next frame.
        /// </summary>
        bool Glows(Match match)
        {
            // The glow field is compared before and after a single frame. Any change counts as
            // glowing, whatever its value.
            object before = Get(match, "hintGlow");
            fixture.Frames(1);
            return !before.Equals(Get(match, "hintGlow"));
        }

        /// <summary>
        /// 1-2 as its tutorial teaches: box the bottom match, two fall out, flick the last one in
        /// and release a touch on the box.
        /// </summary>
        GameplayScreen PlayTutorial2()
        {
            GameplayScreen s = Play(1, 2);
            // Boxing match 0, the bottom one, must wake match 1 resting on it.
            Box(s, 0);
            Assert.True(s.level.matches[0].IsRemoved());
            Assert.True(s.level.matches[1].IsAwake());
            // Three seconds let the woken pile fall and come to rest before the flick.
            fixture.Seconds(3);
            Flick(s, 3);
            fixture.Seconds(1.2);
            // The tap is a press and release on the box, which the tutorial asks for at the end.
            fixture.Tap(s, 420, 70);
            fixture.Frames(2);
            return s;
        }

        [Fact]
        public void BoxedMatchWakesThePileAndFallingMatchesScoreStars()
        {
            GameplayScreen s = PlayTutorial2();
            // Two matches that fell out of the play area are counted in the kept list.
            Assert.Equal(2, Scores.matchesDropped);
            Assert.Equal(2, Get(s, "removedMatches"));
            // The tutorial shows "excellent, an extra point".
            Assert.Equal(10, Get(s, "instructionState"));
            // Clearing the level puts the cleared popup on top.
            Assert.NotNull(fixture.Top<LevelClearedScreen>());
            Assert.Equal(3, Scores.scores[1].score);
        }

        [Theory]
        [InlineData(4)]
        [InlineData(6)]
        public void PackRuleFailsTheLevel(int pack)
        {
            // Only the pack number chooses the rule: timer for pack 4, diamond for pack 6.
            GameplayScreen s = Play(pack, 1);
            // Pack 4: the uranium gauge runs out; pack 6: a diamond falls out.
            if (pack == 4)
                s.level.timer = 1;
            else
                s.level.diamonds[0].Reset(240, 900, 0);
            fixture.Frames(2);
            Assert.NotNull(fixture.Top<LevelFailedScreen>());
            // A diamond is counted as dropped only in pack 6. In pack 4 the count stays 0.
            Assert.Equal(pack == 6 ? 1 : 0, Scores.diamondsDropped);
        }

        [Fact]
        public void PressingTheBoxFlicksEveryMatchIntoIt()
        {
            GameplayScreen s = Play(1, 3);
            // This tap and the second that follows happen before the press, and no match is boxed
            // by them.
            fixture.Tap(s, 240, 760);
            fixture.Seconds(1);
            Assert.DoesNotContain(s.level.matches, m => m.IsRemoved());
            PressBox(s);
            Assert.All(s.level.matches, m => Assert.True(m.IsRemoved()));
            Assert.Equal(s.level.matches.Count, Get(s, "removedMatches"));
            // Boxing every match in one press still ends with the failed popup, not the cleared
            // one.
            Assert.NotNull(fixture.Top<LevelFailedScreen>());
        }

        [Fact]
        public void PauseResumesReplaysAndExitsToLevelSelection()
        {
            GameplayScreen s = Play(1, 3);
            Box(s, 0);
            // Back from gameplay opens the pause popup. The first button resumes, the second
            // replays and the third exits.
            fixture.Back(s);
            fixture.Tap(Popup<PhonePauseScreen>(), 240, FirstButton);
            fixture.Seconds(0.6);
            Assert.Same(s, fixture.Top<GameplayScreen>());
            // Resuming keeps the level as it was, so the boxed match is still gone.
            Assert.True(s.level.matches[0].IsRemoved());
            fixture.Back(s);
            fixture.Tap(Popup<PhonePauseScreen>(), 240, SecondButton);
            fixture.Seconds(0.6);
            Assert.Same(s, fixture.Top<GameplayScreen>());
            // A replay rebuilds the level, so the boxed match is back.
            Assert.False(s.level.matches[0].IsRemoved());
            fixture.Back(s);
            fixture.Tap(Popup<PhonePauseScreen>(), 240, ThirdButton);
            fixture.Seconds(1.5);
            Assert.NotNull(fixture.Top<LevelSelectionScreen>());
        }

        [Fact]
        public void ClearedPopupLightsALampPerStarAwardsThePackAndOpensTheNextLevel()
        {
            // Every other level of pack 1 already has a score, so clearing level 2 completes the
            // pack and its award popup follows.
            foreach (LevelScore score in Scores.scores.Where(l => l.pack == 1 && l.level != 2))
                score.score = 1;
            PlayTutorial2();
            LevelClearedScreen cleared = fixture.Top<LevelClearedScreen>();
            // Four seconds let the lamps light one by one.
            fixture.Seconds(4);
            Assert.Equal(3, Get(cleared, "lightUpLed"));
            // A non-zero sound id shows the third lamp's sound was started.
            Assert.NotEqual(0, Get(cleared, "led3SoundID"));
            AwardPopupScreen award = fixture.Top<AwardPopupScreen>();
            Assert.Equal(11, Get(award, "type"));
            // Back closes the award and uncovers the cleared popup beneath it.
            fixture.Back(award);
            fixture.Seconds(0.6);
            // The first button on the cleared popup goes on to the next level.
            fixture.Tap(cleared, 240, FirstButton);
            fixture.Seconds(1.5);
            Assert.Equal(3, fixture.Top<GameplayScreen>()?.levelNum);
        }

        [Theory]
        [InlineData(FirstButton, typeof(LevelPackSelectionScreen))]
        [InlineData(SecondButton, typeof(GameplayScreen))]
        [InlineData(ThirdButton, typeof(LevelSelectionScreen))]
        public void ClearedPopupOfTheLastLevelButtons(int y, Type next)
        {
            GameplayScreen s = Play(1, 20);
            // The popup is built directly for level 20 of pack 1, so no play-through is needed.
            fixture.Manager.AddScreen(new LevelClearedScreen(s, 20, 1, 1, 0, 0), PlayerIndex.One);
            fixture.Tap(Popup<LevelClearedScreen>(), 240, y);
            fixture.Seconds(1.5);
            // From the last level, the first button leads to pack selection, the second replays
            // and the third goes back to level selection.
            Assert.IsType(next, fixture.Manager.GetScreens().Last());
        }

        [Fact]
        public void FailedPopupReplaysGivesTheDailyHintOffersMoreHintsAndExits()
        {
            GameplayScreen s = Play(1, 3);
            // Pressing the box with matches still in the level ends in the failed popup.
            PressBox(s);
            fixture.Tap(Popup<LevelFailedScreen>(), 240, FirstButton);
            fixture.Seconds(0.6);
            Assert.Same(s, fixture.Top<GameplayScreen>());
            // A replay brings every boxed match back.
            Assert.DoesNotContain(s.level.matches, m => m.IsRemoved());

            fixture.Manager.AddScreen(new LevelFailedScreen(s, 1, 3), PlayerIndex.One);
            fixture.Tap(Popup<LevelFailedScreen>(), 240, SecondButton);
            fixture.Seconds(0.6);
            Assert.Same(s, fixture.Top<GameplayScreen>());
            // The first hint of the day is free: it sets the hint counter to 1 and stores today's
            // day of the year.
            Assert.Equal(1, GameplayScreen.showHint);
            Assert.Equal(DateTime.Now.DayOfYear, Scores.hintUsed);

            fixture.Manager.AddScreen(new LevelFailedScreen(s, 1, 3), PlayerIndex.One);
            // A second hint on the same day opens the purchase offer instead.
            LevelFailedScreen failed = Popup<LevelFailedScreen>();
            fixture.Tap(failed, 240, SecondButton);
            fixture.Back(Popup<PurchaseScreen>());
            // Leaving the offer without buying puts the hint-failed message on the failed popup.
            Assert.Equal(Localization.String_Transponder_HintFailed, Get(failed, "MessageString"));
            fixture.Seconds(0.6);
            fixture.Tap(failed, 240, ThirdButton);
            fixture.Seconds(1.5);
            Assert.NotNull(fixture.Top<LevelSelectionScreen>());
        }

        [Fact]
        public void HintGlowsWhileThePileRestsAndMovesOnInOrder()
        {
            GameplayScreen s = Play(1, 2);
            // Passing true to Reset restarts the level with hints shown.
            s.Reset(true);
            fixture.Frames(2);
            // The hint starts on match 0 and not on match 3.
            Assert.True(Glows(s.level.matches[0]));
            Assert.False(Glows(s.level.matches[3]));
            Box(s, 0);
            // Boxing the hinted match moves the counter to the next hint.
            Assert.Equal(2, GameplayScreen.showHint);
            fixture.Frames(2);
            // The next match does not glow while the pile is still moving.
            Assert.False(Glows(s.level.matches[3]));
            fixture.Seconds(3);
            // After three seconds the pile rests and the next hint glows.
            Assert.True(Glows(s.level.matches[3]));
        }

        [Fact]
        public void HundredthPlayShowsTheMilestoneAward()
        {
            // The next play is the hundredth, which is enough to show the milestone medal.
            Scores.totalPlayed = 99;
            Play(1, 3);
            Assert.Equal(4, Get(fixture.Top<AwardPopupScreen>(), "medalID"));
        }

        [Fact]
        public void MatchesRestOnFloorsAndLandWhenTheMatchBeneathIsBoxed()
        {
            GameplayScreen s = Play(1, 8);
            // Waking every match makes each of them show it is held by its floor, not just asleep
            // where it was placed.
            s.Awake();
            fixture.Seconds(1.5);
            // Every match must sleep again within 6 px of its placement.
            Assert.All(s.level.matches, m => Assert.True(!m.IsAwake() && Moved(m) < 6));
            Box(s, 0);
            fixture.Seconds(2.5);
            // At least one match ends up asleep more than 10 px below its placement, so it fell
            // and landed on something.
            Assert.Contains(s.level.matches, m => !m.IsRemoved() && !m.IsAwake() && m.GetPosition().Y > m.y + 10);
        }

        [Fact]
        public void MatchesOnDisabledFloorsFallThrough()
        {
            GameplayScreen s = Play(6, 17);
            s.Awake();
            fixture.Seconds(0.5);
            // Matches placed above y 300 must fall past it. The rest stay within 6 px of their
            // placement.
            Assert.All(s.level.matches, m => Assert.True(m.y < 300 ? m.GetPosition().Y > 300 : m.GetPosition().Y < m.y + 6));
        }

        [Fact]
        public void MatchThroughASulphurPileBurnsAndCountsOnceAfterAReplay()
        {
            GameplayScreen s = Play(2, 2);
            // Passing false restarts the level without hints.
            s.Reset(false);
            // The object of type 5 is the pile the test drops through.
            StaticObject pile = s.level.objects.First(o => o.type == 5);
            Match match = s.level.matches[3];
            // The match is placed 85 px above the pile and turned by pi, so it falls into it.
            match.Reset(pile.x, pile.y - 85, MathHelper.Pi);
            match.Awake();
            fixture.Seconds(3);
            Assert.True(match.IsBurned());
            Assert.True(match.GetPosition().Y > pile.y);
            // A burned match is counted once as burned and not as dropped, both in the kept list
            // and on the screen.
            Assert.Equal(1, Scores.matchesBurned);
            Assert.Equal(1, Get(s, "burnedMatches"));
            Assert.Equal(0, Scores.matchesDropped);

            // Put back after burning, it leaves no body of its own behind.
            ICollection bodies = (ICollection)Get(GameplayScreen.world, "Bodies");
            // The world's body list is read privately to count the bodies before the match is put
            // back.
            int count = bodies.Count;
            match.Reset(pile.x, pile.y - 85, MathHelper.Pi);
            // Putting the burned match back leaves the body count unchanged.
            Assert.Equal(count, bodies.Count);
        }

        [Fact]
        public void MovingObjectAdvancesWhileActiveAndStandsStillWhilePaused()
        {
            GameplayScreen s = Play(5, 1);
            MovingObject bug = s.level.movingObjects[0];
            Vector2 start = BodyPosition(bug);
            fixture.Seconds(1);
            Vector2 moved = BodyPosition(bug);
            // speed is taken as pixels per second. Over one second the distance must be between
            // half and one and a half times that.
            Assert.InRange(Vector2.Distance(start, moved), bug.speed / 2, bug.speed * 1.5f);
            // Back pauses the level, and the screen stops stepping the physics.
            fixture.Back(s);
            fixture.Seconds(1);
            // Exact equality: not even a fraction of a pixel of motion while paused.
            Assert.Equal(moved, BodyPosition(bug));
        }

        [Fact]
        public void LevelWithMovingObjectsGoesOnToTheNextAndExitsToLevelSelection()
        {
            GameplayScreen s = Play(5, 2);
            // The cleared popup is pushed directly over level 2 of pack 5.
            fixture.Manager.AddScreen(new LevelClearedScreen(s, 2, 5, 1, 0, 0), PlayerIndex.One);
            fixture.Tap(Popup<LevelClearedScreen>(), 240, FirstButton);
            fixture.Seconds(1.5);
            s = fixture.Top<GameplayScreen>();
            // The first button moves on to level 3 on a new gameplay screen, which must be read
            // again from the stack.
            Assert.Equal(3, s?.levelNum);
            fixture.Back(s);
            fixture.Tap(Popup<PhonePauseScreen>(), 240, ThirdButton);
            fixture.Seconds(1.5);
            Assert.NotNull(fixture.Top<LevelSelectionScreen>());
            fixture.Seconds(0.5);
        }

        [Fact]
        public void MatchTouchingSnailSlimeStopsFalling()
        {
            GameplayScreen s = Play(5, 3);
            MovingObject snail = s.level.movingObjects.First(o => o.type == 1);
            // Faster, so its first slime lies clear of it sooner.
            snail.speed = 100;
            // After 1.5 s the first slime lies clear of the snail.
            fixture.Seconds(1.5);
            Vector2 slime = BodyPosition(((IList)Get(snail, "slime"))[0]);
            Match match = s.level.matches[4];
            // The match is placed 30 px above the slime, turned by 0.7 rad.
            match.Reset(slime.X, slime.Y - 30, 0.7f);
            match.Awake();
            fixture.Seconds(1.5);
            // The match ends within 60 px above the slime and keeps its angle to two decimals, so
            // it stuck where it touched.
            Assert.InRange(match.GetPosition().Y, slime.Y - 60, slime.Y);
            Assert.Equal(0.7f, match.GetRotation(), 2);
        }

        [Fact]
        public void EveryLevelLoadsAndBuildsItsBodies()
        {
            // One screen per pack keeps the content loads to six; each level is then built as a replay builds it.
            ILevelHandler levels = fixture.Service<ILevelHandler>();
            // 6 packs × 20 levels = 120 builds. Each is checked in place on the pack's first
            // screen.
            for (int pack = 1; pack <= 6; pack++)
            {
                GameplayScreen s = Play(pack, 1);
                Assert.Equal(20, levels.levelNames(pack).Count);
                for (int level = 1; level <= 20; level++)
                {
                    s.level = levels.loadLevel(pack, level);
                    s.levelNum = level;
                    // Zeroing the play count keeps 120 builds from reaching the hundredth-play
                    // milestone and pushing award popups in between.
                    Scores.totalPlayed = 0;
                    s.initializeLevel();
                    Level l = s.level;
                    // The targets must run bronze ≤ silver ≤ gold ≤ match count, with bronze at
                    // least 1.
                    Assert.InRange(l.bronzeTarget, 1, l.silverTarget);
                    Assert.InRange(l.goldTarget, l.silverTarget, l.matches.Count);
                    // A freshly built match sits within 1 px of its placement. The pack-level
                    // label names any level that fails.
                    Assert.All(l.matches, m => Assert.True(Moved(m) < 1, pack + "-" + level));
                    // Three frames step the new bodies before the next level replaces them.
                    fixture.Frames(3);
                }
            }
        }

        [Fact]
        public void SplashObjectsFallIntoViewAndAreRemovedBelowIt()
        {
            // The splash screen keeps its own world and content, read below through private
            // fields.
            SplashScreen splash = fixture.Show(new SplashScreen(fixture.Game));
            fixture.Frames(2);
            IList objects = (IList)Get(splash, "creditsObjectList");
            CreditsObject first = (CreditsObject)objects[0];
            // The first object starts above the top edge, at a negative y.
            Assert.True(BodyPosition(first).Y < 0);
            CreditsObject beside = new CreditsObject(fixture.Game.GraphicsDevice);
            beside.InitializeGraphics((ContentManager)Get(splash, "content"), CreditsObject.Type.Match, CreditsObject.Size.Small, ' ', 0);
            // Beside the floor, so nothing holds it.
            beside.InitializePhysics((World)Get(splash, "world"), new Vector2(600, -100), 0);
            objects.Add(beside);
            fixture.Seconds(1);
            // After one second the first object is inside the 0 to 800 px view.
            Assert.InRange(BodyPosition(first).Y, 0, 800);
            fixture.Seconds(4);
            Assert.True(beside.IsRemoved());
            // An object that falls below the view is both marked removed and taken out of the
            // list.
            Assert.DoesNotContain(beside, objects.Cast<object>());
        }
    }
}
