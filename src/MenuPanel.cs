/*
 * Drives the main menu. Awake finds every widget by child path, seeds PlayerPrefs on the first
 * run, then reads the music and language settings. Each OnEnable re-reads the three saved colours
 * and tweens the colour bars and mode buttons to them. Survival and guide clicks set mode and call
 * StartGame, which fades the menu out and then activates the game panel and the Manager. The
 * battle button opens the room panel instead, and MyNetwork calls StartGame once a match begins.
 * The settings bar toggles music and language, and a language change reloads the text lines, font
 * and logo that UpdateLanguage applies.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;

public class MenuPanel : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake. MyNetwork reaches the mode, room panel, game panel, manager and StartGame
    /// through it, so those calls need this menu to have woken first.
    /// </summary>
    public static MenuPanel instance;
    /// <summary>
    /// Seconds for every fade and colour tween this panel starts.
    /// </summary>
    public const float tweenTime = 0.3f;
    public enum Mode
    {
        Survival,
        Battle,
        Guide
    }
    public enum Language
    {
        Chinese,
        English
    }
    public Mode mode;
    public Language language;
    /// <summary>
    /// One entry per line of the language text file. This class reads entries 0, 1, 6 and 9 for the
    /// survival, battle and guide labels and the best-score prefix.
    /// </summary>
    public string[] languageArray;

    /// <summary>
    /// Replaced by LoadLanguage with the font for the current language, and put on the four labels
    /// by UpdateLanguage.
    /// </summary>
    public Font font;

    //UI reference
    Image logo;
    Image leftColor_top;
    Image middleColor_top;
    Image rightColor_top;
    Image leftColor_bottom;
    Image middleColor_bottom;
    Image rightColor_bottom;
    Image survivalBtnBg;
    Image battleBtnBg;
    Image guideBtnBg;
    Image guideBtnForward;
    Image survivalBtnForward;
    Image battleBtnForward;
    Button survivalBtn;
    Button battleBtn;
    Button guideBtn;
    Button rateBtn;
    Button colorBtn;
    Button setBtn;
    Button musicBtn;
    Button chineseBtn;
    Button englishBtn;
    Sprite music_on;
    Sprite music_off;
    Text survivalText;
    Text battleText;
    Text guideText;
    Text bestScoreText;
    /// <summary>
    /// Logo for the current language, loaded by LoadLanguage and shown by UpdateLanguage.
    /// </summary>
    Sprite logoSprite;

    CanvasGroup canvasGroup;
    Transform colorPanel;
    Transform setBar;
    public GamePanel gamePanel;
    public Manager manager;
    public RoomPanel roomPanel;

    int _music;
    /// <summary>
    /// Any nonzero value unmutes the shared AudioSource and 0 mutes it. Because
    /// MusicManager.PlayOneShot returns early while muted, 0 also silences click sounds.
    /// MusicManager.instance must already exist when Awake first assigns this.
    /// </summary>
    public int music
    {
        get { return _music; }
        set
        {
            _music = value;
            if (_music == 0)
            {
                MusicManager.instance._audio.mute = true;
            }
            else
            {
                MusicManager.instance._audio.mute = false;
            }
        }
    }

    /// <summary>
    /// Read from PlayerPrefs in OnEnable. Left tints the survival button, middle the guide button
    /// and right the battle button, along with the matching top and bottom bars.
    /// </summary>
    public Color selectedColor_left;
    public Color selectedColor_middle;
    public Color selectedColor_right;

    /// <summary>
    /// Set by StartGame before the fade and cleared in OnEnable, so survival and guide clicks made
    /// during the fade are ignored.
    /// </summary>
    public bool gameStart = false;
    public GameObject sdk;
    public TDSDK tdsdk;
    /// <summary>
    /// Order matters here: widgets must be found before InitData reads the bars' colours, and
    /// LoadLanguage must run before OnEnable calls UpdateLanguage, which Unity runs right after
    /// Awake for an active object.
    /// </summary>
    private void Awake()
    {
        //set target frame to 60        
        Application.targetFrameRate = 60;
        instance = this;
        //get all ui reference
        logo = transform.Find("logo").GetComponent<Image>();
        // Each path must match the hierarchy; Transform.Find returns null for a missing child and
        // the chained GetComponent then throws.
        leftColor_top = transform.Find("colorBar_top/leftColor").GetComponent<Image>();
        middleColor_top = transform.Find("colorBar_top/middleColor").GetComponent<Image>();
        rightColor_top = transform.Find("colorBar_top/rightColor").GetComponent<Image>();
        leftColor_bottom = transform.Find("colorBar_bottom/leftColor").GetComponent<Image>();
        middleColor_bottom = transform.Find("colorBar_bottom/middleColor").GetComponent<Image>();
        rightColor_bottom = transform.Find("colorBar_bottom/rightColor").GetComponent<Image>();
        rateBtn = transform.Find("rateBtn").GetComponent<Button>();
        colorBtn = transform.Find("colorBtn").GetComponent<Button>();
        setBtn = transform.Find("setBtn").GetComponent<Button>();
        guideBtnBg = transform.Find("guideBtn").GetComponent<Image>();
        // Each mode button is built the same way: the background Image is on the named child, the
        // clickable Button and its fore Image are on its forwardImage child, and the label is on
        // its Text child.
        guideBtn = guideBtnBg.transform.Find("forwardImage").GetComponent<Button>();
        guideBtnForward = guideBtn.GetComponent<Image>();
        guideText = guideBtnBg.transform.Find("Text").GetComponent<Text>();
        battleBtnBg = transform.Find("battleBtn").GetComponent<Image>();
        battleBtn = battleBtnBg.transform.Find("forwardImage").GetComponent<Button>();
        battleBtnForward = battleBtn.GetComponent<Image>();
        battleText = battleBtnBg.transform.Find("Text").GetComponent<Text>();
        survivalBtnBg = transform.Find("survivalBtn").GetComponent<Image>();
        survivalBtn = survivalBtnBg.transform.Find("forwardImage").GetComponent<Button>();
        survivalBtnForward = survivalBtn.GetComponent<Image>();
        survivalText = survivalBtnBg.transform.Find("Text").GetComponent<Text>();
        //set button listener
        survivalBtn.onClick.AddListener(OnSurvivalClick);
        battleBtn.onClick.AddListener(OnBattleClick);
        guideBtn.onClick.AddListener(OnGuideClick);
        rateBtn.onClick.AddListener(OnRateClick);
        colorBtn.onClick.AddListener(OnColorClick);
        setBtn.onClick.AddListener(OnSetClick);
        setBar = setBtn.transform.Find("setBar");
        musicBtn = setBar.Find("musicBtn").GetComponent<Button>();
        englishBtn = setBar.Find("englishBtn").GetComponent<Button>();
        chineseBtn = setBar.Find("chineseBtn").GetComponent<Button>();
        musicBtn.onClick.AddListener(OnMusicClick);
        chineseBtn.onClick.AddListener(OnChineseClick);
        englishBtn.onClick.AddListener(OnEnglishClick);
        // Sprites swapped onto the music button by OnSetClick and OnMusicClick; a missing resource
        // leaves null here.
        music_on = Resources.Load("Texture/声音开", typeof(Sprite)) as Sprite;
        music_off = Resources.Load("Texture/声音关", typeof(Sprite)) as Sprite;

        canvasGroup = transform.GetComponent<CanvasGroup>();
        // The colour, game and room panels are siblings of this panel under the same parent.
        colorPanel = transform.parent.Find("colorPanel");
        gamePanel = transform.parent.Find("gamePanel").GetComponent<GamePanel>();
        roomPanel = transform.parent.Find("roomPanel").GetComponent<RoomPanel>();
        // One Manager is made from the prefab here and kept; StartGame activates it or reruns its
        // OnEnable.
        manager = Instantiate(Resources.Load("Prefab/Manager", typeof(GameObject)) as GameObject).GetComponent<Manager>();

        bestScoreText = survivalBtnBg.transform.Find("bestScoreText").GetComponent<Text>();
        // Needs an object tagged SDK in the scene; without one FindGameObjectWithTag returns null
        // and the next line throws. Its channel picks the store page in OnRateClick.
        sdk = GameObject.FindGameObjectWithTag("SDK");
        tdsdk = sdk.GetComponent<TDSDK>();
        //init data first time
        if (PlayerPrefs.GetInt("FirstTime") == 0)
        {
            // GetInt returns 0 for a key never set, so FirstTime is 0 only before InitData has
            // ever run. The defaults are written before music and language are read below.
            InitData();
        }
        music = PlayerPrefs.GetInt("music");
        // Stored 0 maps to Chinese and 1 to English, following the enum's order.
        language = (Language)PlayerPrefs.GetInt("language");
        LoadLanguage();
    }
    private void OnEnable()
    {
        // Runs each time the panel is shown, so labels, the best score and any colours saved while
        // it was hidden are picked up.
        UpdateLanguage();
        // Alpha is fixed at 1; only RGB is stored.
        selectedColor_left = new Color(PlayerPrefs.GetFloat("left_r"), PlayerPrefs.GetFloat("left_g"), PlayerPrefs.GetFloat("left_b"), 1);
        selectedColor_middle = new Color(PlayerPrefs.GetFloat("middle_r"), PlayerPrefs.GetFloat("middle_g"), PlayerPrefs.GetFloat("middle_b"), 1);
        selectedColor_right = new Color(PlayerPrefs.GetFloat("right_r"), PlayerPrefs.GetFloat("right_g"), PlayerPrefs.GetFloat("right_b"), 1);
        //tween ui's color to selected color
        leftColor_top.DOColor(selectedColor_left, tweenTime);
        leftColor_bottom.DOColor(selectedColor_left, tweenTime);
        middleColor_top.DOColor(selectedColor_middle, tweenTime);
        middleColor_bottom.DOColor(selectedColor_middle, tweenTime);
        rightColor_top.DOColor(selectedColor_right, tweenTime);
        rightColor_bottom.DOColor(selectedColor_right, tweenTime);
        survivalBtnBg.DOColor(selectedColor_left, tweenTime);
        survivalBtnForward.DOColor(selectedColor_left, tweenTime);
        battleBtnBg.DOColor(selectedColor_right, tweenTime);
        battleBtnForward.DOColor(selectedColor_right, tweenTime);
        guideBtnBg.DOColor(selectedColor_middle, tweenTime);
        guideBtnForward.DOColor(selectedColor_middle, tweenTime);
        //if best score is greater than or equal to 30, and game is not rate, show rate panel
        if (PlayerPrefs.GetInt("rate") != 1 && PlayerPrefs.GetInt("bestScore") >= 30)
        {
            // Shown while rate is not 1 and the best score is at least 30: a best of 30 with rate
            // 0 shows it, while a best of 29 does not.
            transform.Find("ratePanel").gameObject.SetActive(true);
        }
        // Reset so the mode buttons work again after returning from a game.
        gameStart = false;
    }
    private void UpdateLanguage()
    {
        // The chained assignment puts one font on all four labels.
        survivalText.font = bestScoreText.font = guideText.font = battleText.font = font;
        survivalText.text = languageArray[0];
        battleText.text = languageArray[1];
        guideText.text = languageArray[6];
        bestScoreText.text = languageArray[9];
        // The score is appended to the prefix line, so a best of 42 reads as that line followed by
        // 42.
        bestScoreText.text += PlayerPrefs.GetInt("bestScore");
        logo.sprite = logoSprite;
        // Resizes the logo to the new sprite's own size, since each language loads its own logo
        // sprite.
        logo.SetNativeSize();
    }

    private void Start()
    {
        //if is first time, open guide mode
        if (PlayerPrefs.GetInt("guide") == 0)
        {
            // InitData stores guide as 0, so a first run goes straight into guide mode. Start runs
            // after Awake and OnEnable, so widgets and the manager already exist.
            OnGuideClick();
        }
    }

    /// <summary>
    /// Writes the defaults once. The saved colours come from the top bars' current colours as set
    /// in the scene, the host name comes from the device name, music is on, and language is 0 for
    /// any Chinese system language or 1 otherwise.
    /// </summary>
    private void InitData()
    {
        PlayerPrefs.SetInt("FirstTime", 1);
        PlayerPrefs.SetInt("guide", 0);//0 first open the game
        PlayerPrefs.SetInt("bestScore", 0);
        PlayerPrefs.SetInt("rate", 0);//0 no rate
        PlayerPrefs.SetFloat("left_r", leftColor_top.color.r);
        PlayerPrefs.SetFloat("left_g", leftColor_top.color.g);
        PlayerPrefs.SetFloat("left_b", leftColor_top.color.b);
        PlayerPrefs.SetFloat("middle_r", middleColor_top.color.r);
        PlayerPrefs.SetFloat("middle_g", middleColor_top.color.g);
        PlayerPrefs.SetFloat("middle_b", middleColor_top.color.b);
        PlayerPrefs.SetFloat("right_r", rightColor_top.color.r);
        PlayerPrefs.SetFloat("right_g", rightColor_top.color.g);
        PlayerPrefs.SetFloat("right_b", rightColor_top.color.b);
        PlayerPrefs.SetString("hostName", SystemInfo.deviceName);
        PlayerPrefs.SetInt("music", 1);
        if (Application.systemLanguage == SystemLanguage.ChineseSimplified
        || Application.systemLanguage == SystemLanguage.ChineseTraditional
        || Application.systemLanguage == SystemLanguage.Chinese)
        {
            PlayerPrefs.SetInt("language", 0);
        }
        else
        {
            PlayerPrefs.SetInt("language", 1);
        }
    }

    public void StartGame()
    {
        // Set before the fade so repeated clicks during the tween do nothing.
        gameStart = true;
        canvasGroup.DOFade(0, tweenTime).OnComplete(() =>
        {
            // Runs only after the fade finishes.
            gameObject.SetActive(false);
            gamePanel.gameObject.SetActive(true);
            // SetActive(true) on an already active object does not call OnEnable again, so for
            // every later game the manager's OnEnable is called directly to run it again.
            if (!manager.gameObject.activeSelf)
            {
                manager.gameObject.SetActive(true);
            }
            else
            {
                manager.OnEnable();
            }
        });
    }
    void OnSurvivalClick()
    {
        if (gameStart)
        {
            return;
        }
        MusicManager.instance.PlayOneShot("clickBtn");
        mode = Mode.Survival;
        StartGame();
    }
    void OnGuideClick()
    {
        if (gameStart)
        {
            return;
        }
        MusicManager.instance.PlayOneShot("clickBtn");
        mode = Mode.Guide;
        StartGame();
    }
    /// <summary>
    /// Unlike the other mode buttons, this one does not check gameStart or call StartGame; the
    /// battle starts later when MyNetwork receives GameStart.
    /// </summary>
    void OnBattleClick()
    {
        MusicManager.instance.PlayOneShot("clickBtn");
        roomPanel.gameObject.SetActive(true);
    }
    //visit designated URL for different channel
    public void OnRateClick()
    {
        // Only the GooglePlay channel opens the Google Play page; TapTap, _4399 and any other
        // channel open the TapTap page.
        MusicManager.instance.PlayOneShot("clickBtn");
        string url = string.Empty;
        if (tdsdk._channel == TDSDK._Channel.GooglePlay)
        {
            url = URL.GooglePlay;
        }
        else if (tdsdk._channel == TDSDK._Channel.TapTap)
        {
            url = URL.TapTap;
        }
        else if(tdsdk._channel == TDSDK._Channel._4399)
        {
            url = URL.TapTap;
        }
        else {
            url = URL.TapTap;
        }
        Application.OpenURL(url);
    }
    void OnColorClick()
    {
        MusicManager.instance.PlayOneShot("clickBtn");
        // The fade leaves the canvas alpha at 0, so whatever brings the menu back must restore it,
        // as ShowPanel does.
        canvasGroup.DOFade(0, tweenTime).OnComplete(() =>
        {
            colorPanel.gameObject.SetActive(true);
            gameObject.SetActive(false);
        });
    }
    void OnSetClick()
    {
        // Toggles the settings bar, using its active state to tell open from closed.
        MusicManager.instance.PlayOneShot("clickBtn");
        //whether is open
        if (setBar.gameObject.activeSelf)
        {
            // Closing shrinks the X scale to 0 over 0.1 s and deactivates the bar only when done.
            setBar.DOScaleX(0, 0.1f).SetEase(Ease.InQuad).OnComplete(() => {
                setBar.gameObject.SetActive(false);
            });
        }
        else
        {
            // Before opening, the music sprite and language marks are synced with the current
            // settings.
            if (music == 0)
            {
                Image musicImage = musicBtn.GetComponent<Image>();
                if (musicImage.sprite != music_off)
                {
                    musicImage.sprite = music_off;
                }
            }
            else
            {
                Image musicImage = musicBtn.GetComponent<Image>();
                if (musicImage.sprite != music_on)
                {
                    musicImage.sprite = music_on;
                }
            }
            if (language == Language.Chinese)
            {
                // Child 0 of each language button is its selected mark; exactly one is shown.
                chineseBtn.transform.GetChild(0).gameObject.SetActive(true);
                englishBtn.transform.GetChild(0).gameObject.SetActive(false);
            }
            else
            {
                chineseBtn.transform.GetChild(0).gameObject.SetActive(false);
                englishBtn.transform.GetChild(0).gameObject.SetActive(true);
            }
            // Starts at zero width so it grows to full width over 0.1 s.
            setBar.localScale = new Vector3(0, 1, 1);
            setBar.gameObject.SetActive(true);
            setBar.DOScaleX(1, 0.1f).SetEase(Ease.InQuad);
        }
    }

    void OnMusicClick()
    {
        if (music == 0)
        {
            music = 1;
            musicBtn.GetComponent<Image>().sprite = music_on;
            // A click plays only when turning music on, after the setter has unmuted the source.
            MusicManager.instance.PlayOneShot("clickBtn");
        }
        else
        {
            music = 0;
            musicBtn.GetComponent<Image>().sprite = music_off;
        }
        // Saved on every toggle so Awake restores it on the next launch.
        PlayerPrefs.SetInt("music", music);
    }

    void OnChineseClick()
    {
        // Choosing the current language does nothing, not even the click sound.
        if (language == Language.Chinese)
        {
            return;
        }
        MusicManager.instance.PlayOneShot("clickBtn");
        language = Language.Chinese;
        chineseBtn.transform.GetChild(0).gameObject.SetActive(true);
        englishBtn.transform.GetChild(0).gameObject.SetActive(false);
        PlayerPrefs.SetInt("language", 0);
        // Reloads the text, font and logo and relabels at once, without waiting for the panel to
        // be re-enabled.
        LoadLanguage();
        UpdateLanguage();
    }

    /// <summary>
    /// Mirror of OnChineseClick for English, storing 1.
    /// </summary>
    void OnEnglishClick()
    {
        if (language == Language.English)
        {
            return;
        }
        MusicManager.instance.PlayOneShot("clickBtn");
        language = Language.English;
        chineseBtn.transform.GetChild(0).gameObject.SetActive(false);
        englishBtn.transform.GetChild(0).gameObject.SetActive(true);
        PlayerPrefs.SetInt("language", 1);
        LoadLanguage();
        UpdateLanguage();
    }

    public void ShowPanel(float time)
    {
        // Activation triggers OnEnable, so the colour tweens run alongside this fade-in from alpha
        // 0 to 1 over the given seconds.
        gameObject.SetActive(true);
        canvasGroup.alpha = 0;
        canvasGroup.DOFade(1, time);
    }
    void LoadLanguage()
    {
        languageArray = null;
        string path;
        if (language == Language.Chinese)
        {
            path = "Chinese";
            font = Resources.Load("Font/Chinese", typeof(Font)) as Font;
            logoSprite = Resources.Load("Texture/c_logo", typeof(Sprite)) as Sprite;
        }
        else
        {
            path = "English";
            font = Resources.Load("Font/English", typeof(Font)) as Font;
            logoSprite = Resources.Load("Texture/e_logo", typeof(Sprite)) as Sprite;
        }
        // The text is split on '\n', so line n of the file becomes languageArray[n]. A missing
        // asset makes Resources.Load return null and ToString throw.
        languageArray = Resources.Load("Language/" + path, typeof(TextAsset)).ToString().Split('\n');
    }
}
