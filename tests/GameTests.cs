/*
 * Plays rounds through the running App with synthetic pointer input, and checks throw landing
 * rules on Game directly. Swipe and Play build on AppDriver: Play starts a returning player with
 * the speed tutorial done, a chosen knife and a wrapped config whose throw section carries a
 * chosen flip mode, then opens GameScene. By the force rule stated below, a 444-pixel swipe turns
 * a pepper knife about 360 degrees (one perfect flip), 340 pixels about 276 degrees (a fail) and
 * 900 pixels about 730 degrees (two flips). The direct tests build a Game with fixed deviations,
 * throw it at exact landing angles and step it frame by frame until the knife stops flying.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.game;
using Assets.game.logic.account;
using Assets.game.logic.dailyBonus;
using Assets.game.logic.playground;
using Assets.game.logic.playground.common;
using Assets.game.logic.playground.unity;
using Assets.game.logic.tutorial;
using Assets.game.model.knife;
using Assets.game.scenes.game;
using Assets.game.scenes.main;
using Assets.game.views.game;
using DraneTro.Config;
using Newtonsoft.Json.Linq;
using OEPFramework;
using UnityEngine;
using Xunit;

public class GameTests {
    // Jobs through App. A swipe of dy pixels over one frame throws with force dy / 33.3 times
    // height_multiplier (Swipe divides dy by it); a pepper knife turns 27 degrees per unit of force.
    const float FRAME = 1 / 30f;

    /// <summary>
    /// Presses, waits one frame, then releases dy pixels higher, so the whole swipe takes one
    /// frame; the default wait of two seconds lets the knife land and the screen settle.
    /// </summary>
    static void Swipe(AppDriver d, float dy, float wait = 2) {
        Headless.PointerDown(540, 300);
        Headless.Frame(FRAME);
        Headless.PointerUp(540, 300 + dy / d.Get<IConfig>().GetNode("throw").GetFloat("height_multiplier", 1));
        d.Wait(wait);
    }

    // A returning player whose next play opens GameScene with this knife and flip mode.
    static AppDriver Play(string knife, string flipMode = "swipe") {
        var d = AppDriver.Returning();
        // Completing the speed tutorial keeps a knife with several speeds from opening
        // TutorialSpeedGameScene instead of GameScene.
        d.Get<Tutorial>().Get(Defines.Tutorial.GameSpeed).Complete();
        d.Get<IAccount>().AddKnife(knife);
        d.Get<IAccount>().SetActiveKnife(knife);
        // The wrapped config is registered before the play click, replacing IConfig in the Locator
        // with one whose throw section has the chosen flip mode.
        DraneTro.Unity.Locator.Register<IConfig>(new ThrowConfig(d.Get<IConfig>(), flipMode));
        d.Click("m_playButton");
        Assert.IsType<GameScene>(d.top);
        return d;
    }

    static GameView View() {
        return ScreenReader.Views().Select(v => v.GetComponent<GameView>()).First(v => v != null);
    }

    // The shipped throw settings with another flip mode.
    sealed class ThrowConfig : IConfig {
        readonly IConfig m_config;
        readonly RawNode m_throw;
        public ThrowConfig(IConfig config, string flipMode) {
            m_config = config;
            // The throw section is copied to a JObject and only knife_flip_mode is overwritten;
            // every other section and property is passed through to the wrapped config.
            var node = config.GetNode("throw").ToObject<JObject>();
            node["knife_flip_mode"] = flipMode;
            m_throw = new RawNode(node);
        }
        public string build { get { return m_config.build; } }
        public string version { get { return m_config.version; } }
        public T GetScriptableObject<T>(string key) where T : Object { return m_config.GetScriptableObject<T>(key); }
        /// <summary>
        /// Only the "throw" section comes from the copy, so the other settings stay as shipped.
        /// </summary>
        public RawNode GetNode(string section) { return section == "throw" ? m_throw : m_config.GetNode(section); }
    }

    [Fact]
    public void FirstRunPlaysTheGameTutorialToTheMainMenu() {
        using(var d = new AppDriver()) {
            Assert.IsType<TutorialGameScene>(d.top);
            var screen = d.Screen();
            // A 340-pixel swipe fails and brings the hint to swipe faster; 444-pixel swipes land
            // single flips and move the tutorial through its steps.
            Assert.Contains("m_text: Swipe up", screen);
            // The quest panel waits for the tutorial's end; knife00 has no skill.
            Assert.DoesNotContain("m_quest", screen);
            Assert.DoesNotContain("m_skillButton", screen);
            Swipe(d, 340);
            Assert.Contains("m_text: Swipe faster", d.Screen());
            Swipe(d, 444);
            Assert.Contains("m_text: Each flip gives gold", d.Screen());
            Swipe(d, 444);
            Assert.Contains("m_counter: 1 of 3", d.Screen());
            Swipe(d, 444);
            Swipe(d, 444);
            Assert.Contains("Congratulations!", d.Screen());
            // After the congratulation the round's last failing swipe ends the tutorial, returns
            // to the menu and leaves the daily bonus ready.
            d.Wait(4);
            Swipe(d, 340);
            Assert.IsType<MainMenuScene>(d.top);
            Assert.True(d.Get<Tutorial>().Get(Defines.Tutorial.Game).completed);
            Assert.True(d.Get<DailyBonus>().hasBonus.value);
        }
    }

    [Fact]
    public void RoundPaysFlipsAndEndsWithResults() {
        using(var d = Play("knife00")) {
            Swipe(d, 444);
            // 444 pixels give one perfect flip and 900 pixels about 730 degrees, two flips, for a
            // score of 3; the 340-pixel swipe then fails and ends the round.
            Swipe(d, 900);
            Assert.Contains("m_scoreText: 3", d.Screen());
            Assert.Contains("[analytics] gameOver {flips=3}", AppDriver.Output(() => Swipe(d, 340)));
            var screen = d.Screen();
            // Carriage returns are removed so the expected block matches whatever line endings the
            // screen dump uses.
            Assert.Contains("[GameResultView]\n  m_scoreText: 3\n  m_bestText: 3\n  m_goldText: 4\n", screen.Replace("\r", ""));
            Assert.Equal(4, d.Get<IAccount>().gold.value);
            d.Click("m_replayButton");
            Assert.DoesNotContain("[GameResultView]", d.Screen());
            // The replayed round fails at once with score 0, yet the best score stays 3.
            Swipe(d, 340);
            Assert.Contains("m_bestText: 3", d.Screen());
            d.Click("m_menuButton");
            Assert.IsType<MainMenuScene>(d.top);
            Assert.Equal(3, d.Get<IAccount>().BestScoreByKnifeMode(KnifeMode.PepperKnife).value);
            Assert.Contains("m_bestScore: 3", d.Screen());
        }
    }
    [Fact]
    public void TapTutorialThrowsOnReleaseAfterAHold() {
        using(var d = new AppDriver()) {
            // A first run with the tap flip mode: the game tutorial reopens with the tap module.
            DraneTro.Unity.Locator.Register<IConfig>(new ThrowConfig(d.Get<IConfig>(), "tap"));
            d.app.router.OpenPlayground();
            d.Wait(0.5f);
            Assert.Contains("m_text: Press and hold", d.Screen());
            Assert.True(View().m_forceBarRoot.activeSelf);
            Headless.PointerDown(540, 300);
            // Two frames of holding are enough for the hint to change to release.
            d.Wait(2 * FRAME);
            Assert.Contains("m_text: Release to flip", d.Screen());
            // Released within tapTime: no throw.
            Headless.PointerUp(540, 300);
            d.Wait(1);
            Assert.Contains("m_text: Press and hold", d.Screen());
            // Held five frames: force01 1/6 of the way from min to max force, one flip.
            Headless.PointerDown(540, 300);
            d.Wait(6 * FRAME);
            Headless.PointerUp(540, 300);
            d.Wait(2);
            Assert.Contains("m_text: Each flip gives gold", d.Screen());
        }
    }

    [Fact]
    public void SlingModeDrawsThePointerWhileDragging() {
        using(var d = Play("knife00", "sling")) {
            var pointer = View().m_pointerView;
            Assert.False(pointer.m_root.gameObject.activeSelf);
            Headless.PointerDown(540, 300);
            Headless.Frame(FRAME);
            Headless.PointerMove(540, 967);
            d.Wait(2 * FRAME);
            Assert.True(pointer.m_root.gameObject.activeSelf);
            // The pointer drawn spans the 667-pixel drag, checked to one decimal place.
            Assert.Equal(667, pointer.m_endPoint.anchoredPosition.y - pointer.m_startPoint.anchoredPosition.y, 1);
            Headless.PointerUp(540, 967);
            d.Wait(2);
            Assert.False(pointer.m_root.gameObject.activeSelf);
            Assert.Contains("m_scoreText: 1", d.Screen());
        }
    }

    [Fact]
    public void ChosenSpeedSpinsFaster() {
        using(var d = Play("knife01")) {
            var view = View();
            // The second speed button is hidden until the speeds panel opens, and knife01 offers
            // no third speed.
            Assert.False(view.m_speedViews[1].m_button.gameObject.activeSelf);
            d.Click("m_speedsButton");
            Assert.True(view.m_speedViews[1].m_button.gameObject.activeSelf);
            Assert.False(view.m_speedViews[2].m_button.gameObject.activeSelf);
            Assert.Contains("[analytics] speedChange {speed=NitroKnife}", AppDriver.Output(() => d.Click("m_speedViews1")));
            Assert.True(view.m_speedViews[1].m_selected.activeSelf);
            Assert.False(view.m_speedViews[0].m_selected.activeSelf);
            // The swipe that gives one flip at pepper speed gives two at nitro speed.
            Swipe(d, 444);
            Assert.Contains("m_scoreText: 2", d.Screen());
            // A throw right after a landing short of perfect passes two flips while that
            // success still fades; the counter shows them.
            Swipe(d, 457, 0.7f);
            // A 457-pixel swipe turns about 370 degrees at pepper scale, so it lands short of
            // perfect; the next throw follows within 0.7 s while that success is still fading.
            Swipe(d, 666, 0.8f);
            Assert.Contains("m_text: 2 flips", d.Screen());
        }
    }

    [Fact]
    public void SpeedTutorialWalksThroughTheKnifeModes() {
        using(var d = AppDriver.Returning()) {
            d.Get<IAccount>().AddKnife("knife01");
            d.Get<IAccount>().SetActiveKnife("knife01");
            d.Click("m_playButton");
            Assert.IsType<TutorialSpeedGameScene>(d.top);
            // Input waits while the mask is open.
            Swipe(d, 444);
            // The swipe made while the mask is open is not scored.
            Assert.DoesNotContain("m_scoreText: 1", d.Screen());
            for(int i = 0; i < 2; i++) {
                Assert.Contains("m_hint: Choose speed " + (i + 1), d.Screen());
                // Each loop picks the hinted speed, lands a 444-pixel swipe, then fails with 340
                // pixels to end that mode's round.
                d.Click("m_speedViews" + i);
                Swipe(d, 444);
                Swipe(d, 340);
            }
            Assert.True(d.Get<Tutorial>().Get(Defines.Tutorial.GameSpeed).completed);
            // The results count the last mode's round only: two perfect nitro flips.
            Assert.Contains("[GameResultView]\n  m_scoreText: 2\n  m_bestText: 2\n  m_goldText: 3\n", d.Screen().Replace("\r", ""));
        }
    }

    // Landing rules on Game and Knife directly.

    static Game NewGame(SkillType skill) {
        // A success needs a landing within 30 degrees of a whole turn and a perfect needs 8; the
        // knife has only the pepper mode, so 27 degrees per unit of force applies.
        var game = new Game(new KnifeDef { key = "k", modes = new[] { KnifeMode.PepperKnife }, successDeviation = 30, perfectDeviation = 8, skill = skill });
        // Restart is needed before throwing: it puts the game in a state where canThrow is true
        // and the score is 0.
        game.Restart();
        return game;
    }

    // A pepper knife lands after turning 27 degrees per unit of force (540 deg/s over 2 * force / 40 s).
    static (ThrowInfo? success, float? fail) Throw(Game game, float landingAngle) {
        ThrowInfo? success = null;
        float? fail = null;
        System.Action<ThrowInfo> onSuccess = i => success = i;
        System.Action<float> onFail = d => fail = d;
        game.throwSuccess += onSuccess;
        game.throwFail += onFail;
        var heights = new List<float>();
        game.knife.moved += f => heights.Add(f.senterOfMassY);
        // Dividing by SPIN_PER_SPEED * 2 / GRAVITY turns the wanted landing angle into a force;
        // 735 degrees gives a force of about 27.2.
        game.Throw(landingAngle / (KnifePhysicsModel.SPIN_PER_SPEED * 2 / KnifePhysicsModel.GRAVITY));
        // Game is stepped by hand, one 1/30 s frame at a time, until the knife is stuck or fallen.
        while(game.knife.state == Knife.State.Flying)
            game.Update(FRAME);
        // The handlers are removed so a later Throw on the same game does not write into this
        // call's locals.
        game.throwSuccess -= onSuccess;
        game.throwFail -= onFail;
        // The recorded heights start above zero and end within 0.01, so the knife really flew and
        // came back down.
        Assert.True(heights.Count >= 2 && heights[0] > 0 && System.Math.Abs(heights[heights.Count - 1]) < 0.01f);
        return (success, fail);
    }

    [Fact]
    public void SuccessCountsFlipsWithoutPerfectOrSkill() {
        var game = NewGame(SkillType.DoubleGold);
        // 735 is two turns plus 15 degrees: within 30, so a success of two flips, but beyond 8, so
        // no perfect, no skill and no skill gold.
        var info = Throw(game, 735).success.Value;
        Assert.Equal(2, info.flips);
        Assert.Equal(0, info.perfectRow);
        Assert.Equal(SkillType.None, info.skill);
        Assert.Equal(2, info.flipsGold);
        Assert.Equal(0, info.skillGold);
        Assert.Equal(2, game.score);
        Assert.Equal(Knife.State.Stuck, game.knife.state);
        Assert.True(game.canThrow);
    }

    [Fact]
    public void PerfectRowFiresTheSkillAndScoreStepsPay() {
        var game = NewGame(SkillType.DoubleGold);
        // 365 is one turn plus 5 degrees, a perfect landing: the row starts at 1 and DoubleGold
        // fires with 2 skill gold.
        var first = Throw(game, 365).success.Value;
        Assert.Equal(1, first.perfectRow);
        Assert.Equal(SkillType.DoubleGold, first.skill);
        Assert.Equal(2, first.skillGold);
        // 355 is 5 degrees short of a turn, still perfect, so the row grows to 2.
        var second = Throw(game, 355).success.Value;
        Assert.Equal(2, second.perfectRow);
        Assert.Equal(1 + 2, second.skillGold);
        // 1460 is four turns plus 20 degrees, a plain success that brings the score from 2 to 6.
        Throw(game, 1440 + 20);
        // The same throw again takes the score from 6 to 10, pays one extra score step and, not
        // being perfect, resets the row to 0.
        var fourth = Throw(game, 1440 + 20).success.Value;
        Assert.Equal(10, fourth.score);
        Assert.Equal(1, fourth.extraStep);
        Assert.Equal(Game.SCORE_STEP_GOLD, fourth.extraStepGold);
        Assert.Equal(0, fourth.perfectRow);
    }

    [Fact]
    public void FailGivesTheDeviationAndEndsTheRoundUntilRestart() {
        var game = NewGame(SkillType.None);
        // 270 degrees is 90 short of a whole turn, so the fail reports -90, the knife has fallen
        // and no throw is allowed until Restart.
        Assert.Equal(-90, Throw(game, 270).fail.Value, 2);
        Assert.Equal(Knife.State.Fallen, game.knife.state);
        Assert.False(game.canThrow);
        game.Restart();
        Assert.True(game.canThrow);
        Assert.Equal(0, game.score);
        // Within the deviation but without a whole flip is still a fail.
        Assert.Equal(20, Throw(game, 20).fail.Value, 2);
        game.Restart();
        // 391 is one turn plus 31 degrees, just past the 30-degree success range, so it fails with
        // 31.
        Assert.Equal(31, Throw(game, 391).fail.Value, 2);
    }
}
