/*
 * On Start, tints this sprite with the menu's chosen left, right or middle color according to its
 * tag, then hides the sibling colorSprite.
 */
using UnityEngine;

public class ItemPureColor : MonoBehaviour
{
    private void Start()
    {

        if (transform.CompareTag("Left")) 
        {
            GetComponent<SpriteRenderer>().color = MenuPanel.instance.selectedColor_left;
        }
        else if (transform.CompareTag("Right"))
        {
            GetComponent<SpriteRenderer>().color = MenuPanel.instance.selectedColor_right;
        }
        else if (transform.CompareTag("Middle"))
        {
            GetComponent<SpriteRenderer>().color = MenuPanel.instance.selectedColor_middle;
        }
            
        // Runs for every tag, so the sibling is hidden even when none of the three tags matched
        // and no tint was applied.
        transform.parent.Find("colorSprite").gameObject.SetActive(false);
    }
}
