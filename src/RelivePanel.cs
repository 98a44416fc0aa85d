/*
 * Offers a revive after losing. On each enable the panel scales up from zero, then a five-second
 * linear fill runs on the relive button's image and the refuse button pops in one second later.
 * Relive asks SeldeZo to show an ad. Refuse restarts ItemTween(0, 1) on the shared manager and
 * hides the panel.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class RelivePanel : MonoBehaviour
{
    Button reliveBtn, refuseBtn;
    Text reliveText, refuseText;
    Image reliveImage;

    void Awake()
    {
        reliveBtn = transform.Find("reliveBtn").GetComponent<Button>();
        refuseBtn = transform.Find("refuseBtn").GetComponent<Button>();
        reliveText = reliveBtn.transform.Find("Text").GetComponent<Text>();
        refuseText = refuseBtn.GetComponent<Text>();
        reliveImage = reliveBtn.transform.Find("Image").GetComponent<Image>();
        reliveBtn.onClick.AddListener(OnReliveClick);
        refuseBtn.onClick.AddListener(OnRefuseClick);

    }

    private void OnEnable()
    {
        reliveText.font = refuseText.font = MenuPanel.instance.font;
        reliveText.text = MenuPanel.instance.languageArray[10];
        refuseText.text = MenuPanel.instance.languageArray[11];

        transform.localScale = Vector3.zero;
        // Everything in this callback waits for the scale-in, so the five-second fill and the
        // one-second refuse delay are measured from when the panel is fully shown.
        transform.DOScale(1, MenuPanel.tweenTime).SetEase(Ease.InQuad).onComplete = () =>
        {
            reliveImage.fillAmount = 0;
            reliveImage.DOFillAmount(1, 5).SetEase(Ease.Linear);
            refuseBtn.transform.localScale = Vector3.zero;
            StartCoroutine(ShowRefuse());
        };
    }

    IEnumerator ShowRefuse()
    {
        yield return new WaitForSeconds(1);
        refuseBtn.transform.DOScale(1, 0.3f).SetEase(Ease.InQuad);
    }
    void OnReliveClick()
    {
        SeldeZo.instance.ShowAds("RELIVE_AD_UNIT_ID");
    }

    void OnRefuseClick()
    {
        // The coroutine runs on the manager, not on this panel, so it keeps going after the next
        // line deactivates this object.
        MenuPanel.instance.manager.StartCoroutine(MenuPanel.instance.manager.ItemTween(0, 1));
        gameObject.SetActive(false);
    }
}
