// The shop (Purchase, loaded additively): the wallet, the currency page (diamond packs bought through the store
// stand-in, coin packs bought with diamonds), the item and material pages that PurchasingItemManager fills with
// ItemShop tiles, the buy popup with its amount, the confirmation, notice and loading panels. Also the persistent
// IAPManager and the ItemShop tile.
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static GamePlayer.SceneKit;

namespace GamePlayer
{
    // An event trigger: pressing the object (before a dropdown opens its list) runs the wired calls.
    sealed class OnPress : MonoBehaviour, IPointerDownHandler
    {
        /// <summary>
        /// The event is created in the field initializer, so listeners can be added as soon as the
        /// component exists.
        /// </summary>
        public UnityEvent pressed = new UnityEvent();
        public void OnPointerDown(PointerEventData data) { pressed.Invoke(); }
    }

    static class PurchaseScene
    {
        [Persistent(40)]
        static void Shop()
        {
            // Adds the IAPManager object. Then it registers a builder for the ItemShop tile under
            // that name in Resources.Registry, through Engine.Asset.
            Add<IAPManager>("IAPManager");
            Resources.Registry["ItemShop"] = Engine.Asset(() =>
            {
                // The tile is an Image root with a Button, Icon and Frame images, an Owned badge
                // with a Count text, a Price badge with an Amount text, and a Name text.
                var tile = Ui<Image>("ItemShop");
                tile.gameObject.AddComponent<Button>();
                var t = tile.transform;
                Ui<Image>("Icon", t); Ui<Image>("Frame", t);
                Tmp("Count", Ui<Image>("Owned", t).transform);
                Tmp("Amount", Ui<Image>("Price", t).transform);
                Tmp("Name", t);
                return tile.gameObject;
            });
        }


