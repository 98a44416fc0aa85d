/*
 * Drives survival rounds through the Play harness and checks scoring, the forbid tile, the change
 * at the thirtieth pass with its time limit and revive, the streak sounds, keeping the best score,
 * and the interstitial timer. Each test opens a returning player's session in a using block, so it
 * is disposed at the end. It then moves the round on with Pass, TapLane and Frames and reads back
 * Score, GameOver, the log and PlayerPrefs.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The rules that the survival round and its ads rest on.
public class RuleTests
{
    /// <summary>
    /// Pulls sound names out of the harness log: every sound line starts with the eight-character
    /// prefix "[sound] ", so Substring(8) leaves just the name.
    /// </summary>
    static string[] Sounds(Play play)
    {
        return play.Lines.Where(l => l.StartsWith("[sound] ")).Select(l => l.Substring(8)).ToArray();
    }

    [Fact]
    public void ForbidSymbolAllowsAnyLaneButItsOwn()
    {
        using (var play = Play.Returning())
        {
            play.StartSurvival();
            // With the Forbid tag on the right lane's tile, any other lane scores, taking the
            // score to 2; after the next pass reaches 3, tapping the lane named by Last's tag ends
            // the round and the score stays 3.
            play.TileAt(play.RightLane).GetChild(1).tag = "Forbid";
            play.Pass(1);
            play.TapLane(Play.Lanes.First(lane => lane != play.Last.tag));
            Assert.Equal(2, play.Score);
            play.TileAt(play.RightLane).GetChild(1).tag = "Forbid";
            play.Pass(1);
            play.TapLane(play.Last.tag);
            Assert.True(play.GameOver);
            Assert.Equal(3, play.Score);
        }
    }

    [Fact]
    public void ThirtiethPassTurnsRowsToColumnsAtTheTimeFloorAndRunningOutMissesUntilRevived()
    {
        using (var play = Play.Returning())
        {
            play.StartSurvival();
            // Twenty-nine passes stop one short of the change, so the tile count and the other
            // lanes' tiles are captured here to compare after the thirtieth.
            play.Pass(29);
            Transform container = MenuPanel.instance.manager.transform.Find("itemContainer");
            int tiles = container.childCount;
            string lane = play.RightLane;
            Transform[] others = Play.Lanes.Where(l => l != lane).Select(play.TileAt).ToArray();
            play.Pass(1);
            Assert.Equal(30, play.Score);
            // The thirtieth pass removes two tiles from itemContainer and brings the other lanes'
            // tiles to the tap line.
            Assert.Equal(tiles - 2, container.childCount);
            Assert.All(others, tile => Assert.Equal(Play.TapLine, tile.position.y));

            // The round survives 2.4 − 0.35 = 2.05 s but not 0.2 s more, so the limit lies between
            // 2.05 and 2.25 s.
            play.Frames(2.4f - 0.35f);
            Assert.False(play.GameOver);
            play.Frames(0.2f);
            Assert.True(play.GameOver);
            // Two seconds later the revive panel shows; after revive and three seconds the next
            // pass counts, taking the score from 30 to 31.
            play.Frames(2);
            Assert.True(play.Active("Canvas/gamePanel/relivePanel"));
            play.Click("Canvas/gamePanel/relivePanel/reliveBtn");
            play.Frames(3);
            play.Pass(1);
            Assert.Equal(31, play.Score);
        }
    }

    [Fact]
    public void QuickTapsRaiseTheStreakSoundAndASlowTapStartsItAgain()
    {
        using (var play = Play.Returning())
        {
            play.StartSurvival();
            play.Pass(12);
            // The 1.3 s pause breaks the streak, so both passes after it play click1 again.
            play.Frames(1.3f);
            play.Pass(2);
            // Only sounds after the newgame cue are compared.
            string[] sounds = Sounds(play).SkipWhile(s => s != "newgame").Skip(1).ToArray();
            Assert.Equal(new[] { "click1", "click2", "click3", "click4", "click5", "click6", "click7", "good", "great", "perfect", "amazing", "unbelievable", "unbelievable", "click1", "click1" }, sounds);
        }
    }

    [Fact]
    public void BestScoreIsKeptWhenNotBeaten()
    {
        using (var play = Play.Returning())
        {
            // A stored best of 5, above the three points scored, must be unchanged after game
            // over.
            PlayerPrefs.SetInt("bestScore", 5);
            play.StartSurvival();
            play.Pass(3);
            play.TapLane(play.WrongLane);
            Assert.True(play.GameOver);
            Assert.Equal(5, PlayerPrefs.GetInt("bestScore"));
        }
    }

    [Fact]
    public void InterstitialAdShowsOnAPressAfterThreeMinutesOfPlay()
    {
        using (var play = Play.Returning())
        {
            play.Click("Canvas/menuPanel/survivalBtn/forwardImage");
            // 180 s of play reaches three minutes; the pause press and a 0.6 s wait come before
            // the tap that shows the ad.
            play.Frames(180);
            play.Click("Canvas/gamePanel/pauseBtn");
            play.Frames(0.6f);
            play.TapLane("Left");
            Assert.Contains("[ad] YOUR_INTERSTITIAL_AD_UNIT_ID", play.Log);
            // Showing the ad brings SeldeZo.instance.timer back to within one second.
            Assert.InRange(SeldeZo.instance.timer, 0, 1);
        }
    }
}
