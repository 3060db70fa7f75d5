// The editor's palettes in Main: the item catalogue (its category buttons and the item list with download and
// count badges), the material categories, the colour swatches, the download panel and the store panel that
// favoriteSlotManager fills. Commands: `pick R G B` picks a colour on the colour picker; `material PATH` prints
// the material an object is painted with.
using System;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static GamePlayer.SceneKit;

namespace GamePlayer
{
    static class MainPalettes
    {

        public static void Build(Transform canvas, UIManager ui, favoriteSlotManager slots, ComponentsManager items, MaterialManager materials)
        {
            // the item catalogue: a category fills the item list
            Add<UIReuseableAssets>("UIReuseableAssets");
            Ui("selectedIndicator", canvas);
            Wire("Items", canvas, items, "showPanel");
            var categories = Ui("ItemCategories", canvas).transform;
            foreach (var c in new[] { "basicgeometry", "architectural", "animals", "mechanical" }) Wire(c, categories, items, "LoadComponents", c);
            Set(ui, "downloadStatus", Engine.Asset(() => Ui<Image>("Download").gameObject).transform);

            // paint: material categories (shown for blocks), the colour picker's swatches
            var paint = Ui("MaterialCategories", canvas).transform;
            foreach (var c in new[] { "bricks", "colors", "colorpicker" }) Wire(c, paint, materials, "LoadMaterials", c);
            Set(ui, "basicGeometryProperties", new[] { paint });
            Set(ui, "customComponentsProperties", new[] { Ui("ItemProperties", canvas).transform });
            Wire("Properties", canvas, slots, "updateMaterialList", 1);
            Wire("AddColor", paint, slots, "AddColor");
            Wire("DeleteColors", paint, slots, "DeleteSwatches", true);
            slots.ColorButtonPrefab = Engine.Asset(() =>
            {
                var root = Ui("ColorSwatch");
                var color = Button("Color", root.transform);
                var swatch = color.gameObject.AddComponent<ColorSwatch>();
                swatch.ColorImage = color.GetComponent<Image>();
                color.onClick.AddPersistentListener(swatch, "SelectSwatch");
                swatch.DeleteButton = Wire("Delete", color.transform, swatch, "DeleteSwatch").gameObject;
                swatch.DeleteButton.SetActive(false);
                return root;
            });

            // a missing bundle: download it from the content server, or not
            Wire("Download", slots.panelDownload.transform, slots, "DownloadComponentFcn");
            Wire("Cancel", slots.panelDownload.transform, slots.panelDownload, "SetActive", false);

            // the store panel of a used-up item: the wallet, the item, its price and the amount to buy
            var store = slots.panelStore.transform;
            var panel = Ui("Panel", store).transform;
            Wire("Close", panel, slots.panelStore, "SetActive", false);
            Ui<Image>("Icon", Ui("Preview", panel).transform);
            Tmp("Coin", panel); Tmp("Diamond", panel); Tmp("Name", panel);
            var price = Tmp("Price", panel).transform;
            Ui<Image>("CoinIcon", price); Ui<Image>("DiamondIcon", price);
            var shop = store.gameObject.AddComponent<StoreManager>();
            Wire("Buy", panel, shop, "BuyItem");
            Wire("Cancel", panel, slots.panelStore, "SetActive", false);
            Tmp("Amount", panel, "Amount");
            var amount = Ui<TMP_Dropdown>("AmountChoice", panel);
            foreach (var n in new[] { "1", "2", "3", "4", "5" }) amount.options.Add(new Dropdown.OptionData(n));
            amount.onValueChanged.AddPersistentListener(shop, "UpdateTotalItem", amount);
            var notice = Ui("Notice", store, false);
            Tmp("Message", notice.transform);
            Wire("OK", notice.transform, notice, "SetActive", false).onClick.AddPersistentListener(slots.panelStore, "SetActive", false);
        }

        // pick R G B: the user picks this colour (0 to 1 each) on the colour picker.
        [Command("pick")]
        static void Pick(string[] a)
        {
            Func<int, float> n = i => float.Parse(a[i], CultureInfo.InvariantCulture);
            GameSession.Find("ColorPicker").GetComponent<CUIColorPicker>().SelectColor(new Color(n(0), n(1), n(2)));
        }
        // material PATH: the material the object (a block, or a slot's piece) is painted with, and its colour.
        [Command("material")]
        static void Material(string[] a)
        {
            var m = GameSession.Find(a[0]).GetComponentInChildren<Renderer>().sharedMaterial;
            Console.WriteLine(a[0] + "  material " + m.name + "  colour " + m.color.ToString());
        }
    }
}
