// Plain stand-ins for the ad SDK (Together.TGSDK) and the analytics SDK (TalkingDataPlugin): no ad
// or analytics service is reached; what they would show or report is printed.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Together
{
    public static class TGSDK
    {
        static bool loaded;

        // Scene ids whose ads reward the player; the player host names them.
        public static readonly HashSet<string> RewardedScenes = new HashSet<string>();

        public static Action<string> PreloadAdSuccessCallback;
        public static Action<string> PreloadAdFailedCallback;
        public static Action<string> CPAdLoadedCallback;
        public static Action<string> VideoAdLoadedCallback;
        public static Action<string> AdShowSuccessCallback;
        public static Action<string> AdCloseCallback;
        public static Action<string> AdRewardSuccessCallback;

        public static void Initialize(string appId, string channelId)
        {
            loaded = false;
        }

        public static void PreloadAd()
        {
            loaded = true;
        }

        public static bool CouldShowAd(string sceneId)
        {
            return loaded;
        }

        // The ad is shown and closed at once; a rewarded scene id then rewards.
        public static void ShowAd(string sceneId)
        {
            Engine.Log("[ad] " + sceneId);
            Call(AdShowSuccessCallback, sceneId);
            Call(AdCloseCallback, sceneId);
            if (RewardedScenes.Contains(sceneId))
            {
                Call(AdRewardSuccessCallback, sceneId);
            }
        }

        static void Call(Action<string> callback, string sceneId)
        {
            if (callback != null)
            {
                callback(sceneId);
            }
        }
    }
}

public static class TalkingDataPlugin
{
    public static void SessionStarted(string appId, string channelId)
    {
        Engine.Log("[analytics] session started, channel " + channelId);
    }

    public static void SessionStoped()
    {
        Engine.Log("[analytics] session stopped");
    }

    public static void SetExceptionReportEnabled(bool enabled)
    {
        Engine.Log("[analytics] exception reports " + (enabled ? "on" : "off"));
    }
}
