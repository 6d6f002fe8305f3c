/*
 * Provides app-wide helpers and the JSON save file. SaveFile keeps all persistent values in one
 * Godot dictionary, DATA, loaded in _Ready and written back in _ExitTree, and between those points
 * other scripts read and write its keys directly. confirmPopup builds a dimmed modal dialog that
 * calls a given method on a node when confirmed, and the random helpers wrap GD.Randf and
 * System.Random.
 */
using Godot;
using System;

public class Global : Node
{
    public static void confirmPopup(string dialogText,Vector2 size, Node obj,string obj_method, params object[] obj_method_args){
        var bgGrey = new Godot.ColorRect();
        obj.AddChild(bgGrey);
        bgGrey.RectGlobalPosition = Vector2.Zero;
        // Ten times the viewport size, so the grey layer covers the screen wherever obj sits.
        bgGrey.RectSize = Game.SELF.GetViewport().Size * 10;

        bgGrey.Color = new Godot.Color(0,0,0,0.85f);

        var popup = new Godot.ConfirmationDialog();
        popup.Theme = (Godot.Theme) ResourceLoader.Load("res://scenes/Main/StartScreen/Shop/ShopTheme.tres");
        popup.WindowTitle = "";
        popup.DialogText = dialogText;
        // Both connections fire on any hide, confirm or cancel, freeing the dialog and its
        // backdrop together.
        popup.Connect("hide",popup,"queue_free");
        popup.Connect("hide",bgGrey,"queue_free");
        popup.PopupExclusive = true;
        popup.Resizable = false;

        // With params, a call with no extra arguments passes an empty array, not null, so this
        // branch binds nothing extra; the else runs only when null is passed explicitly.
        if(obj_method_args != null)
            popup.Connect("confirmed",obj,obj_method,new Godot.Collections.Array(obj_method_args));
        else 
            popup.Connect("confirmed",obj,obj_method);

        obj.AddChild(popup);
        // The dialog is a quarter of the viewport: 1280x720 gives 320x180.
        popup.PopupCentered((Game.SELF.GetViewport().Size*0.25f) );
        
        //Keeps the dialog at its position when its rect changes
        popup.Connect("item_rect_changed",popup,"set_position",new Godot.Collections.Array(new object[]{popup.RectPosition}));
    }


    static Random rng = new Random();
    /// <summary>
    /// Returns 1 with probability ratio, else 0; 0.25 gives 1 about a quarter of the time.
    /// </summary>
    public static float randRatio(float ratio) { return GD.Randf() < ratio ? 1 : 0; }
    public static bool randRatio_bool(float ratio) { return GD.Randf() < ratio; }
    /// <summary>
    /// Random.Next excludes max, so int.MaxValue is never returned.
    /// </summary>
    public static int TrueRand(int min = int.MinValue,int max = int.MaxValue) { return rng.Next(min,max); }

    public static void FatalError(string message)
    {
        throw new Exception(message);
    }
    
    public static class SaveFile
    {
        public static class DefaultKeys{
            public const string coins = "coins";
            public const string max_meters_travelled = "max_meters_travelled";
            public const string equippedJetpack = "equipped_jetpack";
            public const string equippedCostume = "equipped_costume";
            public const string settingsFPS = "Settings_FPS";
            public const string settingsVSYNC = "Settings_VSYNC";
            public const string settingsMSAA = "Settings_MSAA";
            public const string settingsFXAA = "Settings_FXAA";
            public const string settingsSFX = "Settings_SFX";
            public const string settingsBGM = "Settings_Music";
        }
        
        public const string path = "user://saveFile.json";
        /// <summary>
        /// One File object is shared; each read or write opens and closes it.
        /// </summary>
        private static File file = new File();

        private static Godot.Collections.Dictionary data;
        public static Godot.Collections.Dictionary DATA{ get{return data;} }
        
        private static string Read()
        {
            // With no file the content stays "{}", and opening for Write creates the file.
            var content = "{}";
            if(file.FileExists(path)){
                file.Open($"{path}",File.ModeFlags.Read);
                content = file.GetAsText();
            }else{
                file.Open($"{path}",File.ModeFlags.Write);
            }
            file.Close();
            return content;
        }
        private static void Write(string content)
        {
            file.Open($"{path}",File.ModeFlags.Write);
            file.StoreString(content);
            file.Close();
        }

        public static void Load()
        {
            var raw_data_json = JSON.Parse( Read() );
            // A parse failure leaves Result null, and the data then starts as an empty dictionary.
            if(raw_data_json.Result == null){
                data = new Godot.Collections.Dictionary();
                return;
            }

            // If the JSON root is not an object, such as an array, the cast gives null and DATA is
            // null.
            data = raw_data_json.Result as Godot.Collections.Dictionary;
        }

        public static void Save()
        {
            // The whole dictionary is rewritten on each save.
            Write( JSON.Print(data) );
        }
    }

    public override void _Ready()
    {
        SaveFile.Load();
        GD.Print("Global ready");
    }
    
    public override void _ExitTree()
    {
        SaveFile.Save();
        GD.Print("Global exit");
    }
}
