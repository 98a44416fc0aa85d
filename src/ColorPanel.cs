/*
 * Lets the player pick a three-color scheme from the swatches under colorBar and shows it in the
 * left, middle and right preview images. Awake caches the preview images and one SelectColor per
 * colorBar child. OnEnable drops the panel to y = 0 and remembers where it started. Start marks
 * the swatch whose colors match the saved PlayerPrefs values, then applies curSelectedColor.
 * SetColor both animates the previews and writes nine color channels to PlayerPrefs, which
 * SwitchColor later compares against, and the back button raises the panel to its remembered
 * height before hiding it and reopening the menu.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

//切换颜色主界面
public class ColorPanel : MonoBehaviour {

    /// <summary>
    /// Filled in the child order of colorBar; SwitchColor walks it by index and reads each entry's
    /// colors, so every child needs a SelectColor.
    /// </summary>
    List<SelectColor> selectColors = new List<SelectColor>();                      //创建颜色列表容器，用于保存底下的颜色容器
    public SelectColor curSelectedColor;                                           //被选中的三个颜色存储的容器

    /// <summary>
    /// Y position captured in OnEnable before the drop tween; OnBackClick sends the panel back to
    /// it.
    /// </summary>
    float pos;
    
    Button backBtn;
    Transform colorBar;
    Image left;
    Image middle;
    Image right;
    
    private void Awake()
    {
        backBtn = transform.Find("backBtn").GetComponent<Button>();
        backBtn.onClick.AddListener(OnBackClick);

        colorBar = transform.Find("colorBar");
        left = transform.Find("selectedColor/left").GetComponent<Image>();
        middle = transform.Find("selectedColor/middle").GetComponent<Image>();
        right = transform.Find("selectedColor/right").GetComponent<Image>();

        foreach (Transform i in transform.Find("colorBar"))
        {
            SelectColor selectColor = i.GetComponent<SelectColor>();
            selectColors.Add(selectColor);
        }
    }

    //掉下来界面的动画效果
    private void OnEnable()
    {
        pos = transform.position.y;
        transform.DOMoveY(0, MenuPanel.tweenTime).SetEase(Ease.InCubic);
    }

    //逻辑：初始化 --> 根据本地数据修改字体并判断颜色
    void Start()
    {
        SwitchColor();
        
        // curSelectedColor must be assigned by the time Start runs, or this line throws.
        SetColor(curSelectedColor.left.color, curSelectedColor.middle.color, curSelectedColor.right.color);
    }

    //返回主菜单
    void OnBackClick()
    {
        MusicManager.instance.PlayOneShot("clickBtn");

        // Deactivation waits for onComplete so the rising tween stays visible, and the menu is
        // shown only after this panel is hidden.
        transform.DOMoveY(pos, MenuPanel.tweenTime).SetEase(Ease.InCubic).onComplete = () =>
        {
            gameObject.SetActive(false);
            MenuPanel.instance.ShowPanel(MenuPanel.tweenTime);
        };
    }

    //改变颜色
    public void SetColor(Color leftColor, Color middleColor, Color rightColor)
    {
        // The previews tween over 0.6 s, but only red, green and blue are saved below; alpha is
        // not stored.
        float time = 0.6f;
        left.DOColor(leftColor, time);
        middle.DOColor(middleColor, time);
        right.DOColor(rightColor, time);

        //本地缓存
        PlayerPrefs.SetFloat("left_r", leftColor.r);
        PlayerPrefs.SetFloat("left_g", leftColor.g);
        PlayerPrefs.SetFloat("left_b", leftColor.b);

        PlayerPrefs.SetFloat("middle_r", middleColor.r);
        PlayerPrefs.SetFloat("middle_g", middleColor.g);
        PlayerPrefs.SetFloat("middle_b", middleColor.b);

        PlayerPrefs.SetFloat("right_r", rightColor.r);
        PlayerPrefs.SetFloat("right_g", rightColor.g);
        PlayerPrefs.SetFloat("right_b", rightColor.b);
    }

    //读取缓存设置颜色
    //逻辑：从下方的颜色列表中取出颜色 --> 如果本地数据同样存在该颜色 --> 设为被选中状态（传值）
    public void SwitchColor()
    {
        for (sbyte i = 0; i < selectColors.Count; i++)
        {
            // A swatch matches only if all nine channels equal the saved floats exactly; a key
            // that was never saved reads as 0, and several swatches with identical colors would
            // all be marked selected.
            if (PlayerPrefs.GetFloat("left_r") == selectColors[i].left.color.r && //left_r（本地存储） == selectColors[i].left.color.r（当前控件的R）
                PlayerPrefs.GetFloat("left_g") == selectColors[i].left.color.g &&
                PlayerPrefs.GetFloat("left_b") == selectColors[i].left.color.b && 

                PlayerPrefs.GetFloat("middle_r") == selectColors[i].middle.color.r &&
                PlayerPrefs.GetFloat("middle_g") == selectColors[i].middle.color.g &&
                PlayerPrefs.GetFloat("middle_b") == selectColors[i].middle.color.b &&
                                                                                                
                PlayerPrefs.GetFloat("right_r") == selectColors[i].right.color.r &&
                PlayerPrefs.GetFloat("right_g") == selectColors[i].right.color.g &&
                PlayerPrefs.GetFloat("right_b") == selectColors[i].right.color.b) 
            {

                selectColors[i].SelectedState();
                // continue skips CancleState, so each swatch ends in exactly one of the two
                // states.
                continue;
            }

            selectColors[i].CancleState();
        }
    }

}