        [Scene("Purchase")]
        static void Purchase()
        {
            var canvas = Ui("PurchaseCanvas").transform;
            var shop = Ui<PurchasingItemManager>("Shop", canvas);
            // The manager's fields are set by name through Set.
            Set(shop, "mobileCanvas", true);
            var top = Ui("TopBar", canvas).transform;
            Set(shop, "CoinText", Tmp("Coin", top, "0"));
            Set(shop, "DiamondText", Tmp("Diamond", top, "0"));
            // Wire returns the button, and its object becomes the manager's back button; pressing
            // it calls closePurchase.
            Set(shop, "backButton", Wire("Back", top, shop, "closePurchase").gameObject);
            Wire("Restore", top, IAPManager.Instance, "RestorePurchases");
            var tabs = Ui("Tabs", canvas).transform;
            // The tab index i is passed to SwitchCategoryBtn: 0 is Currency, 1 is Items and 2 is
            // Materials. This is the same order in which the pages are created under Pages below.
            for (int i = 0; i < 3; i++) Wire(new[] { "Currency", "Items", "Materials" }[i], tabs, shop, "SwitchCategoryBtn", i);

            // the pages: currency, items, materials
            var pages = Ui("Pages", canvas).transform;
            Set(shop, "categoryParent", pages);
            var currency = Ui("CurrencyPage", pages).transform;
            var diamonds = Ui("DiamondPacks", currency).transform;
            var packs = Ui("List", diamonds).transform;
            Set(shop, "btnBuyCoin", diamonds);
            // Makes five diamond packs, Diamonds1 to Diamonds5, each calling BuyDiamond with its
            // zero-based index. Their Amount and Price texts start empty.
            for (int i = 0; i < 5; i++)
            {
                var pack = Ui<Button>("Diamonds" + (i + 1), packs);
                pack.onClick.AddPersistentListener(shop, "BuyDiamond", i);
                Tmp("Amount", pack.transform); Tmp("Price", pack.transform);
            }
            var coins = Ui("CoinPacks", currency).transform;
            // Each row is a coin amount and its diamond cost. For i = 2, the pack Coins3 shows
            // Amount 3550 and Cost 34.
            int[,] tiers = { { 1000, 10 }, { 2250, 22 }, { 3550, 34 }, { 4850, 46 }, { 6200, 58 } };
            for (int i = 0; i < 5; i++)
            {
                var pack = Ui<Button>("Coins" + (i + 1), coins);
                // The handler receives the pack's own transform rather than an index.
                pack.onClick.AddPersistentListener(shop, "OpenConfirmBuyCoinBtn", pack.transform);
                Tmp("Amount", pack.transform, tiers[i, 0].ToString()); Tmp("Cost", pack.transform, tiers[i, 1].ToString());
                Ui<Image>("Icon", pack.transform).sprite = MenuProfileScene.Blank("coins" + (i + 1));
            }
            // The Items and Materials pages each get one button per subcategory name listed here.
            Page("ItemsPage", pages, shop, "SwitchSubItemCategoryBtn", "basicgeometry", "architectural", "animals", "mechanical");
            Page("MaterialsPage", pages, shop, "SwitchSubMaterialCategoryBtn", "bricks", "colors", "concrete");

            // the buy popup of an item: icon, name, price (coin or diamond), buy, the amount
            var popup = Ui("PurchasePopup", canvas, false);
            Set(shop, "popupPurchase", popup);
            var panel = Ui("Panel", popup.transform).transform;
            // Close and Cancel both just deactivate the popup.
            Wire("Close", panel, popup, "SetActive", false);
            Ui<Image>("Icon", panel); Tmp("Name", panel);
            var price = Tmp("Price", panel).transform;
            Ui<Image>("CoinIcon", price); Ui<Image>("DiamondIcon", price);
            var buy = Button("Buy", panel, "Buy");
            Wire("Cancel", panel, popup, "SetActive", false);
            var amount = Ui<TMP_Dropdown>("AmountChoice", panel);
            // There are five choices, so dropdown value 0 stands for amount 1 and value 4 for
            // amount 5.
            foreach (var n in new[] { "1", "2", "3", "4", "5" }) amount.options.Add(new Dropdown.OptionData(n));
            amount.onValueChanged.AddPersistentListener(shop, "UpdateTotalItem", amount);
            // UpdateValueDropdown receives the dropdown itself on each press.
            amount.gameObject.AddComponent<OnPress>().pressed.AddPersistentListener(shop, "UpdateValueDropdown", amount);
            // Buy first calls confirmPurchaseBtn with the dropdown and then hides the popup; the
            // two persistent listeners run in that order.
            buy.onClick.AddPersistentListener(shop, "confirmPurchaseBtn", amount);
            buy.onClick.AddPersistentListener(popup, "SetActive", false);

            // coins for diamonds: the question, the pack's picture, its diamond cost
            var confirm = Ui("ConfirmBuyCoin", canvas, false);
            Set(shop, "confirmBuyCoinPanel", confirm);
            var box = Ui("Panel", confirm.transform).transform;
            Tmp("Question", box); Ui<Image>("Icon", box); Tmp("Amount", Ui("Cost", box).transform);
            // Yes calls BuyCoin and then hides the confirmation, while No only hides it.
            Wire("Yes", box, shop, "BuyCoin").onClick.AddPersistentListener(confirm, "SetActive", false);
            Wire("No", box, confirm, "SetActive", false);

            var notif = Ui("Notif", canvas, false);
            Set(shop, "notifPanel", notif);
            var message = Ui("Box", notif.transform).transform;
            Tmp("Message", message); Ui<Image>("Color", message);
            Wire("OK", message, notif, "SetActive", false);
            // The loading panel is a plain label on the canvas.
            Set(shop, "loadingPanel", Label("Loading", canvas, "Loading...").gameObject);
            Set(shop, "bottomMenu", Ui("BottomMenu", canvas, false));
        }

        // A page of items or materials: its subcategory buttons and the grid PurchasingItemManager fills.
        static void Page(string name, Transform pages, PurchasingItemManager shop, string method, params string[] categories)
        {
            // Each subcategory button passes its own name to the method. For example, the bricks
            // button calls SwitchSubMaterialCategoryBtn with "bricks".
            var page = Ui(name, pages).transform;
            var subs = Ui("Categories", page).transform;
            foreach (var c in categories) Wire(c, subs, shop, method, c);
            // The grid named List sits in a 1000 by 1200 viewport inside a Scroll object.
            var view = Ui("Viewport", Ui("Scroll", page).transform);
            ((RectTransform)view.transform).sizeDelta = new Vector2(1000, 1200);
            Ui<GridLayoutGroup>("List", view.transform).gameObject.AddComponent<ContentSizeFitter>();
        }
    }
}
