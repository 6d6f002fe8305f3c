// Stand-in for the game's Android AdMob plugin, which registers the engine singleton "GodotAdMob".
// There is no ad service: a load answers at once with its loaded signal, and showing a loaded
// rewarded video uses the video up and, a frame later, emits what a watched video would.
using Godot;

public class GodotAdMob : Godot.Object
{
    bool interstitialLoaded, rewardedLoaded, bannerLoaded;

    public void initWithContentRating(bool isReal, ulong instanceId, bool childDirected, bool isPersonalized, string maxAdContentRating) { }

    public void loadBanner(string id, bool isOnTop) { bannerLoaded = true; EmitSignal("on_admob_ad_loaded"); }
    public void showBanner() { }
    public void hideBanner() { }
    public void resize() { }
    public float getBannerWidth() => bannerLoaded ? 320f : 0f;
    public float getBannerHeight() => bannerLoaded ? 50f : 0f;

    public void loadInterstitial(string id) { interstitialLoaded = true; EmitSignal("on_interstitial_loaded"); }

    public void showInterstitial()
    {
        if (!interstitialLoaded) return;
        interstitialLoaded = false;
        EmitSignal("on_interstitial_close");
    }

    public void loadRewardedVideo(string id) { rewardedLoaded = true; EmitSignal("on_rewarded_video_ad_loaded"); }

    /// <summary>The video "plays" until the next frame, then rewards.</summary>
    public void showRewardedVideo()
    {
        if (!rewardedLoaded) return;
        rewardedLoaded = false;
        ((SceneTree)Engine.GetMainLoop()).CreateTimer(0).Connect("timeout", this, nameof(watched));
    }

    void watched()
    {
        EmitSignal("on_rewarded_video_ad_opened");
        EmitSignal("on_rewarded_video_started");
        EmitSignal("on_rewarded", "coins", 1);
        EmitSignal("on_rewarded_video_ad_closed");
    }
}
