/*
 * Shows a five-star rating prompt. Each star button lights that star and every star before it by
 * toggling each star's first child, and the rate button reads that lit state to decide what to do.
 * Closing through the rate button scales the panel to zero with DOTween, deactivates it when the
 * tween ends, and stores 1 under the "rate" PlayerPrefs key. OnEnable reloads the font and the two
 * localized strings from MenuPanel each time the panel is shown.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class RatePanel : MonoBehaviour
{
    Button rateBtn, star_1, star_2, star_3, star_4, star_5;
    Text titleText, btnText;

    void Awake()
    {
        rateBtn = transform.Find("panel/rateBtn").GetComponent<Button>();
        star_1 = transform.Find("panel/star_1").GetComponent<Button>();
        star_2 = transform.Find("panel/star_2").GetComponent<Button>();
        star_3 = transform.Find("panel/star_3").GetComponent<Button>();
        star_4 = transform.Find("panel/star_4").GetComponent<Button>();
        star_5 = transform.Find("panel/star_5").GetComponent<Button>();
        titleText = transform.Find("panel/Text").GetComponent<Text>();
        btnText = rateBtn.transform.Find("Image/Text").GetComponent<Text>();

        rateBtn.onClick.AddListener(() => {
            // Only the fourth star's lit child is checked. Stars light cumulatively, so it is lit
            // after choosing four or five stars, and choosing three or fewer skips
            // MenuPanel.instance.OnRateClick.
            if (star_4.transform.GetChild(0).gameObject.activeSelf)
            {
                MenuPanel.instance.OnRateClick();
            }
            // The panel stays active until the scale-out finishes, so it visibly shrinks before
            // being hidden.
            gameObject.transform.DOScale(0, MenuPanel.tweenTime).onComplete = () => { gameObject.SetActive(false); };
            PlayerPrefs.SetInt("rate", 1);
        });
        star_1.onClick.AddListener(() => { LightUp(true, false, false, false, false); });
        star_2.onClick.AddListener(() => { LightUp(true, true, false, false, false); });
        star_3.onClick.AddListener(() => { LightUp(true, true, true, false, false); });
        star_4.onClick.AddListener(() => { LightUp(true, true, true, true, false); });
        star_5.onClick.AddListener(() => { LightUp(true, true, true, true, true); });
    }


    private void OnEnable()
    {
        btnText.font = titleText.font = MenuPanel.instance.font;
        titleText.text = MenuPanel.instance.languageArray[16];
        btnText.text = MenuPanel.instance.languageArray[17];
    }

    void LightUp(bool light_1, bool light_2, bool light_3, bool light_4, bool light_5)
    {
        star_1.transform.GetChild(0).gameObject.SetActive(light_1);
        star_2.transform.GetChild(0).gameObject.SetActive(light_2);
        star_3.transform.GetChild(0).gameObject.SetActive(light_3);
        star_4.transform.GetChild(0).gameObject.SetActive(light_4);
        star_5.transform.GetChild(0).gameObject.SetActive(light_5);
    }
}
