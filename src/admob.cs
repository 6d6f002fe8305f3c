/*
 * Wraps the GodotAdMob engine singleton: init passes the configured flags and content rating to it
 * and connects its callbacks, whose handlers track whether interstitial and rewarded ads are
 * loaded and re-emit each event as this node's own signal. The load, show, query and resize calls
 * do nothing, or return false or a zero vector, when the singleton is absent.
 */
using System;
using Godot;

public class admob : Node
{
    [Signal] public delegate void banner_failed_to_load(int error_code);
    [Signal] public delegate void banner_loaded();
	[Signal] public delegate void rewarded(String currency, int ammount);
	[Signal] public delegate void rewarded_video_closed();
	[Signal] public delegate void rewarded_video_failed_to_load(int error_code);
	[Signal] public delegate void rewarded_video_left_application();
	[Signal] public delegate void rewarded_video_loaded();
	[Signal] public delegate void rewarded_video_opened();
	[Signal] public delegate void rewarded_video_started();
	[Signal] public delegate void interstitial_failed_to_load(int error_code);
	[Signal] public delegate void interstitial_closed();
	[Signal] public delegate void interstitial_loaded();

	private bool _is_real;
	[Export(PropertyHint.None, "")] public bool banner_on_top = true;
	[Export(PropertyHint.None, "")] public string banner_id;
	[Export(PropertyHint.None, "")] public string interstitial_id;
	[Export(PropertyHint.None, "")] public string rewarded_id;
	[Export(PropertyHint.None, "")] public bool is_personalized = true;
	[Export(PropertyHint.None, "")] public bool child_directed = false;
	/// <summary>
	/// Private but exported; holds one of G, PG, T or MA as a string, passed unchanged to
	/// initWithContentRating.
	/// </summary>
	[Export(PropertyHint.Enum, "G,PG,T,MA")] private string max_ad_content_rate;

	[Export(PropertyHint.None, "")] public bool is_real
	{
		get { return _is_real; }
		// Setting this in the tree re-runs init, so the plugin is re-initialised and its signals
		// are connected again; a value the scene sets before _EnterTree only waits for its init.
		set { _is_real = value; if (IsInsideTree()) init(); }
	}

	/// <summary>
	/// Stays null until init finds the singleton, and every null check below depends on it.
	/// </summary>
	private Godot.Object _admob_singleton;
	/// <summary>
	/// These flags are set only by loaded callbacks and cleared on a failed load or when the ad is
	/// shown, so each is true only between a load and the next show.
	/// </summary>
	private bool _is_interstitial_loaded;
	private bool _is_rewarded_video_loaded;

	public override void _EnterTree()
	{
		GD.Print("Enter Tree");
		// A missing singleton is only logged; the node stays usable, and its ad calls become
		// no-ops.
		if (!init())
		{
			GD.Print("AdMob Java Singleton not found");
		}
	}

	private bool init()
	{

		if (Engine.HasSingleton("GodotAdMob"))
		{
			GD.Print("GetInstanceId() " , GetInstanceId());
			_admob_singleton = Engine.GetSingleton("GodotAdMob");
			// Arguments are passed by position, so their order must match initWithContentRating's
			// parameters.
			_admob_singleton.Call(
				"initWithContentRating",
				_is_real,
				GetInstanceId(),
				child_directed,
				is_personalized,
				max_ad_content_rate);
			connect_signals();
			return true;
		}
		else
		{
			return false;
		}
	}

	public void connect_signals()
	{
		// Each plugin signal is tied to a handler by a name string, so renaming a handler without
		// updating its string leaves that signal unconnected.
		_admob_singleton.Connect("on_admob_ad_loaded", this, "_on_admob_ad_loaded");
		_admob_singleton.Connect("on_admob_banner_failed_to_load", this, "_on_admob_banner_failed_to_load");
		
		_admob_singleton.Connect("on_interstitial_failed_to_load", this, "_on_interstitial_failed_to_load");
		_admob_singleton.Connect("on_interstitial_loaded", this, "_on_interstitial_loaded");
		_admob_singleton.Connect("on_interstitial_close", this, "_on_interstitial_close");
		_admob_singleton.Connect("on_rewarded_video_ad_loaded", this, "_on_rewarded_video_ad_loaded");
		_admob_singleton.Connect("on_rewarded_video_ad_closed", this, "_on_rewarded_video_ad_closed");
		_admob_singleton.Connect("on_rewarded", this, "_on_rewarded");
		_admob_singleton.Connect("on_rewarded_video_ad_left_application", this, "_on_rewarded_video_ad_left_application");
		_admob_singleton.Connect("on_rewarded_video_ad_failed_to_load", this, "_on_rewarded_video_ad_failed_to_load");
		_admob_singleton.Connect("on_rewarded_video_ad_opened", this, "_on_rewarded_video_ad_opened");
		_admob_singleton.Connect("on_rewarded_video_started", this, "_on_rewarded_video_started");
	}

