/*
 * Store page addresses that the menu's rate button opens, chosen by the SDK's distribution
 * channel.
 */
using UnityEngine;

public class URL
{
    //google play visit link
    public const string GooglePlay = "https://play.google.com/store/apps/details?id=YOUR_GOOGLE_PLAY_APP_ID";
    //Tap tap visit link
    public const string TapTap = "https://www.taptap.com/app/YOUR_TAPTAP_APP_ID";
    //app store visit link
    public const string Apple = "itms-apps://itunes.apple.com/cn/app/id{YOUR_APPLE_APP_ID}?mt=8&action=write-review";
}
