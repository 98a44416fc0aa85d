/*
 * Tags this background object and spawns a copy of the given shape as its child.
 */
using UnityEngine;

public class ItemBg : MonoBehaviour//道具管理脚本 
{
    public void SetData(string tag, Transform item)//传入物体的tag和图形
    {
        transform.tag = tag;
        Instantiate(item, transform);//实例化传入的图形
    }
}
