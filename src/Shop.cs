/*
 * Builds a scrollable shop panel whose rows subclasses create through addItem inside loadItems.
 * Each row shows a name and a price. An item counts as owned when its name is a key in
 * SaveFile.DATA, which zeroes its price and turns the button into EQUIP or EQUIPPED. Pressing a
 * row either equips it and refreshes every row, or opens a confirm popup that leads to a purchase.
 * Subclasses supply equip, loadItems and _afterReady, the last run once on the first _Process.
 */
using Godot;
using System;
using static Global;

public abstract class Shop : Panel {

    private VBoxContainer itemList;

    [Export]
    protected string shopName = "";

    /// <summary>
    /// Returns 0 for anything already owned, otherwise the default. Example: getPrice("X", 50) is
    /// 50 until X is saved.
    /// </summary>
    protected static int getPrice(string key, int def) => SaveFile.DATA.Contains(key) ? 0 : def;
    
    private static Theme theme = ResourceLoader.Load<Theme>("res://scenes/Main/StartScreen/Shop/ShopTheme.tres");
    
    #region class ShopItem

    private class ShopItem : TextureRect {
        [Signal]
        public delegate void itemPressed(string name, int price);

        /// <summary>
        /// NAME and PRICE are read back from the labels, so the label text is the row's only state.
        /// </summary>
        public string NAME {
            get {return GetNode<Label>("Name").Text;}
        }
        public int PRICE {
            // Strips the $ and spaces, so "$ 50" reads as 50; once updateAvailability writes "0",
            // it reads 0.
            get {return Convert.ToInt32(GetNode<Label>("Button/Price").Text.Replace("$","").Trim());}
        }

        public ShopItem(string name, int price, string iconPath) {

            Texture = ResourceLoader.Load<Texture>(iconPath);

            // Background
            ColorRect bg = new ColorRect();
            AddChild(bg);
            {
                bg.Name = "bg";
                bg.Color = new Color("2b2b2b");
                bg.RectSize = new Vector2(1220, 128);
                bg.ShowBehindParent = true;
            }

            // Name label
            Label nameLabel = new Label();
            AddChild(nameLabel);
            {
                nameLabel.Name = "Name";
                nameLabel.Text = name;
                nameLabel.Theme = theme;
                nameLabel.RectPosition = new Vector2(122, 37);
                nameLabel.RectSize = new Vector2(650, 38);
                nameLabel.RectScale = new Vector2(1.1f,1.1f);
            }

            // Buy button
            Button buyBtn = new Button();
            AddChild(buyBtn);
            {
                buyBtn.Name = "Button";
                buyBtn.Theme = theme;
    			buyBtn.RectPosition = new Vector2(1000, 18);
                buyBtn.RectSize = new Vector2(200, 90);
                // A button press is relayed as itemPressed with the row's name and effective
                // price.
                buyBtn.Connect("pressed", this, "emitSignalPressed");
            }

            // Price label (child of buy button)
            Label priceLabel = new Label();
            buyBtn.AddChild(priceLabel);
            {
                priceLabel.Name = "Price";
                priceLabel.Text = "$ "+Convert.ToString(price);
                priceLabel.Theme = theme;
                // Shifted left by the button width, so the right-aligned price ends at the
                // button's left edge.
                priceLabel.RectPosition = new Vector2(-200, 0);
                priceLabel.RectSize = buyBtn.RectSize;
                priceLabel.RectScale = new Vector2(0.9f,0.9f);
                priceLabel.Modulate = new Color("ffe681");
                priceLabel.Align = Label.AlignEnum.Right;
                priceLabel.Valign = Label.VAlign.Center;
            }

            // Runs with the default equippedItem, so a zero-priced row named Default starts as
            // EQUIPPED.
            updateAvailability();

        }

