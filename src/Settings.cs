/*
 * Runs the settings panel: each control's handler applies a graphics or audio option and stores it
 * in the save data. _Ready connects the handlers, fills the controls from saved values, writing
 * defaults for missing keys, then calls every handler once so the stored settings take effect at
 * startup.
 */
using Godot;
using System;

public class Settings : Panel
{
    private Godot.OptionButton optionFPS { get{ return GetNode<Godot.OptionButton>("Content/Graphics/FPS/options"); } }
    private Godot.OptionButton optionMSAA { get{ return GetNode<Godot.OptionButton>("Content/Graphics/MSAA/options"); } }
    private Godot.Button optionVSYNC { get{ return GetNode<Godot.Button>("Content/Graphics/Vsync/toggle"); } }
    private Godot.Button optionFXAA { get{ return GetNode<Godot.Button>("Content/Graphics/FXAA/toggle"); } }
    private Godot.Button optionSFX { get{ return GetNode<Godot.Button>("Content/Sound/SFX/Toggle"); } }
    private Godot.Button optionBGM { get{ return GetNode<Godot.Button>("Content/Sound/BGM/Toggle"); } }

	public override void _Ready()
	{
        // Connects to the Control's own hide, so Back closes the panel.
        GetNode<Godot.Button>("BackBtn").Connect("pressed",this,"hide");

        RectPosition = (GetViewport().Size*0.5f) - RectSize*RectScale*0.5f;

        optionFPS.Connect("item_selected", this, "settings_set_FPS");
        optionVSYNC.Connect("toggled", this, "settings_set_VSYNC");
        optionMSAA.Connect("item_selected", this, "settings_set_MSAA");
        optionFXAA.Connect("toggled", this, "settings_set_FXAA");
        optionSFX.Connect("toggled", this, "settings_set_SFX");
        optionBGM.Connect("toggled", this, "settings_set_BGM");

        // Defaults: index 0 for FPS and MSAA, VSync and FXAA off, effects and music on.
        optionFPS.Selected = Convert.ToInt32( getVal(Global.SaveFile.DefaultKeys.settingsFPS, 0));
        optionVSYNC.Pressed = Convert.ToBoolean(getVal(Global.SaveFile.DefaultKeys.settingsVSYNC, false));
        optionMSAA.Selected = Convert.ToInt32(getVal(Global.SaveFile.DefaultKeys.settingsMSAA, 0));
        optionFXAA.Pressed = Convert.ToBoolean(getVal(Global.SaveFile.DefaultKeys.settingsFXAA, false));
        optionSFX.Pressed = Convert.ToBoolean(getVal(Global.SaveFile.DefaultKeys.settingsSFX, true));
        optionBGM.Pressed= Convert.ToBoolean(getVal(Global.SaveFile.DefaultKeys.settingsBGM, true));

        // Calling each handler directly applies every value, since setting Selected doesn't emit
        // item_selected.
        settings_set_FPS(optionFPS.Selected);
        settings_set_MSAA(optionMSAA.Selected);
        settings_set_FXAA(optionFXAA.Pressed);
        settings_set_VSYNC(optionVSYNC.Pressed);
        settings_set_SFX(optionSFX.Pressed);
        settings_set_BGM(optionBGM.Pressed);
    }

    private void saveKey(String key, object value)
    {
        if (Global.SaveFile.DATA.Contains(key))
            Global.SaveFile.DATA[key] = value;
        else
            Global.SaveFile.DATA.Add(key, value);
    }

    /// <summary>
    /// A missing key gets the fallback written in, so later reads find it.
    /// </summary>
    private object getVal(string key, object fallback)
    {
        if(Global.SaveFile.DATA.Contains(key))
            return Global.SaveFile.DATA[key];
        Global.SaveFile.DATA.Add(key, fallback);
        return fallback;
    }

    public void settings_set_FPS(int idx){
        // Index 0 caps at 30 FPS; any other index gives 60.
        Engine.TargetFps = (idx == 0) ? 30 : 60;
        saveKey(Global.SaveFile.DefaultKeys.settingsFPS, idx);
    }
    
    public void settings_set_VSYNC(bool b){
        OS.VsyncEnabled = b;
        saveKey(Global.SaveFile.DefaultKeys.settingsVSYNC, b);
    }

    public void settings_set_MSAA(int idx){
        // The index is cast straight to Viewport.MSAA, so the option order must match that enum.
        GetViewport().Msaa = (Godot.Viewport.MSAA)idx;
        saveKey(Global.SaveFile.DefaultKeys.settingsMSAA, idx);
    }

    public void settings_set_FXAA(bool b){
        GetViewport().Fxaa = b;
        saveKey(Global.SaveFile.DefaultKeys.settingsFXAA, b);
    }
    
    public void settings_set_SFX(bool b){
        // Bus 1 carries effects and bus 2 music; a pressed toggle means unmuted.
        AudioServer.SetBusMute(1,!b);
        saveKey(Global.SaveFile.DefaultKeys.settingsSFX, b);
    }
    
    public void settings_set_BGM(bool b){
        AudioServer.SetBusMute(2,!b);
        saveKey(Global.SaveFile.DefaultKeys.settingsBGM, b);
    }

}
