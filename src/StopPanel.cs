/*
 * The end-of-game panel. Enabling it fades the panel in, then the menu button, and marks the
 * shared manager's game as over. ShowPanel activates the panel and sets the message text. The menu
 * button may show an ad, clears the item container and fades out the game panel, then closes the
 * network client and server and returns to the menu.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class StopPanel : MonoBehaviour
{
    Text text;
    Text menuBtnText;
    Button menuBtn;
    CanvasGroup canvasGroup, menuBtnCanvasGroup;

    void Awake()
    {
        menuBtn = transform.Find("menuBtn").GetComponent<Button>();
        menuBtn.onClick.AddListener(OnMenuClick);
        menuBtnText = menuBtn.GetComponent<Text>();
        canvasGroup = GetComponent<CanvasGroup>();
        menuBtnCanvasGroup = menuBtn.GetComponent<CanvasGroup>();
    }

    private void OnEnable()
    {
        menuBtnCanvasGroup.alpha = 0;
        canvasGroup.alpha = 0;
        canvasGroup.DOFade(1, MenuPanel.tweenTime).onComplete = () => { menuBtnCanvasGroup.DOFade(1, 1); };
        MenuPanel.instance.manager.gameOver = true;
    }

    public void ShowPanel(string text, bool gameover)
    {
        gameObject.SetActive(true);
        // The Text child is found on the first call and cached for later ones.
        if (this.text == null)
        {
            this.text = transform.Find("Text").GetComponent<Text>();
        }
        this.text.text = text;
    }

    void OnMenuClick()
    {
        // Counts returns to the menu. When the "guide" PlayerPrefs value is non-zero, an ad shows
        // if SeldeZo's timer is above 180 or this is the third return or later. For example, a
        // count of 3 with a timer of 40 shows one.
        SeldeZo.instance.count++;
        if (PlayerPrefs.GetInt("guide") != 0)
        {
            if (SeldeZo.instance.timer > 180 || SeldeZo.instance.count >= 3)
            {
                SeldeZo.instance.ShowAds("MENU_AD_UNIT_ID");
            }
        }

        MusicManager.instance.PlayOneShot("clickBtn");
        MenuPanel.instance.manager.ClearItemContainer();
        MenuPanel.instance.gamePanel.GetComponent<CanvasGroup>().DOFade(0, MenuPanel.tweenTime).onComplete = () =>
                {
                    MyNetwork.instance.CloseClient();
                    MyNetwork.instance.CloseServer();
                    gameObject.SetActive(false);
                    MenuPanel.instance.gamePanel.gameObject.SetActive(false);
                    MenuPanel.instance.ShowPanel(MenuPanel.tweenTime);
                };
    }

    void OnRestartClick()
    {
        MusicManager.instance.PlayOneShot("clickBtn");
        MenuPanel.instance.manager.ClearItemContainer();
        canvasGroup.DOFade(0, MenuPanel.tweenTime).onComplete = () =>
        {
            gameObject.SetActive(false);
            MenuPanel.instance.manager.OnEnable();
        };
    }

    void OnBackClick()
    {
        MusicManager.instance.PlayOneShot("clickBtn");
        canvasGroup.DOFade(0, MenuPanel.tweenTime).onComplete = () =>
        {
            gameObject.SetActive(false);
            MenuPanel.instance.manager.pause = false;
        };
    }
}
