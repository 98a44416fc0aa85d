/*
 * Wraps the TGSDK ad SDK in a scene singleton. Awake initializes the SDK with the serialized app
 * ID, and Start preloads ads and routes the SDK's callbacks to this object's handlers. ShowAds
 * records which placement is being shown, so the reward callback revives the player only for the
 * gameover placement. While guide is nonzero and the menu reports the game started, timer
 * accumulates play time, and closing any ad resets timer and count.
 */
using Together;
using UnityEngine;

public class SeldeZo : MonoBehaviour
{
    public static SeldeZo instance;

    [SerializeField]
    string AppID = "YOUR_TGSDK_APP_ID";

    private enum ShowType
    {
        gameover,
        cp,
    }

    /// <summary>
    /// Set by ShowAds just before each show and read by OnAdRewardSuccess; until then it holds the
    /// enum default, gameover.
    /// </summary>
    ShowType showType;

    public const string gameover = "YOUR_GAMEOVER_SCENE_ID";
    public const string cp = "YOUR_CP_SCENE_ID";
    [HideInInspector]
    public float timer;
    [HideInInspector]
    public int count;
    /// <summary>
    /// Loaded from PlayerPrefs in OnEnable; a value of 0, which is also what a missing key returns,
    /// stops Update from counting time.
    /// </summary>
    int guide;

    void Awake()
    {
        instance = this;
        TGSDK.Initialize(AppID, "10053");
    }

    void Start()
    {
        TGSDK.PreloadAd();
        TGSDK.PreloadAdSuccessCallback = OnPreloadAdSuccess;
        TGSDK.PreloadAdFailedCallback = OnPreloadAdFailed;
        TGSDK.CPAdLoadedCallback = OnCPAdLoaded;
        TGSDK.VideoAdLoadedCallback = OnVideoAdLoaded;
        TGSDK.AdShowSuccessCallback = OnAdShowSuccess;
        TGSDK.AdCloseCallback = OnAdClose;
        TGSDK.AdRewardSuccessCallback = OnAdRewardSuccess;
    }


    #region 广告回调函数

    public void OnPreloadAdSuccess(string ret)
    {
    }

    public void OnPreloadAdFailed(string error)
    {
    }

    public void OnCPAdLoaded(string ret)
    {
    }

    public void OnVideoAdLoaded(string ret)
    {
    }

    public void OnAdShowSuccess(string ret)
    {
    }

    public void OnAdClose(string ret)
    {
        timer = 0;
        count = 0;
    }

    public void OnAdRewardSuccess(string ret)
    {
        if (showType == ShowType.gameover)
        {
            // Started as a coroutine on the manager so Relive can run across several frames.
            MenuPanel.instance.manager.StartCoroutine(MenuPanel.instance.manager.Relive());
        }
    }

    #endregion

    #region 显示广告

    /// <summary>
    /// 有无广告返回真假 SceneID:场景ID
    /// </summary>
    public bool CouldShowAd(string sceneID)
    {
        if (TGSDK.CouldShowAd(sceneID))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// 显示广告
    /// </summary>
    public void ShowAds(string sceneID)
    {
        if (TGSDK.CouldShowAd(sceneID))
        {
            // A scene ID matching neither constant still shows the ad but leaves showType at its
            // previous value.
            switch (sceneID)
            {
                case gameover:
                    showType = ShowType.gameover;
                    break;
                case cp:
                    showType = ShowType.cp;
                    break;
            }
            TGSDK.ShowAd(sceneID);
        }
    }
    #endregion

    private void Update()
    {
        if (guide == 0 || MenuPanel.instance == null)
            return;

        if (MenuPanel.instance.gameStart)
        {
            timer += Time.deltaTime;
        }
    }

    private void OnEnable()
    {
        guide = PlayerPrefs.GetInt("guide");
    }

}
