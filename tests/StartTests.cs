/*
 * Checks the app from launch onward: the splash dots fading, shaking and gathering before the Game
 * scene loads, the defaults and tutorial on a first start, and a later start reading the saved
 * language, palette and best score. It also covers the settings bar, the analytics session across
 * a pause, and the sound table. new Play begins with no saved data, while Play.Returning begins as
 * a player who has started before. Prefs written before Restart are what the restarted session
 * reads.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Splash, main menu, settings, analytics session and sounds.
public class StartTests
{
    [Fact]
    public void SplashFadesInShakesAndMergesIntoTheGameSceneAfterTwoSeconds()
    {
        using (var play = new Play())
        {
            // dots[4] is dot_5, the middle of the nine, whose position is used to detect the
            // shake.
            Image[] dots = Enumerable.Range(1, 9).Select(i => play.Get<Image>("Canvas/logo/dot_" + i)).ToArray();
            Vector3 start = dots[4].transform.position;
            play.Frames(1.9f);
            Assert.All(dots, dot => Assert.Equal(1, dot.color.a, 3));
            // x + y*100 folds both coordinates into one number, so a move on either axis changes
            // it.
            Assert.NotEqual(start.x + start.y * 100, dots[4].transform.position.x + dots[4].transform.position.y * 100);
            // At 1.9 s every dot is opaque but the menu has not loaded yet.
            Assert.Null(play.Find("Canvas/menuPanel"));
            // By 2.7 s the Game scene has loaded and the logo is gone.
            play.Frames(0.8f);
            Assert.Contains("[scene] Game", play.Log);
            Assert.Null(play.Find("Canvas/logo"));
            // Dots form groups of three starting at 0, 3 and 6; the second and third of each group
            // must sit within 0.75 and 1.5 units horizontally of the first.
            foreach (int group in new[] { 0, 3, 6 })
            {
                Assert.InRange(dots[group + 1].transform.position.x - dots[group].transform.position.x, -0.75f, 0.75f);
                Assert.InRange(dots[group + 2].transform.position.x - dots[group].transform.position.x, -1.5f, 1.5f);
            }
        }
    }

    [Fact]
    public void FirstStartInitialisesSavedDataAndOpensTheTutorial()
    {
        using (var play = new Play())
        {
            // UntilGame runs past the splash; a first start must save FirstTime, the first
            // scheme's left colour, music on, language 0 for Simplified Chinese or 1 otherwise,
            // and guide 0, then put the menu in Guide mode.
            play.UntilGame();
            Assert.Equal(1, PlayerPrefs.GetInt("FirstTime"));
            Assert.Equal(Scenes.Schemes[0][0].r, PlayerPrefs.GetFloat("left_r"));
            Assert.Equal(1, PlayerPrefs.GetInt("music"));
            Assert.Equal(Application.systemLanguage == SystemLanguage.ChineseSimplified ? 0 : 1, PlayerPrefs.GetInt("language"));
            Assert.Equal(0, PlayerPrefs.GetInt("guide"));
            Assert.Equal(MenuPanel.Mode.Guide, MenuPanel.instance.mode);
            Assert.True(play.Active("Canvas/gamePanel/guidePanel"));
            Assert.StartsWith("Tap the start tile", play.Text("Canvas/gamePanel/guidePanel/guideBg/Text"));
        }
    }

    [Fact]
    public void LaterStartShowsTheMenuInTheSavedLanguagePaletteAndBestScore()
    {
        Play first = Play.Returning();
        // These prefs sit between Returning and Restart, so the new session starts from language
        // 0, best score 12 and the third scheme's left colour.
        PlayerPrefs.SetInt("language", 0);
        PlayerPrefs.SetInt("bestScore", 12);
        PlayerPrefs.SetFloat("left_r", Scenes.Schemes[2][0].r);
        using (var play = first.Restart())
        {
            Assert.True(play.Active("Canvas/menuPanel"));
            Assert.Equal("生存模式", play.Text("Canvas/menuPanel/survivalBtn/Text"));
            Assert.Equal("最高分：12", play.Text("Canvas/menuPanel/survivalBtn/bestScoreText"));
            // Language 0 also changes the battle button's font and the logo sprite.
            Assert.Equal("Chinese", play.Get<Text>("Canvas/menuPanel/battleBtn/Text").font.name);
            Assert.Equal("c_logo", play.Get<Image>("Canvas/menuPanel/logo").sprite.name);
            // The bottom bar's left colour takes its red channel from the saved left_r, compared
            // to four places.
            Assert.Equal(Scenes.Schemes[2][0].r, play.Get<Image>("Canvas/menuPanel/colorBar_bottom/leftColor").color.r, 4);
        }
    }

    [Fact]
    public void SettingsOpenTheBarToggleMusicAndSwitchLanguage()
    {
        using (var play = Play.Returning())
        {
            const string bar = "Canvas/menuPanel/setBtn/setBar";
            play.Click("Canvas/menuPanel/setBtn");
            Assert.True(play.Active(bar));
            // The music button mutes the audio, swaps its sprite and saves music as 0; a second
            // press reverses all three.
            play.Click(bar + "/musicBtn");
            Assert.True(MusicManager.instance._audio.mute);
            Assert.Equal("声音关", play.Get<Image>(bar + "/musicBtn").sprite.name);
            Assert.Equal(0, PlayerPrefs.GetInt("music"));
            play.Click(bar + "/musicBtn");
            Assert.False(MusicManager.instance._audio.mute);
            Assert.Equal(1, PlayerPrefs.GetInt("music"));

            play.Click(bar + "/chineseBtn");
            Assert.Equal("对战模式", play.Text("Canvas/menuPanel/battleBtn/Text"));
            Assert.Equal("c_logo", play.Get<Image>("Canvas/menuPanel/logo").sprite.name);
            Assert.Equal(0, PlayerPrefs.GetInt("language"));
            Assert.True(play.Find(bar + "/chineseBtn/tick").activeSelf);
            // Pressing the language already chosen plays no clickBtn sound, so the count before
            // and after is equal.
            int clicks = play.Count("[sound] clickBtn");
            play.Click(bar + "/chineseBtn");
            Assert.Equal(clicks, play.Count("[sound] clickBtn"));

            // Pressing setBtn again hides the bar.
            play.Click("Canvas/menuPanel/setBtn");
            Assert.False(play.Active(bar));
        }
    }

    [Fact]
    public void AnalyticsSessionStopsInTheBackgroundAndStartsAgain()
    {
        using (var play = new Play())
        {
            play.UntilGame();
            Assert.Contains("[analytics] session started, channel GooglePlay", play.Log);
            // Pausing the engine must end the log with the stop line and unpausing with a new
            // start line; carriage returns are stripped so the ending check holds for either line
            // ending.
            Engine.Pause(true);
            Assert.EndsWith("[analytics] session stopped\n", play.Log.Replace("\r", ""));
            Engine.Pause(false);
            Assert.EndsWith("[analytics] session started, channel GooglePlay\n", play.Log.Replace("\r", ""));
        }
    }

    [Fact]
    public void SoundsAreLoadedByNameAndPlayedUnlessMuted()
    {
        using (var play = Play.Returning())
        {
            // The table holds fifteen sounds; a named one-shot is logged, but nothing is logged
            // while the source is muted.
            Assert.Equal(15, MusicManager.instance.dict.Count);
            MusicManager.instance.PlayOneShot("unbelievable");
            Assert.EndsWith("[sound] unbelievable\n", play.Log.Replace("\r", ""));
            MusicManager.instance._audio.mute = true;
            MusicManager.instance.PlayOneShot("win");
            Assert.DoesNotContain("[sound] win", play.Log);
        }
    }
}
