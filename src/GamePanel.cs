/*
 * Runs the in-game HUD: score text, two countdown bars, pause and guide buttons, and the guide,
 * item, stop and relive sub-panels. Awake caches each child by path and wires the buttons, and
 * OnEnable resets the bars, fades the panel in and sets button availability and labels for
 * MenuPanel's current mode. The game manager reached through MenuPanel.instance owns the pause and
 * gameOver flags. The pause and guide buttons ignore clicks while either flag is set; ShowGuideDes
 * and those two buttons set pause, and the OK and continue buttons clear it. GameOver sets
 * gameOver and hands the result to the stop panel.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

//游戏界面
public class GamePanel : MonoBehaviour {

    Button pauseBtn;
    Button guideBtn;
    Button okBtn;
    Button continueBtn;
    
    Transform sliderLeft;
    Transform sliderRight;
    StopPanel stopPanel;
    public CanvasGroup canvasGroup;

    GameObject guidePanel;
    GameObject itemPanel;

    Text guideDes;
    Text okBtnText;
    Text score;
    Text continueBtnText;
    Image guideBtnImage;

    public RelivePanel relivePanel;

    private void Awake()
    {
        pauseBtn = transform.Find("pauseBtn").GetComponent<Button>();
        guideBtn = transform.Find("guideBtn").GetComponent<Button>();
        sliderLeft = transform.Find("sliderLeft");
        sliderRight = transform.Find("sliderRight");
        score = transform.Find("score").GetComponent<Text>();

        pauseBtn.onClick.AddListener(OnPauseClick);
        guideBtn.onClick.AddListener(OnGuideClick);
        stopPanel = transform.Find("stopPanel").GetComponent<StopPanel>();
        canvasGroup = GetComponent<CanvasGroup>();
        guidePanel = transform.Find("guidePanel").gameObject;
        // The clickable part of okBtn and continueBtn is their forwardImage child, while their
        // labels are sibling Text objects.
        okBtn = guidePanel.transform.Find("okBtn/forwardImage").GetComponent<Button>();
        okBtn.onClick.AddListener(OnOKClick);
        okBtnText = guidePanel.transform.Find("okBtn/Text").GetComponent<Text>();
        guideDes = guidePanel.transform.Find("guideBg/Text").GetComponent<Text>();
        itemPanel = transform.Find("itemPanel").gameObject;
        continueBtn = itemPanel.transform.Find("continueBtn/forwardImage").GetComponent<Button>();
        continueBtn.onClick.AddListener(OnContinueClick);
        continueBtnText = itemPanel.transform.Find("continueBtn/Text").GetComponent<Text>();
        guideBtnImage = guideBtn.GetComponent<Image>();
        relivePanel = transform.Find("relivePanel").GetComponent<RelivePanel>();
    }

    //逻辑：初始化 --> 引导界面初始化
    public void OnEnable()
    {
        // Only Battle disables guideBtn, so every other mode enables it again.
        guideBtn.interactable = true;
        // Survival allows pausing; Guide and Battle both block it.
        if (MenuPanel.instance.mode == MenuPanel.Mode.Survival)
            pauseBtn.interactable = true;
        else if(MenuPanel.instance.mode == MenuPanel.Mode.Guide)
            pauseBtn.interactable = false;
        else if (MenuPanel.instance.mode == MenuPanel.Mode.Battle)
        {
            pauseBtn.interactable = false;
            guideBtn.interactable = false;

        }
            

        sliderLeft.localScale = new Vector3(1, 1, 1);
        sliderRight.localScale = new Vector3(1, 1, 1);

        // Alpha is forced to 0 first so the fade starts from invisible on every enable.
        canvasGroup.alpha = 0;
        canvasGroup.DOFade(1, MenuPanel.tweenTime);

        guideBtnImage.color = new Color(1, 1, 1, 1);

        okBtnText.font = continueBtnText.font = MenuPanel.instance.font;

        // Both labels take the shared font and the language table entries, so they follow the
        // current language.
        okBtnText.text = MenuPanel.instance.languageArray[7];
        continueBtnText.text = MenuPanel.instance.languageArray[8];
    }

    //播放分数
    public void UpdateScore(int score)
    {
        this.score.text = score.ToString();
    }

    //倒计时
    public void UpdateSliderLeft(float timer, float reflectTime)
    {
        // Bar height follows the remaining fraction: timer 1.5 with reflectTime 3 gives a y scale
        // of 0.5; reflectTime must not be 0.
        sliderLeft.localScale = new Vector3(1, timer / reflectTime, 1);
    }

    public void UpdateSliderRight(float timer, float reflectTime)
    {
        sliderRight.localScale = new Vector3(1, timer / reflectTime, 1);
    }

    //暂停游戏
    void OnPauseClick()
    {
        // Ignored after game over or while already paused, so repeated clicks do not start
        // ItemTween again.
        if (MenuPanel.instance.manager.gameOver || MenuPanel.instance.manager.pause)
        {
            return;
        }

        MusicManager.instance.PlayOneShot("clickBtn");
        MenuPanel.instance.manager.pause = true;
        // The coroutine runs on this panel, so deactivating the panel stops it.
        StartCoroutine(MenuPanel.instance.manager.ItemTween(0,-1));
    }

    //引导
    void OnGuideClick()
    {
        if (MenuPanel.instance.manager.gameOver || MenuPanel.instance.manager.pause)
        {
            return;
        }

        MusicManager.instance.PlayOneShot("clickBtn");
        // Alpha below 1 means the blink tween from OnOKClick is running; it is killed and the
        // button made solid again.
        if (guideBtnImage.color.a != 1)
        {
            guideBtnImage.DOKill();
            guideBtnImage.color = new Color(1, 1, 1, 1);
        }

        MenuPanel.instance.manager.pause = true;
        itemPanel.SetActive(true);
    }

    //游戏结束
    public void GameOver(string reslut)
    {
        if (reslut == FixMsg.Win)
            MusicManager.instance.PlayOneShot("win");

        MenuPanel.instance.manager.gameOver = true;
        // gameOver is set before the stop panel appears, so pause and guide clicks are ignored
        // from then on.
        stopPanel.ShowPanel(reslut, true);
    }

    //继续游戏
    void OnOKClick()
    {
        MusicManager.instance.PlayOneShot("clickBtn");

        MenuPanel.instance.manager.pause = false;
        guidePanel.SetActive(false);

        //让引导按钮闪烁提示
        if (int.Parse(score.text) >= 20)
        {
            // int.Parse throws if the score text is not an integer. From 20 points the guide
            // button fades between alpha 1 and 0.5 every 0.3 s, looping until OnGuideClick kills
            // it.
            guideBtnImage.DOColor(new Color(1, 1, 1, 0.5f), 0.3f).SetLoops(-1,LoopType.Yoyo);
        }
    }

    void OnContinueClick()
    {
        MusicManager.instance.PlayOneShot("clickBtn");

        itemPanel.SetActive(false);
        MenuPanel.instance.manager.pause = false;

        if(MenuPanel.instance.mode == MenuPanel.Mode.Guide)
        {
            //如果第一次进入
            if (PlayerPrefs.GetInt("guide") == 0)
            {
                // On the first finished guide, the guide key reads 0 because it was never set. The
                // player is moved to Survival and the run restarts, and the key is set to 1 so
                // later guide runs return to the menu.
                MenuPanel.instance.mode = MenuPanel.Mode.Survival;
                MenuPanel.instance.manager.OnSpecialBtnClick("restartBtn");
                PlayerPrefs.SetInt("guide", 1);
            }
            else
            {
                MenuPanel.instance.manager.OnSpecialBtnClick("menuBtn");
            }
        }
        else
        {
            itemPanel.SetActive(false);
        }
    }

    //在时间到0暂停时显示当前步骤
    public void ShowGuideDes(int step)
    {
        // Pause is set first so the game halts while the text is read; OnOKClick clears it.
        MenuPanel.instance.manager.pause = true;

        // Scale starts at zero so the panel grows in over tweenTime.
        guidePanel.transform.localScale = Vector3.zero;
        guidePanel.transform.DOScale(new Vector3(1, 1, 1), MenuPanel.tweenTime);
        guidePanel.SetActive(true);
        // Steps 1 to 4 read the guide texts at languageArray entries 12 to 15.
        guideDes.text = MenuPanel.instance.languageArray[11 + step];
        // Stored texts hold a literal backslash-n, which becomes a real line break here.
        guideDes.text = guideDes.text.Replace("\\n", "\n");
    }
}
