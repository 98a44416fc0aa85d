/*
 * Drives the menu through the Play harness to check the colour-scheme panel and the rating prompt,
 * reading results from scene objects, PlayerPrefs and the harness log. Each test starts from
 * Play.Returning() and calls Restart() to see what survives a relaunch, writing PlayerPrefs
 * beforehand to set up that relaunch. Marked is the shared probe for which scheme the panel shows
 * as chosen.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Colour schemes and rating.
public class MenuTests
{
    const string Panel = "Canvas/colorPanel";

    /// <summary>
    /// A bar counts as marked only when its select icon is active and its frame is enabled. Bars
    /// are numbered from color_1, so bar i belongs to Schemes[i - 1].
    /// </summary>
    static string[] Marked(Play play)
    {
        return Enumerable.Range(1, Scenes.Schemes.Length).Select(i => Panel + "/colorBar/color_" + i)
            .Where(scheme => play.Find(scheme + "/selectBtn/select").activeSelf && play.Get<Image>(scheme + "/selectFrame").enabled).ToArray();
    }

    [Fact]
    public void ChosenSchemeIsSavedMarkedAndColoursTheMenuAndTheRound()
    {
        Play first = Play.Returning();
        first.Click("Canvas/menuPanel/colorBtn");
        Assert.False(first.Active("Canvas/menuPanel"));
        Assert.Equal(0, first.Find(Panel).transform.position.y);
        Assert.Equal(new[] { Panel + "/colorBar/color_1" }, Marked(first));
        first.Click(Panel + "/colorBar/color_3/selectBtn");
        // color_3 is the third bar, hence Schemes[2]. The preview's middle uses entry 1 and the
        // saved right_b key uses entry 2.
        Color[] scheme = Scenes.Schemes[2];
        Assert.Equal(scheme[1].g, first.Get<Image>(Panel + "/selectedColor/middle").color.g, 4);
        Assert.Equal(scheme[2].b, PlayerPrefs.GetFloat("right_b"));
        Assert.Equal(new[] { Panel + "/colorBar/color_3" }, Marked(first));

        first.Click(Panel + "/backBtn");
        Assert.False(first.Active(Panel));
        Assert.True(first.Active("Canvas/menuPanel"));
        Assert.Equal(scheme[0].r, first.Get<Image>("Canvas/menuPanel/colorBar_top/leftColor").color.r, 4);
        Assert.Equal(scheme[2].r, first.Get<Image>("Canvas/menuPanel/battleBtn").color.r, 4);
        first.StartSurvival();
        Assert.Equal(scheme[1].g, first.Get<SpriteRenderer>("Manager(Clone)/spriteBg/middle").color.g, 4);
        Transform tile = first.TileAt("Left");
        // A symbol takes the scheme entry at the index of its second child's tag in Play.Lanes, so
        // a tag equal to Play.Lanes[1] expects scheme[1].
        Color expected = scheme[System.Array.IndexOf(Play.Lanes, tile.GetChild(1).tag)];
        Assert.Equal(expected.r, tile.GetChild(1).GetComponent<SpriteRenderer>().color.r, 4);

        using (var play = first.Restart())
        {
            play.Click("Canvas/menuPanel/colorBtn");
            Assert.Equal(new[] { Panel + "/colorBar/color_3" }, Marked(play));
        }
    }

    [Fact]
    public void SavedPaletteOfNoSchemeMarksNoneUntilOneIsChosen()
    {
        Play first = Play.Returning();
        PlayerPrefs.SetFloat("left_r", 0.123f);
        using (var play = first.Restart())
        {
            play.Click("Canvas/menuPanel/colorBtn");
            Assert.Empty(Marked(play));
            play.Click(Panel + "/colorBar/color_2/selectBtn");
            Assert.Equal(new[] { Panel + "/colorBar/color_2" }, Marked(play));
        }
    }

    [Fact]
    public void RatePromptAtThirtyLightsStarsAndOpensTheStoreForFourOrFive()
    {
        Play first = Play.Returning();
        // With no best score set yet, the rate button opens the store link at once and no prompt
        // panel appears.
        first.Click("Canvas/menuPanel/rateBtn");
        Assert.Contains("[url] " + URL.GooglePlay, first.Log);
        Assert.False(first.Active("Canvas/menuPanel/ratePanel"));
        // A best score of 30, saved before the relaunch, is what makes the prompt show on the next
        // start.
        PlayerPrefs.SetInt("bestScore", 30);
        Play second = first.Restart();
        const string rate = "Canvas/menuPanel/ratePanel/panel";
        Assert.True(second.Active(rate));
        // Clicking star 5 and then star 4 leaves four lights on, so the last click sets the
        // rating, not the highest one.
        second.Click(rate + "/star_5");
        second.Click(rate + "/star_4");
        Assert.Equal(new[] { true, true, true, true, false }, Enumerable.Range(1, 5).Select(i => second.Find(rate + "/star_" + i + "/light").activeSelf));
        second.Click(rate + "/rateBtn");
        Assert.Contains("[url] " + URL.GooglePlay, second.Log);
        Assert.False(second.Active(rate));
        Assert.Equal(1, PlayerPrefs.GetInt("rate"));
        using (var play = second.Restart())
        {
            Assert.False(play.Active(rate));
        }
    }

    [Fact]
    public void RatingBelowFourStarsClosesThePromptWithoutTheStore()
    {
        Play first = Play.Returning();
        PlayerPrefs.SetInt("bestScore", 31);
        using (var play = first.Restart())
        {
            const string rate = "Canvas/menuPanel/ratePanel/panel";
            play.Click(rate + "/star_3");
            play.Click(rate + "/rateBtn");
            Assert.False(play.Active(rate));
            Assert.DoesNotContain("[url]", play.Log);
            Assert.Equal(1, PlayerPrefs.GetInt("rate"));
        }
    }
}
