/*
 * Taps and backs through the menus, the store, the purchase offer and the credits, then checks
 * which screen ends on top and what the kept scores, sound setting and purchase records say. The
 * shipped purchase service is swapped for a wrapper for each test and restored afterwards. The
 * wrapper forwards to a real PurchaseManager but can hide the store, records each purchase request
 * and keeps the client event handler so tests can raise purchase events. Settle runs frames until
 * a loading step has swapped the stack, and Printed captures the console so links opened by taps
 * can be compared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GameStateManagement;
using MatchRemoveGame2NameSpace;
using MatchRemoveGame2NameSpace.Screens;
using Microsoft.Xna.Framework;
using PurchaseManagement;
using Xunit;
using CreditsObject = MatchRemoveGame2NameSpace.Screens.SplashScreen.CreditsObject;

namespace MatchRemoveGame2.Tests
{
    /// <summary>
    /// The menus, the store, the purchase offer and the credits, tapped as a player would.
    /// </summary>
    [Collection("Game")]
    public class MenuTests : IDisposable
    {
        /// <summary>
        /// Wraps the billing stand-in to count purchases, to take the store away and to raise events.
        /// </summary>
        class Billing : IPurchaseManager
        {
            /// <summary>
            /// Ownership lives in the wrapped manager, so SetOwnedForTest on it changes what both
            /// report.
            /// </summary>
            public readonly PurchaseManager Real = new PurchaseManager();
            /// <summary>
            /// When false, the store reports as unavailable and lists no stores. Every other call
            /// still goes to the wrapped manager.
            /// </summary>
            public bool Available = true;
            public List<(string, IAPStore)> Purchases = new List<(string, IAPStore)>();
            /// <summary>
            /// Kept so that a test can raise purchase events as the store would.
            /// </summary>
            public EventHandler<PurchaseProductData> Client;

            public bool IsStoreAvailable() { return Available; }
            public IAPStore GetAvailableStores() { return Real.GetAvailableStores(); }
            public List<IAPStore> GetAvailableStoreList() { return Available ? Real.GetAvailableStoreList() : new List<IAPStore>(); }
            /// <summary>
            /// Also forwarded to the wrapped manager, so it keeps delivering its own events too.
            /// </summary>
            public void SetupClientEvent(EventHandler<PurchaseProductData> e) { Client = e; Real.SetupClientEvent(e); }
            public PurchaseStatus GetProductPurchaseStatus(string id) { return Real.GetProductPurchaseStatus(id); }
            public void RequestProductUIData(IAPStore store) { Real.RequestProductUIData(store); }
            /// <summary>
            /// Every request is recorded before being forwarded, including repeated requests for
            /// the same product.
            /// </summary>
            public void PurchaseProduct(string id, IAPStore store) { Purchases.Add((id, store)); Real.PurchaseProduct(id, store); }
            public bool HasEnumFlag<T>(T value, T flag) where T : Enum { return Real.HasEnumFlag(value, flag); }
        }

        readonly GameFixture fixture;
        readonly ILevelHandler levels;
        /// <summary>
        /// Kept so Dispose can put the shipped service back for the other test classes.
        /// </summary>
        readonly IPurchaseManager shipped;
        readonly Billing billing = new Billing();

        public MenuTests(GameFixture fixture)
        {
            this.fixture = fixture;
            levels = fixture.Service<ILevelHandler>();
            shipped = fixture.Service<IPurchaseManager>();
            // The service must be removed before a new one can be added under the same type.
            fixture.Game.Services.RemoveService(typeof(IPurchaseManager));
            fixture.Game.Services.AddService(typeof(IPurchaseManager), billing);
        }

        public void Dispose()
        {
            fixture.Clear();
            fixture.Game.Services.RemoveService(typeof(IPurchaseManager));
            fixture.Game.Services.AddService(typeof(IPurchaseManager), shipped);
            levels.clearScores();
            // The sound test flips the sound off. This turns it back on for the tests that follow.
            fixture.Service<IAudioPolicy>().SetSoundState(true);
        }

        static T Field<T>(object o, string name)
        {
            // Only non-public instance fields are searched. The loop climbs base types and throws
            // MissingFieldException when none of them declares the name.
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
                if (f != null)
                    return (T)f.GetValue(o);
            }
            throw new MissingFieldException(name);
        }

        static List<Button> Buttons(GameScreen screen)
        {
            return Field<List<Button>>(screen, "menuButtons");
        }

        T Open<T>(T screen, int frames = 2) where T : GameScreen
        {
            fixture.Show(screen);
            // Two frames by default let the screen come on so its buttons take input.
            fixture.Frames(frames);
            return screen;
        }

        /// <summary>
        /// Runs frames until a screen of the type is on top (a LoadingScreen has swapped the stack), at most one second.
        /// </summary>
        GameScreen Settle(Type type)
        {
            // At most 60 frames, one second, while the top screen is not yet of the wanted type.
            // It returns whatever is on top then, so a failed wait shows up in the assert.
            for (int i = 0; i < 60 && !type.IsInstanceOfType(fixture.Top<GameScreen>()); i++)
                fixture.Frames(1);
            return fixture.Top<GameScreen>();
        }

        T Settle<T>() where T : GameScreen
        {
            return Settle(typeof(T)) as T;
        }

        static string Printed(Action action)
        {
            // The finally block restores the console even when the action throws, so later tests
            // are not left writing into this buffer.
            TextWriter console = Console.Out;
            StringWriter text = new StringWriter();
            Console.SetOut(text);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return text.ToString();
        }

        [Fact]
        public void PlayOpensPacksThenTheOfferFromTenUnlockedLevels()
        {
            // With 9 unlocked levels, Play on the main menu goes straight to pack selection. From
            // 10 on, the purchase offer comes first.
            levels.getScoreList().unlockedLevels = 9;
            fixture.Tap(Open(new PhoneMainMenuScreen()), 243, 275);
            Assert.NotNull(Settle<LevelPackSelectionScreen>());

            levels.getScoreList().unlockedLevels = 10;
            fixture.Tap(Open(new PhoneMainMenuScreen()), 243, 275);
            PurchaseScreen offer = Settle<PurchaseScreen>();
            Assert.NotNull(offer);
            // Leaving the offer carries on to pack selection.
            fixture.Back(offer);
            Assert.NotNull(Settle<LevelPackSelectionScreen>());
        }

        [Fact]
        public void AwardsAndStoreOpenFromTheMainMenu()
        {
            // The main menu's buttons are at y 275, 345, 415 and 505 in the column at x 243.
            fixture.Tap(Open(new PhoneMainMenuScreen()), 243, 345);
            Assert.NotNull(Settle<AwardScreen>());
            fixture.Tap(Open(new PhoneMainMenuScreen()), 243, 415);
            Assert.NotNull(Settle<StoreScreen>());
        }

        [Fact]
        public void StoreButtonIsLockedUntilThePurchasesAreRestored()
        {
            billing.Available = false;
            PhoneMainMenuScreen menu = Open(new PhoneMainMenuScreen());
            fixture.Tap(menu, 243, 415);
            // With no store available, the store button does nothing and the menu stays on top.
            Assert.Same(menu, Settle<PhoneMainMenuScreen>());

            // A restored event raised through the kept handler unlocks the store button.
            billing.Client(billing, new PurchaseProductData { purchaseEvent = PurchaseEvent.PURCHASE_EVENT_RESTORED });
            fixture.Tap(menu, 243, 415);
            Assert.NotNull(Settle<StoreScreen>());
        }

        [Fact]
        public void SoundsButtonFlipsTheSoundAndKeepsIt()
        {
            IAudioPolicy audio = fixture.Service<IAudioPolicy>();
            fixture.Tap(Open(new PhoneMainMenuScreen()), 243, 505);
            Assert.False(audio.GetSoundState());
            // A new LevelHandler reads the saved list, so this shows the sound setting was stored
            // and not only changed in memory.
            Assert.False(new LevelHandler().getScoreList().soundsOn);

            PhoneMainMenuScreen menu = Open(new PhoneMainMenuScreen());
            // A new menu shows the stored setting as Off.
            Assert.Equal(LabelButton.OnOffValue.Off, Field<LabelButton>(menu, "sfxButton").OnOffSetting);
            fixture.Tap(menu, 243, 505);
            Assert.True(audio.GetSoundState());
        }

        [Fact]
        public void SocialLinksFallBackToTheirWebAddresses()
        {
            PhoneMainMenuScreen menu = Open(new PhoneMainMenuScreen());
            string printed = Printed(() =>
            {
                // Four social buttons along y 590. Each prints one line, and the lines must come
                // in this order.
                foreach (int x in new[] { 130, 200, 270, 345 })
                    fixture.Tap(menu, x, 590);
            });
            Assert.Equal(new[] { "http://www.facebook.com/RenlevanDesign", "http://www.twitter.com/RenlevanDesign",
                "http://www.weibo.com/renlevandesign", "http://play.google.com/store/apps/details?id=com.renlevandesign.collapsticks" },
                printed.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void BackOnTheMainMenuQuitsTheGame()
        {
            // Game keeps its exit request in private fields, which are read directly here.
            FieldInfo shouldExit = typeof(Game).GetField("_shouldExit", BindingFlags.NonPublic | BindingFlags.Instance);
            FieldInfo suppressDraw = typeof(Game).GetField("_suppressDraw", BindingFlags.NonPublic | BindingFlags.Instance);
            fixture.Back(Open(new PhoneMainMenuScreen()));
            bool exitRequested = (bool)shouldExit.GetValue(fixture.Game);
            // The shared game must keep running for the other tests.
            shouldExit.SetValue(fixture.Game, false);
            suppressDraw.SetValue(fixture.Game, false);
            Assert.True(exitRequested);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        public void BackGoesUpOneMenu(int which)
        {
            // Paired by index with the next array: each screen and the screen Back must lead to.
            GameScreen[] screens = { new LevelPackSelectionScreen(), new LevelSelectionScreen(1), new AwardScreen(), new StoreScreen() };
            Type[] up = { typeof(PhoneMainMenuScreen), typeof(LevelPackSelectionScreen), typeof(PhoneMainMenuScreen), typeof(PhoneMainMenuScreen) };
            fixture.Back(Open(screens[which]));
            Assert.IsType(up[which], Settle(up[which]));
        }

        [Fact]
        public void PacksOpenAndATappedPackOpensItsLevels()
        {
            // A score on level 1 of pack 1 marks that pack as played.
            levels.setScore(1, 1, 1);
            // Boxes start opening once the screen has come on (0.5 s).
            LevelPackSelectionScreen packs = Open(new LevelPackSelectionScreen(), 36);
            List<Button> boxes = Buttons(packs);
            Assert.Equal(6, boxes.Count);
            for (int i = 0; i < 6; i++)
            {
                // Pack 1 was played and just opens; the other unplayed open packs shake first.
                Assert.Equal(i != 5, Field<bool>(boxes[i], "opening"));
                // Pack 1 already has a score and opens without shaking.
                Assert.Equal(i != 0 && i != 5, Field<int>(boxes[i], "shakeTime") > 0);
            }

            // (80, 340) lies on the third pack's box.
            fixture.Tap(packs, 80, 340);
            Assert.Equal(3, Settle<LevelSelectionScreen>().LoadedPack);
        }

        [Fact]
        public void Pack6OpensWithTheSocialFollowOrAHundredLevels()
        {
            // At 100 unlocked levels, pack 6 opens without the follow.
            levels.getScoreList().unlockedLevels = 100;
            Assert.False(((LevelPackButton)Buttons(Open(new LevelPackSelectionScreen()))[5]).Locked);

            levels.getScoreList().unlockedLevels = 99;
            LevelPackSelectionScreen packs = Open(new LevelPackSelectionScreen());
            Assert.True(((LevelPackButton)Buttons(packs)[5]).Locked);
            // Tapping the locked pack opens the follow page and marks the follow as started
            // (fb_like 1).
            Assert.Contains("http://www.gamestudio.example/fb/follow_fb_tw_wb.php", Printed(() => fixture.Tap(packs, 310, 630)));
            Assert.Equal(1, levels.getScoreList().fb_like);

            // Opening the pack screen again completes the follow: pack 6 unlocks and the mark
            // becomes FB_SUCCESSED.
            Assert.False(((LevelPackButton)Buttons(Open(new LevelPackSelectionScreen()))[5]).Locked);
            Assert.Equal(PhoneConstants.FB_SUCCESSED, levels.getScoreList().fb_like);
        }

        [Fact]
        public void LevelIsLockedUntilTheOneBeforeHasAScore()
        {
            levels.setScore(1, 1, 1);
            LevelSelectionScreen screen = Open(new LevelSelectionScreen(1));
            // The grid has two columns (x 30 and 260) and 61 px rows starting at y 120, so level n
            // lies in row (n - 1) / 2.
            Assert.Equal(20, Buttons(screen).Count);
            // Level 3 (left column, row 2) in its middle and on its top edge under open level 1,
            // then level 2 (right column, row 1).
            fixture.Tap(screen, 30, 120 + 61 + 40);
            fixture.Tap(screen, 30, 120 + 61 + 2);
            Assert.Same(screen, fixture.Top<LevelSelectionScreen>());
            // Level 2 opens because level 1 has a score.
            fixture.Tap(screen, 260, 120 + 40);
            GameplayScreen game = Settle<GameplayScreen>();
            Assert.Equal(new[] { 1, 2 }, new[] { game.packNum, game.levelNum });

            // A kept list that ends at the last level played still opens the level after it.
            levels.setScore(1, 2, 1);
            // Trimming the list after level 2 leaves no entry for level 3, and it must still open.
            levels.getScoreList().scores.RemoveAll(s => s.pack == 1 && s.level > 2);
            screen = Open(new LevelSelectionScreen(1));
            fixture.Tap(screen, 30, 120 + 61 + 40);
            Assert.Equal(3, Settle<GameplayScreen>().levelNum);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void UnlockedLevelsProductOpensEveryLevelOnlyWhenOwned(bool owned)
        {
            if (owned)
                billing.Real.SetOwnedForTest("unlockedlevels");
            LevelSelectionScreen screen = Open(new LevelSelectionScreen(1));
            // Level 20: right column, row 10.
            fixture.Tap(screen, 260, 120 + 9 * 61 + 40);
            if (owned)
                Assert.Equal(20, Settle<GameplayScreen>().levelNum);
            else
                Assert.Same(screen, fixture.Top<LevelSelectionScreen>());
        }

        [Fact]
        public void EarnedBadgesOpenTheirCertificate()
        {
            LevelScoreList kept = levels.getScoreList();
            kept.matchesDropped = 999;
            kept.totalPlayed = 100;
            kept.matchesBurned = 99;
            kept.diamondsDropped = 100;
            kept.persistencyAward = true;
            // Each earned value is paired by index with a badge position below.
            bool[] earned = { true, false, false, true, false, false, false, true, true };
            int[,] badge = { { 45, 170 }, { 189, 170 }, { 325, 170 }, { 49, 349 }, { 182, 349 }, { 322, 349 }, { 43, 559 }, { 182, 544 }, { 303, 561 } };

            AwardScreen awards = Open(new AwardScreen());
            for (int i = 0; i < 9; i++)
            {
                int count = fixture.Manager.GetScreens().Length;
                // The tap lands 5 px inside the badge's corner. An earned badge pushes its
                // certificate popup, which raises the screen count.
                fixture.Tap(awards, badge[i, 0] + 5, badge[i, 1] + 5);
                Assert.Equal(earned[i], fixture.Manager.GetScreens().Length > count);
            }
            // The taps still reach the award screen directly, so the last earned badge's popup is
            // on top at the end.
            Assert.IsType<AwardPopupScreen>(fixture.Top<GameScreen>());
        }

        [Fact]
        public void StorePurchasesAnswerUnpaidAndTheFollowItemOpensItsPage()
        {
            StoreScreen store = Open(new StoreScreen());
            Assert.Equal(3, Buttons(store).Count);
            // The hints item is tapped twice and is requested twice. A request is never merged
            // with an earlier one.
            fixture.Tap(store, 252, 140);
            fixture.Tap(store, 252, 140);
            fixture.Tap(store, 230, 290);
            Assert.Equal(new[] { ("unlimitedhints", IAPStore.GooglePlay), ("unlimitedhints", IAPStore.GooglePlay), ("unlockedlevels", IAPStore.GooglePlay) }, billing.Purchases);
            // Requests are not paid, so both products stay NotOwned.
            Assert.Equal(PurchaseStatus.NotOwned, billing.GetProductPurchaseStatus("unlimitedhints"));
            Assert.Equal(PurchaseStatus.NotOwned, billing.GetProductPurchaseStatus("unlockedlevels"));

            // The follow item opens its page and marks the follow as started, without leaving the
            // store.
            Assert.Contains("http://www.renlevandesign.com/fb/follow_fb_tw_wb.php", Printed(() => fixture.Tap(store, 244, 440)));
            Assert.Equal(1, levels.getScoreList().fb_like);
            Assert.Same(store, fixture.Top<StoreScreen>());
        }

        [Theory]
        [InlineData(0, "Exit")]
        [InlineData(1, "Exit")]
        [InlineData(2, "AlreadyPurchased")]
        [InlineData(3, "CanNotMakePurchases")]
        public void PurchaseOfferReportsHowItEnded(int way, string reason)
        {
            PurchaseEventArgs ended = null;
            // The follow is done, so the offer is one of the paid products.
            levels.setFBstatus(PhoneConstants.FB_SUCCESSED);
            if (way == 2)
            {
                billing.Real.SetOwnedForTest("unlimitedhints");
                billing.Real.SetOwnedForTest("unlockedlevels");
            }
            // Way 3 hides the store, so the offer ends with CanNotMakePurchases. Way 2 owns both
            // products, so it ends with AlreadyPurchased. In both cases it ends without a tap.
            billing.Available = way != 3;
            PurchaseScreen offer = Open(new PurchaseScreen((s, e) => ended = e, false,
                PurchaseScreen.PurchaseType.FullGame | PurchaseScreen.PurchaseType.UnlimitedHints | PurchaseScreen.PurchaseType.UnlockedLevels | PurchaseScreen.PurchaseType.Facebook));
            if (way < 2)
            {
                // The one offer: unlimited hints or unlocked levels. Buying answers unpaid and leaves it open.
                fixture.Tap(offer, 240, 375);
                Assert.Single(billing.Purchases);
                Assert.Same(offer, fixture.Top<PurchaseScreen>());
                Assert.Null(ended);
                if (way == 0)
                    fixture.Tap(offer, 440, 30);
                else
                    fixture.Back(offer);
            }
            Assert.Equal(reason, ended.exitReason.ToString());
            // A product type is reported only when the offer showed one and was closed, ways 0 and
            // 1.
            Assert.Equal(way < 2, ended.purchaseType != PurchaseScreen.PurchaseType.None);
            // 35 frames let the offer transition off the stack.
            fixture.Frames(35);
            Assert.Null(fixture.Top<PurchaseScreen>());
        }

        [Fact]
        public void CreditsLetThingsFallAndHandBackWhenLeft()
        {
            GameplayScreen game = Open(new GameplayScreen(1, 1));
            CreditsScreen credits = new CreditsScreen(fixture.Game, game);
            fixture.Manager.AddScreen(credits, PlayerIndex.One);
            fixture.Frames(2);
            // Heights are body positions in physics units, not pixels, so 0.1 is measured in those
            // units.
            List<float> start = Heights(credits);
            fixture.Seconds(0.3);
            List<float> later = Heights(credits);
            // At least one object must move down in 0.3 s.
            Assert.Contains(Enumerable.Range(0, start.Count), i => later[i] > start[i] + 0.1f);

            fixture.Back(credits);
            fixture.Frames(2);
            // Leaving the credits shows the cleared popup for the gameplay screen passed in.
            Assert.IsType<LevelClearedScreen>(fixture.Top<GameScreen>());

            // Left before the first update has laid the floor.
            credits = new CreditsScreen(fixture.Game, game);
            fixture.Manager.AddScreen(credits, PlayerIndex.One);
            // Back comes before any frame has run, so the screen has not yet been updated.
            fixture.Back(credits);
            fixture.Frames(2);
            Assert.IsType<LevelClearedScreen>(fixture.Top<GameScreen>());
        }

        static List<float> Heights(CreditsScreen credits)
        {
            List<float> heights = new List<float>();
            foreach (CreditsObject item in Field<List<CreditsObject>>(credits, "creditsObjectList"))
                heights.Add(Field<FarseerPhysics.Dynamics.Body>(item, "body").Position.Y);
            return heights;
        }
    }
}
