/*
 * Plays whole rounds through the Play harness: it taps lanes, clicks buttons and advances
 * simulated time, then checks score, tile positions, panels, PlayerPrefs and the harness log.
 * Positions are measured against Play.TapLine, so offsets such as -5, +5 and +31 show how far the
 * board moved. Every test starts from Play.Returning() except the first tutorial test, which
 * starts from a fresh Play.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Survival round, pause, end of round, revival, tutorial, interstitial ads.
public class RoundTests
{
    [Fact]
    public void SurvivalRoundScoresRightLanesAndAMissRollsBackAndSavesTheBest()
    {
        using (var play = Play.Returning())
        {
            play.Click("Canvas/menuPanel/survivalBtn/forwardImage");
            Assert.Equal(Play.TapLine, play.TileAt("Middle").position.y);
            Assert.Equal(1, play.Get<Transform>("Canvas/gamePanel/sliderLeft").localScale.y);
            play.TapLane("Middle");
            // The first tap starts the left slider shrinking from 1, and right after it the slider
            // sits between 0.9 and 0.99.
            Assert.InRange(play.Get<Transform>("Canvas/gamePanel/sliderLeft").localScale.y, 0.9f, 0.99f);
            play.Pass(3);
            Assert.Equal(3, play.Score);
            Assert.Contains("[sound] click3", play.Log);
            Transform last = play.Last;
            Transform wrong = play.TileAt(play.WrongLane);
            // After three scored steps the last tapped tile is 5 below the tap line. The miss
            // below moves it back up by 5 and puts the wrong tile 5 above the line, and both end
            // partly transparent.
            Assert.Equal(Play.TapLine - 5, last.position.y, 3);
            play.TapLane(play.WrongLane, 0.4f);
            Assert.True(play.GameOver);
            Assert.Equal(3, play.Score);
            Assert.Equal(Play.TapLine, last.position.y, 3);
            Assert.Equal(Play.TapLine + 5, wrong.position.y, 3);
            Assert.NotEqual(1, last.GetComponent<SpriteRenderer>().color.a);
            Assert.NotEqual(1, wrong.GetComponent<SpriteRenderer>().color.a);
            Assert.Equal(3, PlayerPrefs.GetInt("bestScore"));
        }
    }

    [Fact]
    public void PauseSlidesTheBoardAwayAndBackOrReturnsToTheMenu()
    {
        using (var play = Play.Returning())
        {
            play.StartSurvival();
            play.Pass(2);
            Transform tile = play.TileAt(play.RightLane);
            play.Click("Canvas/gamePanel/pauseBtn");
            int clicks = play.Count("[sound] clickBtn");
            play.Click("Canvas/gamePanel/pauseBtn");
            Assert.Equal(clicks, play.Count("[sound] clickBtn"));
            play.Frames(0.6f);
            // 0.6 s after pausing, the board has slid to 31 above the tap line and the pause
            // buttons sit in the lanes: back on the right, menu on the left.
            Assert.Equal(Play.TapLine + 31, tile.position.y, 3);
            Assert.Equal("backBtn", play.TileAt("Right").name);
            Assert.Equal("menuBtn", play.TileAt("Left").name);

            play.TapLane("Right", 0.7f);
            Assert.Equal(Play.TapLine, tile.position.y, 3);
            Assert.False(MenuPanel.instance.manager.pause);
            play.Pass(1);
            Assert.Equal(3, play.Score);

            play.Click("Canvas/gamePanel/pauseBtn");
            play.Frames(0.6f);
            play.TapLane("Left", 0.7f);
            Assert.True(play.Active("Canvas/menuPanel"));
            Assert.False(play.Active("Canvas/gamePanel"));
        }
    }

    [Fact]
    public void EndOfRoundButtonsRestartOpenTheStoresAndReturnToTheMenu()
    {
        using (var play = Play.Returning())
        {
            play.StartSurvival();
            play.Pass(1);
            // The 2.2 s after the miss leave the revival panel up, so refuseBtn can still be
            // clicked.
            play.TapLane(play.WrongLane, 2.2f);
            play.Click("Canvas/gamePanel/relivePanel/refuseBtn");
            play.Frames(0.6f);
            int clicks = play.Count("[sound] clickBtn");
            play.Click("Canvas/gamePanel/pauseBtn");
            Assert.Equal(clicks, play.Count("[sound] clickBtn"));
            Assert.Equal("restartBtn", play.TileAt("Right").name);
            // Host.Tap at x -4 and x 4, both at y -5, hits the two store buttons on the end
            // screen, and each logs its own link.
            Host.Tap(-4, -5);
            Assert.Contains("[url] https://store.example/android/jump-game", play.Log);
            Host.Tap(4, -5);
            Assert.Contains("[url] https://store.example/android/escape-game", play.Log);

            play.TapLane("Right", 1);
            Assert.False(play.GameOver);
            Assert.Equal(0, play.Score);
            Assert.Equal("startItem(Clone)", play.TileAt("Middle").name);
            play.TapLane("Middle");
            play.TapLane(play.WrongLane, 2.2f);
            play.Click("Canvas/gamePanel/relivePanel/refuseBtn");
            play.Frames(0.6f);
            play.TapLane("Left", 1);
            Assert.True(play.Active("Canvas/menuPanel"));
        }
    }

    [Fact]
    public void RevivalShowsTheRewardedAdAndRestoresTheBoardOnceARound()
    {
        using (var play = Play.Returning())
        {
            play.StartSurvival();
            play.Pass(2);
            play.TapLane(play.WrongLane, 2.3f);
            Assert.True(play.Active("Canvas/gamePanel/relivePanel"));
            play.Frames(1);
            // The revival countdown drains its fill: one second after the panel shows, the fill is
            // between 0.1 and 0.4.
            Assert.InRange(play.Get<Image>("Canvas/gamePanel/relivePanel/reliveBtn/Image").fillAmount, 0.1f, 0.4f);
            play.Click("Canvas/gamePanel/relivePanel/reliveBtn");
            Assert.Contains("[ad] RELIVE_AD_UNIT_ID", play.Log);
            Assert.False(play.Active("Canvas/gamePanel/relivePanel"));
            // Three seconds after the ad, the board is restored with the last tile back at 5 below
            // the tap line, and play resumes from score 2.
            play.Frames(3);
            Assert.False(play.GameOver);
            Assert.Equal(Play.TapLine - 5, play.Last.position.y, 3);
            play.Pass(1);
            Assert.Equal(3, play.Score);

            // A second miss in the same round skips the revival panel and goes straight to the end
            // buttons.
            play.TapLane(play.WrongLane, 4);
            Assert.False(play.Active("Canvas/gamePanel/relivePanel"));
            Assert.Equal("restartBtn", play.TileAt("Right").name);
        }
    }

    [Fact]
    public void TutorialGuidesToTwentyThenStartsSurvivalOnceAndTheMenuAfter()
    {
        using (var play = new Play())
        {
            play.UntilGame();
            var guides = new System.Collections.Generic.List<string>();
            var symbols = new System.Collections.Generic.List<string>();
            const string guide = "Canvas/gamePanel/guidePanel";
            // Loops until four guides have been seen and the last one is closed. Each pass either
            // dismisses a guide, taps the start tile when nothing has been tapped yet, or checks
            // which lanes hold tiles and taps the right one.
            while (guides.Count < 4 || play.Active(guide))
            {
                if (play.Active(guide))
                {
                    // Keys each guide by the score it appeared at plus the first 8 characters of
                    // its text, matched below at scores 0, 10, 15 and 20.
                    guides.Add(play.Score + ":" + play.Text(guide + "/guideBg/Text").Substring(0, 8));
                    play.Click(guide + "/okBtn/forwardImage");
                    continue;
                }
                if (play.Last == null)
                {
                    play.TapLane("Middle");
                    continue;
                }
                string[] tappable = Play.Lanes.Where(lane => play.TileAt(lane) != null).ToArray();
                // With a Forbid symbol, every lane except the last tapped tile's tag must hold a
                // tile. Otherwise only the lane named by the symbol does.
                Assert.Equal(play.Symbol == "Forbid" ? Play.Lanes.Where(l => l != play.Last.tag) : new[] { play.Symbol }, tappable);
                play.TapLane(play.RightLane);
                Assert.InRange(guides.Count, 1, 4);
                symbols.Add(play.Score + ":" + play.Last.GetChild(1).name);
            }
            Assert.Equal(new[] { "0:Tap the ", "10:New symb", "15:A forbid", "20:Well don" }, guides);
            Assert.Equal(20, play.Score);
            // Arrow or word symbols appear at some score starting with 1, and no arrow appears at
            // or before score 10.
            Assert.Contains(symbols, s => s.StartsWith("1") && (s.Contains(":arrow") || s.Contains(":word")));
            Assert.DoesNotContain(symbols, s => s.Contains(":arrow") && int.Parse(s.Split(':')[0]) <= 10);
            play.Click("Canvas/gamePanel/guideBtn");
            Assert.True(play.Active("Canvas/gamePanel/itemPanel"));
            play.Click("Canvas/gamePanel/itemPanel/continueBtn/forwardImage");
            Assert.Equal(1, PlayerPrefs.GetInt("guide"));
            Assert.Equal(MenuPanel.Mode.Survival, MenuPanel.instance.mode);
            Assert.Equal(0, play.Score);

            play.TapLane("Middle");
            play.Click("Canvas/gamePanel/guideBtn");
            Assert.True(MenuPanel.instance.manager.pause);
            play.Click("Canvas/gamePanel/itemPanel/continueBtn/forwardImage");
            Assert.False(MenuPanel.instance.manager.pause);
            Assert.False(play.Active("Canvas/gamePanel/itemPanel"));
        }
    }

    [Fact]
    public void TutorialAfterTheFirstReturnsToTheMenu()
    {
        using (var play = Play.Returning())
        {
            play.Click("Canvas/menuPanel/guideBtn/forwardImage");
            play.Click("Canvas/gamePanel/guidePanel/okBtn/forwardImage");
            play.Click("Canvas/gamePanel/guideBtn");
            play.Click("Canvas/gamePanel/itemPanel/continueBtn/forwardImage");
            // From the state Play.Returning() gives, continuing after the tutorial leads back to
            // the menu instead of into survival.
            Assert.True(play.Active("Canvas/menuPanel"));
        }
    }

    [Fact]
    public void InterstitialAdShowsOnTheThirdPressAndItsCloseResetsTheCount()
    {
        using (var play = Play.Returning())
        {
            play.StartSurvival();
            for (int press = 1; press <= 3; press++)
            {
                // Checked before every press, so the ad can only come from the third pause, which
                // leaves through the left lane's menu button.
                Assert.DoesNotContain("[ad]", play.Log);
                play.Click("Canvas/gamePanel/pauseBtn");
                play.Frames(0.6f);
                play.TapLane(press < 3 ? "Right" : "Left", 0.7f);
            }
            Assert.Contains("[ad] YOUR_INTERSTITIAL_AD_UNIT_ID", play.Log);
            // SeldeZo.instance.count is back at 0 once the ad has run.
            Assert.Equal(0, SeldeZo.instance.count);
        }
    }
}
