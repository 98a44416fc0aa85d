// The engine's part that its editor would hold: the scenes "Logo" and "Game" and the prefabs that
// src/ looks up, built in code with the names, components, tags and starting states that src/ reads.
// Art is a blank placeholder.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
    // The colour schemes of the colour panel; the first is the menu's starting palette.
    public static readonly Color[][] Schemes =
    {
        new[] { new Color(0.96f, 0.36f, 0.36f), new Color(0.98f, 0.8f, 0.3f), new Color(0.3f, 0.65f, 0.95f) },
        new[] { new Color(0.55f, 0.8f, 0.35f), new Color(0.95f, 0.55f, 0.2f), new Color(0.6f, 0.4f, 0.85f) },
        new[] { new Color(0.2f, 0.75f, 0.7f), new Color(0.95f, 0.45f, 0.65f), new Color(0.35f, 0.4f, 0.6f) },
        new[] { new Color(0.9f, 0.3f, 0.55f), new Color(0.4f, 0.85f, 0.6f), new Color(0.95f, 0.7f, 0.25f) },
    };

    /// <summary>
    /// The order matters. The index places each background lane at x = (i - 1) × 4, that is -4, 0
    /// and 4. It also picks the tag of each mixed symbol.
    /// </summary>
    static readonly string[] Lanes = { "Left", "Middle", "Right" };

    public static void Register()
    {
        // Scenes are handed over as builder methods rather than built here; the prefabs, by
        // contrast, are built at once in RegisterPrefabs.
        Engine.RegisterScene("Logo", BuildLogo);
        Engine.RegisterScene("Game", BuildGame);
        RegisterPrefabs();
    }

    /// <summary>
    /// Components are added in the given order before the object is parented. Children keep their
    /// creation order, which is the order Show prints them and GetChild counts them. A null parent
    /// leaves a root object.
    /// </summary>
    static GameObject Node(Transform parent, string name, params Type[] components)
    {
        var go = new GameObject(name);
        foreach (Type type in components)
        {
            go.AddComponent(type);
        }
        if (parent != null)
        {
            go.transform.SetParent(parent);
        }
        return go;
    }

    /// <summary>
    /// Returns the same object, so it can wrap a Node call inline. Children created under it later
    /// stay active themselves but are inactive in the hierarchy until it is shown.
    /// </summary>
    static GameObject Hidden(GameObject go)
    {
        go.SetActive(false);
        return go;
    }

    static void SetField(Component target, string field, object value)
    {
        // Looks the field up by name on the object's runtime type, private fields included. A
        // wrong name makes GetField return null and SetValue throw NullReferenceException, so a
        // renamed field fails when the scene is built, not at compile time.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }

    static void BuildLogo()
    {
        // The SDK object carries the "SDK" tag, so it can be found by tag; its channel is set as
        // soon as the component exists.
        GameObject sdk = Node(null, "SDK", typeof(TDSDK), typeof(SeldeZo));
        sdk.tag = "SDK";
        sdk.GetComponent<TDSDK>()._channel = TDSDK._Channel.GooglePlay;
        Transform canvas = Node(null, "Canvas").transform;
        GameObject logo = Node(canvas, "logo", typeof(LogoUI));
        var dots = new Image[9];
        // Nine dots centred on the logo, 1.5 apart: dot_1 at x = -6, dot_5 at 0, dot_9 at 6. They
        // are white with alpha 0, so they start invisible.
        for (int i = 0; i < 9; i++)
        {
            GameObject dot = Node(logo.transform, "dot_" + (i + 1), typeof(Image));
            dot.transform.localPosition = new Vector3((i - 4) * 1.5f, 0);
            dots[i] = dot.GetComponent<Image>();
            dots[i].color = new Color(1, 1, 1, 0);
        }
        // The dots reach LogoUI through SetField under the name img_ShakeArr. TargetSceneName
        // names "Game", the other registered scene.
        SetField(logo.GetComponent<LogoUI>(), "img_ShakeArr", dots);
        logo.GetComponent<LogoUI>().TargetSceneName = "Game";
    }

    static void BuildGame()
    {
        // The tag lets Camera.main find this camera through FindGameObjectWithTag.
        Node(null, "Main Camera", typeof(Camera)).tag = "MainCamera";
        Node(null, "MusicManager", typeof(MusicManager), typeof(AudioSource));
        Node(null, "MyNetwork", typeof(MyNetwork));
        Node(null, "SendReceive", typeof(SendReceive));
        Transform canvas = Node(null, "Canvas").transform;
        // Only the menu panel is left active; the colour, game and room panels are built hidden.
        BuildMenu(canvas);
        BuildColorPanel(canvas);
        BuildGamePanel(canvas);
        BuildRoomPanel(canvas);
    }

    static void ColorBar(Transform parent, string name, Color[] colors, params string[] names)
    {
        // There are always three children, so colors and names must hold at least three entries or
        // the loop throws IndexOutOfRangeException.
        Transform bar = Node(parent, name, typeof(Image)).transform;
        for (int i = 0; i < 3; i++)
        {
            Node(bar, names[i], typeof(Image)).GetComponent<Image>().color = colors[i];
        }
    }

    static void ModeButton(Transform menu, string name, float y)
    {
        // The Button sits on the child forwardImage, not on the mode button itself, so a click
        // path ends in ".../survivalBtn/forwardImage". y places the three buttons 2 apart:
        // survival at 2, battle at 0, guide at -2.
        Transform btn = Node(menu, name, typeof(Image)).transform;
        btn.localPosition = new Vector3(0, y);
        Node(btn, "forwardImage", typeof(Button), typeof(Image));
        Node(btn, "Text", typeof(Text));
    }

    static void BuildMenu(Transform canvas)
    {
        Transform menu = Node(canvas, "menuPanel", typeof(MenuPanel), typeof(CanvasGroup)).transform;
        Node(menu, "logo", typeof(Image));
        ColorBar(menu, "colorBar_top", Schemes[0], "leftColor", "middleColor", "rightColor");
        ColorBar(menu, "colorBar_bottom", Schemes[0], "leftColor", "middleColor", "rightColor");
        Node(menu, "rateBtn", typeof(Button), typeof(Image));
        Node(menu, "colorBtn", typeof(Button), typeof(Image));
        Transform setBtn = Node(menu, "setBtn", typeof(Button), typeof(Image)).transform;
        // The settings bar and both language ticks start hidden.
        Transform setBar = Hidden(Node(setBtn, "setBar", typeof(Image))).transform;
        Node(setBar, "musicBtn", typeof(Button), typeof(Image));
        foreach (string language in new[] { "chineseBtn", "englishBtn" })
        {
            Hidden(Node(Node(setBar, language, typeof(Button), typeof(Image)).transform, "tick", typeof(Image)));
        }
        ModeButton(menu, "survivalBtn", 2);
        // Find looks up a direct child by name: here, the survival button ModeButton has just
        // made.
        Node(menu.Find("survivalBtn"), "bestScoreText", typeof(Text));
        ModeButton(menu, "battleBtn", 0);
        ModeButton(menu, "guideBtn", -2);
        // The rate panel starts hidden; its five stars, star_1 to star_5, each hold a hidden
        // light.
        Transform rate = Node(Hidden(Node(menu, "ratePanel", typeof(RatePanel))).transform, "panel", typeof(Image)).transform;
        // This is a second rateBtn, under ratePanel/panel, separate from the menu's own. Its label
        // is nested as rateBtn/Image/Text.
        Node(Node(Node(rate, "rateBtn", typeof(Button)).transform, "Image", typeof(Image)).transform, "Text", typeof(Text));
        for (int i = 1; i <= 5; i++)
        {
            Hidden(Node(Node(rate, "star_" + i, typeof(Button), typeof(Image)).transform, "light", typeof(Image)));
        }
        Node(rate, "Text", typeof(Text));
    }

    static void BuildColorPanel(Transform canvas)
    {
        Transform panel = Hidden(Node(canvas, "colorPanel", typeof(ColorPanel))).transform;
        panel.localPosition = new Vector3(0, 20);
        Node(panel, "backBtn", typeof(Button), typeof(Image));
        Transform bar = Node(panel, "colorBar").transform;
        // There is one color_N entry per scheme, color_1 to color_4 for the four schemes. Each
        // gets a SelectColor, a selectBtn with a hidden select marker, and a selectFrame in that
        // scheme's three colours.
        for (int i = 0; i < Schemes.Length; i++)
        {
            Transform scheme = Node(bar, "color_" + (i + 1), typeof(SelectColor)).transform;
            Hidden(Node(Node(scheme, "selectBtn", typeof(Button), typeof(Image)).transform, "select", typeof(Image)));
            ColorBar(scheme, "selectFrame", Schemes[i], "left", "middle", "right");
        }
        // selectedColor starts on Schemes[0], matching the menu's two colour bars.
        ColorBar(panel, "selectedColor", Schemes[0], "left", "middle", "right");
    }

    static Transform LabelButton(Transform parent, string name)
    {
        // Unlike the parent ModeButton makes, this parent has no Image of its own; the Button is
        // again on forwardImage.
        Transform btn = Node(parent, name).transform;
        Node(btn, "forwardImage", typeof(Button), typeof(Image));
        Node(btn, "Text", typeof(Text));
        return btn;
    }

    static void BuildGamePanel(Transform canvas)
    {
        // The game panel and each sub-panel (stop, guide, item, relive) start hidden, so a
        // sub-panel appears in Show only once both levels are active.
        Transform panel = Hidden(Node(canvas, "gamePanel", typeof(GamePanel), typeof(CanvasGroup))).transform;
        Node(panel, "pauseBtn", typeof(Button), typeof(Image));
        Node(panel, "guideBtn", typeof(Button), typeof(Image));
        Node(panel, "sliderLeft", typeof(Image));
        Node(panel, "sliderRight", typeof(Image));
        Node(panel, "score", typeof(Text));
        Transform stop = Hidden(Node(panel, "stopPanel", typeof(StopPanel), typeof(CanvasGroup))).transform;
        Node(stop, "Text", typeof(Text));
        // menuBtn carries a Text and a CanvasGroup beside its Button, and no Image.
        Node(stop, "menuBtn", typeof(Button), typeof(Text), typeof(CanvasGroup));
        Transform guide = Hidden(Node(panel, "guidePanel", typeof(Image))).transform;
        LabelButton(guide, "okBtn");
        Node(Node(guide, "guideBg", typeof(Image)).transform, "Text", typeof(Text));
        LabelButton(Hidden(Node(panel, "itemPanel", typeof(Image))).transform, "continueBtn");
        Transform relive = Hidden(Node(panel, "relivePanel", typeof(RelivePanel))).transform;
        Transform reliveBtn = Node(relive, "reliveBtn", typeof(Button)).transform;
        Node(reliveBtn, "Text", typeof(Text));
        Node(reliveBtn, "Image", typeof(Image));
        Node(relive, "refuseBtn", typeof(Button), typeof(Text));
    }

    static void BuildRoomPanel(Transform canvas)
    {
        Transform panel = Hidden(Node(canvas, "roomPanel", typeof(RoomPanel), typeof(CanvasGroup))).transform;
        Node(panel, "backBtn", typeof(Button), typeof(Image));
        Node(Node(panel, "createRoomBtn", typeof(Button), typeof(Image)).transform, "Text", typeof(Text));
        Node(Node(panel, "searchRoomBtn", typeof(Button), typeof(Image)).transform, "Text", typeof(Text));
        Node(panel, "nameInput", typeof(InputField));
        Node(panel, "nameText", typeof(Text));
        Node(panel, "hintText", typeof(Text));
        Node(Node(panel, "scrollRect").transform, "content");
        Transform waiting = Node(panel, "waiting").transform;
        // Six images in all: point_L_1 to point_L_3, then point_R_1 to point_R_3.
        foreach (string side in new[] { "L", "R" })
        {
            for (int i = 1; i <= 3; i++)
            {
                Node(waiting, "point_" + side + "_" + i, typeof(Image));
            }
        }
    }

    // A tapped sprite: its box fits a 4-unit lane at scale 1.2.
    static GameObject Tile(string name, bool colliderOn)
    {
        GameObject go = Node(null, name, typeof(SpriteRenderer), typeof(BoxCollider2D));
        BoxCollider2D box = go.GetComponent<BoxCollider2D>();
        // The box is 4 / 1.2 ≈ 3.33 units a side. Physics2D.Raycast multiplies it by the lossy
        // scale, so at scale 1.2 it spans 3.33 × 1.2 = 4 units. That is one lane, matching the
        // lanes placed 4 apart.
        box.size = new Vector2(4 / 1.2f, 4 / 1.2f);
        // A disabled box is listed as not tappable and is never hit by a tap.
        box.enabled = colliderOn;
        return go;
    }

    static void Symbol(string level, string name, string tag, bool pureColor)
    {
        GameObject go = Node(null, name, typeof(SpriteRenderer));
        // The tag is the lane name, "Left", "Middle" or "Right", or else "Forbid". Only the Lv_1
        // pure symbols get ItemPureColor.
        go.tag = tag;
        if (pureColor)
        {
            go.AddComponent<ItemPureColor>();
        }
        // Resources.LoadAll("Prefab/Item/Lv_N") matches the key "Prefab/Item/Lv_N/name" by its
        // path-plus-slash prefix.
        Engine.RegisterPrefab("Prefab/Item/" + level + "/" + name, go);
    }

    static void RegisterPrefabs()
    {
        // The Manager prefab is hidden. Its three lane backgrounds, left, middle and right, sit at
        // x = -4, 0 and 4.
        GameObject manager = Hidden(Node(null, "Manager", typeof(Manager)));
        Node(manager.transform, "itemContainer");
        Transform bg = Node(manager.transform, "spriteBg").transform;
        for (int i = 0; i < 3; i++)
        {
            Node(bg, Lanes[i].ToLower(), typeof(SpriteRenderer)).transform.localPosition = new Vector3((i - 1) * 4, 0);
        }
        Hidden(Node(bg, "guideMark", typeof(SpriteRenderer)));
        Engine.RegisterPrefab("Prefab/Manager", manager);

        // itemBg and startItem are built with their boxes off, so they cannot be tapped as they
        // stand.
        GameObject itemBg = Tile("itemBg", false);
        Node(itemBg.transform, "colorSprite", typeof(SpriteRenderer));
        Engine.RegisterPrefab("Prefab/itemBg", itemBg);
        GameObject startItem = Tile("startItem", false);
        Node(startItem.transform, "startItemBg", typeof(SpriteRenderer));
        Engine.RegisterPrefab("Prefab/Item/startItem", startItem);

        foreach (string lane in Lanes)
        {
            Symbol("Lv_1", "pure" + lane, lane, true);
            Symbol("Lv_2", "arrow" + lane, lane, false);
            Symbol("Lv_3", "word" + lane, lane, false);
            Symbol("Lv_4", "dot" + lane, lane, false);
        }
        // forbid is the one Lv_4 symbol with no lane.
        Symbol("Lv_4", "forbid", "Forbid", false);
        for (int i = 0; i < 24; i++)
        {
            // i % 4 cycles 0, 1, 2, 3: mix_1 is Left, mix_2 Middle, mix_3 Right, mix_4 Forbid, and
            // so on, so six of the 24 are Forbid. Lanes is only indexed with 0 to 2.
            Symbol("Lv_5", "mix_" + (i + 1), i % 4 == 3 ? "Forbid" : Lanes[i % 4], false);
        }

        foreach (string name in new[] { "backBtn", "menuBtn", "restartBtn", "HelixJumpBallBtn", "GalaxyEscapeBtn" })
        {
            // These button prefabs are tiles with their boxes on and no Button, so they are
            // pressed with tap at their position rather than with click.
            Engine.RegisterPrefab("Prefab/" + name, Tile(name, true));
        }
        // roomTextBtn has a Button and no collider, so it is pressed with click, not tap.
        Engine.RegisterPrefab("Prefab/roomTextBtn", Node(null, "roomTextBtn", typeof(RoomTextBtn), typeof(Button), typeof(Text)));
    }
}
