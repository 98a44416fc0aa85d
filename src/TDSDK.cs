/*
 * Starts an analytics session tagged with a channel string chosen from the inspector enum, turns
 * on exception reporting, and keeps this object across scene loads. Pausing ends the session, and
 * resuming starts a new one with the same IDs.
 */
using UnityEngine;

public class TDSDK : MonoBehaviour
{
    public enum _Channel { GooglePlay, TapTap, _4399, Hykb}
    string channelID;
    public _Channel _channel;  
    string appAnalyticsID = "YOUR_TALKINGDATA_APP_ID";

    void Awake()
    {
        // Each of the four enum values maps to its own channel string here.
        if (_channel == _Channel.GooglePlay)
        {
            channelID = "GooglePlay";
        }
        else if (_channel == _Channel.TapTap)
        {
            channelID = "TapTap";
        }
        else if (_channel == _Channel._4399)
        {
            channelID = "4399";
        }
        else if (_channel == _Channel.Hykb)
        {
            channelID = "Hykb";
        }
        TalkingDataPlugin.SessionStarted(appAnalyticsID, channelID);
        TalkingDataPlugin.SetExceptionReportEnabled(true);
        DontDestroyOnLoad(this);
    }
    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            TalkingDataPlugin.SessionStoped();
        }
        else
        {
            TalkingDataPlugin.SessionStarted(appAnalyticsID, channelID);
        }
    }
}