        public void updateAvailability(string equippedItem = "Default") {

            Button buyBtn = GetNode<Button>("Button");
            Label priceLabel = GetNode<Label>("Button/Price");

            // Owned items get price text 0, which makes PRICE 0 and turns the button into EQUIP or
            // EQUIPPED.
            if ( SaveFile.DATA.Contains(NAME)) priceLabel.Text = "0";

            buyBtn.Text = (PRICE > 0) ? "BUY" : ((NAME.Equals(equippedItem)) ? "EQUIPPED" : "EQUIP" );

            priceLabel.Visible = (buyBtn.Text == "BUY");

            // BUY is disabled when there is no coins entry or fewer coins than PRICE, for example
            // 30 coins against a price of 50. EQUIPPED is always disabled, so the equipped item
            // cannot be pressed again.
            buyBtn.Disabled = 
                (
                    buyBtn.Text == "BUY" && 
                    (!SaveFile.DATA.Contains(SaveFile.DefaultKeys.coins) || Convert.ToInt32(SaveFile.DATA[SaveFile.DefaultKeys.coins]) < PRICE )
                ) || buyBtn.Text == "EQUIPPED"
            ;

            // Only the equipped row gets a visible tint, at alpha 0.6.
            GetNode<ColorRect>("bg").Color = new Color(0.1f,0.15f,0.25f, buyBtn.Text.Equals("EQUIPPED") ? 0.6f : 0 );
        }

        /// <summary>
        /// Sends price 0 for owned items, so on_itemPressed equips instead of offering a purchase.
        /// </summary>
        public void emitSignalPressed() => EmitSignal("itemPressed", GetNode<Label>("Name").Text, (SaveFile.DATA.Contains(NAME))?0:PRICE );

    }

    #endregion

    #region Shop

    public override void _Ready() {
        // Centers the panel in the viewport, accounting for its scale.
        RectPosition = GetViewport().Size* 0.5f-(RectSize*RectScale*0.5f);

        itemList = GetNode<VBoxContainer>("ScrollContainer/ItemList");

        GetNode<Button>("BackBtn").Connect("pressed",this , "hide");
        GetNode<Label>("Details/ShopLabel").Text = shopName;

        // clear all the children
        foreach(Node n in itemList.GetChildren()) n.QueueFree();
        // Old rows are only queued for freeing, so they are still children while loadItems adds
        // the new ones in the same frame.
        loadItems();

        updateCoinsLabel();
    }

    private void updateCoinsLabel() => GetNode<Label>("Details/Coins/Label").Text = SaveFile.DATA.Contains(SaveFile.DefaultKeys.coins) ? Convert.ToString(SaveFile.DATA[SaveFile.DefaultKeys.coins]) : "0";

    protected void addItem(string name, int price, string iconPath) {
        ShopItem i = new ShopItem(name, price, iconPath);
        itemList.AddChild(i);
        i.Connect(nameof(ShopItem.itemPressed), this, "on_itemPressed");
    }

    private void popup_executePurchase(string name, int price) {
        // Coins are compared at confirmation time; if they are short, nothing changes.
        int coins = Convert.ToInt32(SaveFile.DATA[SaveFile.DefaultKeys.coins]);
        if ( coins >= price) {
            SaveFile.DATA[SaveFile.DefaultKeys.coins] = Convert.ToString(coins-price);
            // The new key marks the item as owned. on_itemPressed with price 0 then equips it and
            // refreshes every row's button.
            SaveFile.DATA.Add(name,"0");
            on_itemPressed(name, 0);
            updateCoinsLabel();
        }
    }

    protected void on_itemPressed(string name, int price = 0) {
        if ( price <= 0 ) { // already can be equipped
            equip(name);
            // Every row is re-evaluated against the newly equipped name, so the previous EQUIPPED
            // row becomes EQUIP.
            foreach(ShopItem si in itemList.GetChildren()) si.updateAvailability(name);
        } else {
            // Passes popup_executePurchase by name to confirmPopup, together with the name and
            // price it takes.
            confirmPopup($"Purchase {name} for {price}?",GetViewport().Size/4f, this,"popup_executePurchase", name, price);
        }
    }

    protected abstract void equip(string name);
    protected abstract void loadItems();

    protected abstract void _afterReady();

    public override void _Process(float delta) {
        // SetProcess(false) right after the first call makes _afterReady run exactly once, on the
        // first processed frame.
        _afterReady();
        SetProcess(false);
    }

    #endregion
}
