// Stand-ins for the ad SDKs (ImoAds, ZaldatoAds, TNCPManager, UnityEngine.Advertisements): each
// show prints a line; a video is always reported loaded and a shown video is reported finished.
using System;
using UnityEngine;

public class ImoAds : MonoBehaviour
{
    static ImoAds instance;
    void Awake() { if (instance == null) instance = this; }
    public static ImoAds getInstance() { return instance; }
    public void InitPlugin() { }
    public void showInterstitial(int placement) { Console.WriteLine("ad: interstitial " + placement); }
}

public enum ZALDATOBannerSpace { DOUBLE_SOULS, DOUBLE_JADE, DUEL_OVER }

public class ZaldatoAds
{
    static readonly ZaldatoAds instance = new ZaldatoAds();
    public static ZaldatoAds getInstance() { return instance; }
    public void showInterstitial(ZALDATOBannerSpace space) { Console.WriteLine("ad: interstitial " + space); }
    public void showVideo(ZALDATOBannerSpace space) { Console.WriteLine("ad: video " + space); }
    public bool isVideoLoaded() { return true; }
}

public static class TNCPManager
{
    public static void Start() { }
    public static void Show() { Console.WriteLine("ad: cross promotion"); }
    public static void Hide() { }
}

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        public static bool IsReady() { return true; }
        public static void Show(string placementId) { Console.WriteLine("ad: " + placementId); }
        public static void Show(ShowOptions options)
        {
            Console.WriteLine("ad: rewarded video");
            // Unity Ads calls this back only after the ad closes, which may give Skipped or
            // Failed; this stub always calls it at once, inside Show.
            options.resultCallback?.Invoke(ShowResult.Finished);
        }
    }
}