	public void load_banner()
	{
		if (_admob_singleton != null)
		{
			// banner_id and banner_on_top are read at call time, so changes take effect on the
			// next load.
			_admob_singleton.Call("loadBanner", banner_id, banner_on_top);
		}
	}

	public void load_interstitial()
	{
		if (_admob_singleton != null)
		{
			_admob_singleton.Call("loadInterstitial", interstitial_id);
		}
	}

	public bool is_interstitial_loaded()
	{
		// True only after init and an interstitial_loaded callback that has not yet been followed
		// by a show or a failure.
		return _admob_singleton != null && _is_interstitial_loaded;
	}

	public void load_rewarded_video()
	{
		if (_admob_singleton != null)
		{
			_admob_singleton.Call("loadRewardedVideo", rewarded_id);
		}
	}

	public bool is_rewarded_video_loaded()
	{
		return _admob_singleton != null && _is_rewarded_video_loaded;
	}

	public void show_banner()
	{
		if (_admob_singleton != null)
		{
			_admob_singleton.Call("showBanner");
		}
	}

	public void hide_banner()
	{
		if (_admob_singleton != null)
		{
			_admob_singleton.Call("hideBanner");
		}
	}

	public void show_interstitial()
	{
		if (_admob_singleton != null)
		{
			_admob_singleton.Call("showInterstitial");
			// The flag is cleared right after the show call, so a new load_interstitial and loaded
			// callback are needed before showing again.
			_is_interstitial_loaded = false;

		}
	}

	public void show_rewarded_video()
	{
		if (_admob_singleton != null)
		{
			_admob_singleton.Call("showRewardedVideo");
			// Same rule as for interstitials: one loaded rewarded video counts for one show.
			_is_rewarded_video_loaded = false;
		}
	}

	public void banner_resize()
	{
		if (_admob_singleton != null)
		{
			_admob_singleton.Call("resize");
		}
	}

	public Vector2 get_banner_dimension()
	{
		if (_admob_singleton != null)
		{
			// The plugin results are unboxed straight to float, so they must come back as floats;
			// without the singleton the size is zero by zero.
			float width = (float) _admob_singleton.Call("getBannerWidth");
			float height = (float) _admob_singleton.Call("getBannerHeight");
			return new Vector2(width, height);
		}
		else
		{
			return new Vector2();
		}
	}

	/// <summary>
	/// The plugin's generic ad-loaded signal is reported as banner_loaded.
	/// </summary>
	public void _on_admob_ad_loaded()
	{
		GD.Print("banner_loaded");
		EmitSignal("banner_loaded");
	}

	public void _on_admob_banner_failed_to_load(int error_code)
	{
		GD.Print("banner_failed_to_load ", error_code);
		EmitSignal("banner_failed_to_load", error_code);
	}

	public void _on_interstitial_failed_to_load(int error_code)
	{
		// Clearing here keeps is_interstitial_loaded false after a failed load.
		_is_interstitial_loaded = false;
		
		GD.Print("interstitial_failed_to_load ", error_code);
		EmitSignal("interstitial_failed_to_load", error_code);
	}

	public void _on_interstitial_loaded()
	{
		_is_interstitial_loaded = true;
		GD.Print("interstitial_loaded");
		EmitSignal("interstitial_loaded");
	}

	/// <summary>
	/// Closing leaves the loaded flag alone; show_interstitial has already cleared it.
	/// </summary>
	public void _on_interstitial_close()
	{
		GD.Print("interstitial_closed");
		EmitSignal("interstitial_closed");
	}

	public void _on_rewarded_video_ad_loaded()
	{
		_is_rewarded_video_loaded = true;
		GD.Print("rewarded_video_loaded");
		EmitSignal("rewarded_video_loaded");
	}

	public void _on_rewarded_video_ad_closed()
	{
		GD.Print("rewarded_video_closed");
		EmitSignal("rewarded_video_closed");
	}

	/// <summary>
	/// Passes the reward currency and amount unchanged to listeners of rewarded.
	/// </summary>
	public void _on_rewarded(String currency, int amount)
	{
		GD.Print("rewarded ", currency, " ", amount);
		EmitSignal("rewarded", currency, amount);
	}
	
	public void _on_rewarded_video_ad_left_application()
	{
		GD.Print("rewarded_video_left_application");
		EmitSignal("rewarded_video_left_application");
	}

	public void _on_rewarded_video_ad_failed_to_load(int error_code)
	{
		// A failed rewarded load leaves is_rewarded_video_loaded false until the next loaded
		// callback.
		_is_rewarded_video_loaded = false;
		
		GD.Print("rewarded_video_failed_to_load ",error_code);
		EmitSignal("rewarded_video_failed_to_load", error_code);
	}

	public void _on_rewarded_video_ad_opened()
	{
		GD.Print("rewarded_video_opened");
		EmitSignal("rewarded_video_opened");
	}
	public void _on_rewarded_video_started()
	{
		GD.Print("rewarded_video_started");
		EmitSignal("rewarded_video_started");
	}
}
