/*
 * One swatch in a color list. The three frame images hold the colors it applies, and clicking it
 * passes them to the ColorPanel two levels up, then asks that panel to switch. SelectedState
 * registers this swatch as the panel's current one and shows its highlight, and CancleState hides
 * it.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelectColor : MonoBehaviour
{
    Button selectBtn;
    GameObject select;
    Image selectFrame;
    public Image left, middle, right;
    ColorPanel colorPanel;

    private void Awake()
    {
        selectBtn = transform.Find("selectBtn").GetComponent<Button>();
        select = selectBtn.transform.Find("select").gameObject;
        selectFrame = transform.Find("selectFrame").GetComponent<Image>();
        left = selectFrame.transform.Find("left").GetComponent<Image>();
        middle = selectFrame.transform.Find("middle").GetComponent<Image>();
        right = selectFrame.transform.Find("right").GetComponent<Image>();

        selectBtn.onClick.AddListener(OnSelectClick);
        // The swatch must sit two levels below the object that carries ColorPanel.
        colorPanel = transform.parent.parent.GetComponent<ColorPanel>();
    }
    void OnSelectClick()
    {
        MusicManager.instance.PlayOneShot("clickBtn");
        colorPanel.SetColor(left.color, middle.color, right.color);
        colorPanel.SwitchColor();
    }

    public void SelectedState()
    {
        colorPanel.curSelectedColor = this;
        select.SetActive(true);
        selectFrame.enabled = true;
    }

    public void CancleState()
    {
        select.SetActive(false);
        selectFrame.enabled = false;
    }
}
