// Stand-in for the ad / push / local-notification / remote-settings plug-in manager: nothing is
// shown or paid; each call prints a line, and the host sets the ad fill and remote parameters.
using System;
using System.Collections.Generic;

public enum PMGameState
{
    Menu, InGame
}

public static class PluginManager
{
    public static bool Fill = true;
    public static PMGameState GameState = PMGameState.Menu;
    public static readonly List<(string text, DateTime when)> ScheduledNotifications = new List<(string text, DateTime when)>();
    static readonly HashSet<string> ready = new HashSet<string>();
    static readonly Dictionary<string, string> parameters = new Dictionary<string, string>();

    public static event Action<int> VideoWatchedWithSuccessEvent;
    public static event Action FailWhileWathchingVideoEvent, VideoWatchingCancelledEvent, EndOfAdEvent, AdFailEvent;
    public static event Action DisableAllTouchesEvent, EnableAllTouchesEvent;

    static void Log(string line)
    {
        Console.WriteLine("PluginManager." + line);
    }

    public static void SetRemoteParameter(string key, string value)
    {
        parameters[key] = value;
    }

    internal static void Reset()
    {
        Fill = true;
        GameState = PMGameState.Menu;
        ScheduledNotifications.Clear();
        ready.Clear();
        parameters.Clear();
        VideoWatchedWithSuccessEvent = null;
        FailWhileWathchingVideoEvent = VideoWatchingCancelledEvent = EndOfAdEvent = AdFailEvent = null;
        DisableAllTouchesEvent = EnableAllTouchesEvent = null;
    }

    public static void StartPluginManager()
    {
        Log("StartPluginManager");
    }

    public static void SetGameState(PMGameState state)
    {
        GameState = state;
        Log("SetGameState " + state);
    }

    public static void CacheAdWithVariant(string variant)
    {
        Log("CacheAdWithVariant " + variant + (Fill ? "" : " (no fill)"));
        if (Fill)
        {
            ready.Add(variant);
        }
    }

    public static bool IsAnyVideoAdAvaileable(string variant)
    {
        bool r = ready.Contains(variant);
        Log("IsAnyVideoAdAvaileable " + variant + " " + r);
        return r;
    }

    public static void ShowVideoForCoin(string variant)
    {
        Log("ShowVideoForCoin " + variant);
        if (ready.Remove(variant))
        {
            VideoWatchedWithSuccessEvent?.Invoke(1);
        }
        else
        {
            FailWhileWathchingVideoEvent?.Invoke();
        }
    }

    public static void ShowCachedAdWithVariant(string variant)
    {
        Log("ShowCachedAdWithVariant " + variant);
        DisableAllTouchesEvent?.Invoke();
        if (ready.Remove(variant))
        {
            EndOfAdEvent?.Invoke();
        }
        else
        {
            AdFailEvent?.Invoke();
        }
        EnableAllTouchesEvent?.Invoke();
    }

    public static void ShowPopup(string title, string message, string button)
    {
        Log("ShowPopup " + title + ": " + message + " [" + button + "]");
    }

    public static void RegisterPush()
    {
        Log("RegisterPush");
    }

    public static void ScheduleGameNotification(string text, DateTime when)
    {
        ScheduledNotifications.Add((text, when));
        Log("ScheduleGameNotification in " + Math.Round((when - DateTime.Now).TotalSeconds) + " s: " + text);
    }

    public static void ClearGameNotifications()
    {
        ScheduledNotifications.Clear();
        Log("ClearGameNotifications");
    }

    public static string GetRemoteParameter(string key)
    {
        parameters.TryGetValue(key, out string value);
        Log("GetRemoteParameter " + key + " " + (value ?? "null"));
        return value;
    }
}
