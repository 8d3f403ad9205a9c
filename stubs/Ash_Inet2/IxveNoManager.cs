// Stand-in for Ash_Inet2's IxveNoManager (online-service channels, in-app messages, web targets); see README.md.
// Channels are only those that ChannelsEnable was given; there are no in-app messages and no web access.
using System;
using System.Collections.Generic;

namespace Ash_Inet
{
    public static class IxveNoManager
    {
        private static readonly List<string> s_channelIds = new List<string>();
        private static readonly Dictionary<string, bool> s_channelEnabled = new Dictionary<string, bool>();

        public static int ChannelsGetCount() { return s_channelIds.Count; }

        public static string ChannelsGetID(int index) { return s_channelIds[index]; }

        public static bool ChannelsSettingsAllowed(string id) { return s_channelEnabled.ContainsKey(id); }

        public static string ChannelsGetDescription(string id) { return string.Empty; }

        public static bool ChannelsGetEnabled(string id)
        {
            bool enabled;
            return s_channelEnabled.TryGetValue(id, out enabled) && enabled;
        }

        public static void ChannelsEnable(string id, bool enable)
        {
            if (!s_channelEnabled.ContainsKey(id))
                s_channelIds.Add(id);
            s_channelEnabled[id] = enable;
        }

        public static int GetInAppMessageCount() { return 0; }

        public static Ash_Inet2.InAppMessageType GetInAppMessageType(int index) { throw new ArgumentOutOfRangeException("index"); }

        public static string GetInAppMessageText(int index) { throw new ArgumentOutOfRangeException("index"); }

        public static string GetInAppMessageName(int index) { throw new ArgumentOutOfRangeException("index"); }

        /// <summary>Opens nothing: the stand-in has no web targets.</summary>
        public static void OpenWebTargetInBrowser2(string target, string posParam) { }
    }
}
