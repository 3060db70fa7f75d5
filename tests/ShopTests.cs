using System;
using System.Linq;
using Firebase.Auth;
using GamePlayer;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.EditorTests;

namespace Game.Tests
{
    /// <summary>
    /// Shop checks against a fresh Firebase user with a set wallet, catalogue and diamond packs.
    /// </summary>
    public class ShopTests
    {
        const string Cat = "01_animals_01_cat", Dog = "01_animals_02_dog", Horse = "01_animals_03_horse", Red = "02_bricks_bricks-red";
        /// <summary>
        /// Set by Ann; Db relies on Ann having run in the same test.
        /// </summary>
        string uid;

        // Ann signed in (today's reward taken) with her wallet and inventory, the catalogue and the five diamond packs,
        // on the menu; with the content copied and her room -A1 for the editor.
        Play Ann(int coin, int diamond, string inventory = "{}", bool editor = false)
        {
            // The editor tests start at ContentDownload so the content is copied before the room
            // opens.
            var p = new Play(editor ? "ContentDownload" : "LoginScene");
            // Creating the user also signs it in; Result blocks until that is done.
            uid = FirebaseAuth.DefaultInstance.CreateUserWithEmailAndPasswordAsync("ann@example.com", "secret123").Result.UserId;
            Put("UserProfile/" + uid, "{'Name':'Ann','Coin':" + coin + ",'Diamond':" + diamond + ",'DailyReward':'" + DateTime.Now.ToString("yyyy-MM-dd") + "'}");
            // Prices are in one currency each: red 2 and cat 4 diamonds, dog 30 and horse 200
            // coins. The infinite owl never shows in the item list.
            Put("ItemData", "{'" + Red + "':{'Coin':0,'Diamond':2},'" + Cat + "':{'Coin':0,'Diamond':4},'" + Dog + "':{'Coin':30,'Diamond':0},"
                + "'" + Horse + "':{'Coin':200,'Diamond':0},'01_animals_04_owl':{'Coin':5,'Diamond':0,'Infinite':true}}");
            Put("UserInventory/" + uid, inventory);
            // Diamonds per pack tier: Diamonds2 shows 25, and Diamonds3 credits 60.
            Put("InAppProduct", "{'t1':{'diamond':10},'t2':{'diamond':25},'t3':{'diamond':60},'t4':{'diamond':130},'t5':{'diamond':300}}");
            Put("DBrooms/-A1", "{'ID':'-A1','Name':'Castle','HostID':'" + uid + "','Mode':0,'FriendsID':[],'CreatedTime':'2020-01-01 10:00:00'}");
            Engine.RunOnMain(() => SceneManager.LoadScene("MenuProfile"));
            p.Run("wait 1");
            return p;
        }
        int Db(Play p, string path) { return (int)p.Db(path.Replace("{uid}", uid)); }
        /// <summary>
        /// Drops the transparent caret marker that text fields append.
        /// </summary>
        static string Text(string path) { return GameSession.Find(path).GetComponent<TMPro.TMP_Text>().text.Replace("<color=#FFFFFF00>|</color>", ""); }
        static string[] Tiles(string page)
        {
            // Each tile reads as "Name Price Count", e.g. "dog 30 2", in child order.
            return T(page).Find("Scroll/Viewport/List").Cast<Transform>().Select(t => string.Join(" ", new[] { "Name", "Price/Amount", "Owned/Count" }.Select(c => Text(page + "/Scroll/Viewport/List/" + t.name + "/" + c)))).ToArray();
        }

        [Fact]
        public void TheShopListsACategoryWithPricesAndOwnedCountsAndBuysTwoForCoins()
        {
            using (var p = Ann(100, 5, "{'" + Dog + "':2}"))
            {
                p.Run("click Shop");
                Assert.Equal(new[] { "cat 4 0", "dog 30 2", "horse 200 0" }, Tiles("ItemsPage"));
                // Amount index 1 is two units: 2 × 30 = 60, leaving 100 − 60 = 40 coins and 2 + 2
                // = 4 dogs.
                p.Run("click List/" + Dog, "click AmountChoice", "select AmountChoice 1");
                Assert.Equal(new[] { "1", "2", "3" }, GameSession.Find("AmountChoice").GetComponent<Dropdown>().options.Select(o => o.text));
                Assert.Equal("60", Text("PurchasePopup/Panel/Price"));
                p.Run("click PurchasePopup/Panel/Buy");
                Assert.Equal((40, 5, 4), (Db(p, "UserProfile/{uid}/Coin"), Db(p, "UserProfile/{uid}/Diamond"), Db(p, "UserInventory/{uid}/" + Dog)));
                Assert.Equal(new[] { "cat 4 0", "dog 30 4", "horse 200 0" }, Tiles("ItemsPage"));
                Assert.Equal("40", Text("TopBar/Coin"));
                p.Run("click Back");
                Assert.Equal("40", Text("Profile/Coin"));
            }
        }

        [Fact]
        public void TheWalletBoundsTheBuyButtonTheAmountsAndWhatTheTransactionLetsThrough()
        {
            using (var p = Ann(100, 5))
            {
                p.Run("click Shop", "click List/" + Horse);
                // The horse costs 200 of the 100 coins, so Buy stays disabled.
                Assert.False(GameSession.Find("PurchasePopup/Panel/Buy").GetComponent<Button>().interactable);
                // Two red bricks cost 2 × 2 = 4 of the 5 diamonds, leaving 1.
                p.Run("click PurchasePopup/Panel/Cancel", "click Tabs/Materials", "click bricks", "click List/" + Red, "click AmountChoice", "select AmountChoice 1", "click PurchasePopup/Panel/Buy");
                Assert.Equal((100, 1, 2), (Db(p, "UserProfile/{uid}/Coin"), Db(p, "UserProfile/{uid}/Diamond"), Db(p, "UserInventory/{uid}/" + Red)));
                Assert.Equal(new[] { "bricks red 2 2" }, Tiles("MaterialsPage"));
                // two cats cost 8 diamonds of the 1 left: the transaction refuses, nothing moves
                p.Run("click Tabs/Items", "click animals", "click List/" + Cat, "select AmountChoice 1", "click PurchasePopup/Panel/Buy");
                Assert.Equal((100, 1), (Db(p, "UserProfile/{uid}/Coin"), Db(p, "UserProfile/{uid}/Diamond")));
                Assert.Null(p.Db("UserInventory/" + uid + "/" + Cat));
                Assert.Equal("1", Text("TopBar/Diamond"));
            }
        }

        [Fact]
        public void CoinsForDiamondsMoveTheTiersAmountsAndTooFewDiamondsMoveNothing()
        {
            using (var p = Ann(100, 30))
            {
                p.Run("click Shop", "click Currency", "click Coins2");
                // Coins2 trades 22 diamonds for 2250 coins: 30 − 22 = 8 and 100 + 2250 = 2350.
                Assert.Equal(new[] { "2250 Blr Coin?", "22" }, new[] { Text("ConfirmBuyCoin/Panel/Question"), Text("ConfirmBuyCoin/Panel/Cost/Amount") });
                p.Run("click Yes");
                Assert.Contains("Purchase successful!", Text("Notif/Box/Message"));
                Assert.Equal((2350, 8), (Db(p, "UserProfile/{uid}/Coin"), Db(p, "UserProfile/{uid}/Diamond")));
                Assert.Equal("2350", Text("TopBar/Coin"));
                // Coins1 is refused with 8 diamonds left, and neither balance moves.
                p.Run("click Notif/Box/OK", "click Coins1", "click Yes");
                Assert.Contains("Oops, something went wrong!", Text("Notif/Box/Message"));
                Assert.Equal((2350, 8), (Db(p, "UserProfile/{uid}/Coin"), Db(p, "UserProfile/{uid}/Diamond")));
            }
        }

        [Fact]
        public void BuyingDiamondsIsAnsweredUnpaidAndCreditsNothing()
        {
            using (var p = Ann(100, 5))
            {
                p.Run("click Shop", "click Currency");
                Assert.Equal(new[] { "25", "1.99 USD" }, new[] { Text("Diamonds2/Amount"), Text("Diamonds2/Price") });
                // In the test store a purchase goes unpaid unless the next one is paid explicitly.
                p.Run("click Diamonds2");
                Assert.Equal("Purchase failed!", Text("Notif/Box/Message"));
                Assert.Equal(5, Db(p, "UserProfile/{uid}/Diamond"));
                Assert.Equal("5", Text("TopBar/Diamond"));
                Assert.Contains("RestorePurchases FAIL. Not supported on this platform. Current = OSXEditor", p.Run("click Restore"));
            }
        }

        [Fact]
        public void APurchaseTheTestLetsThroughCreditsTheTiersDiamondsOnceAndIsConfirmed()
        {
            using (var p = Ann(100, 5))
            {
                p.Run("click Shop", "click Currency");
                // Pays only the next purchase, so the second Diamonds3 click fails again: 5 + 60 =
                // 65, once.
                UnityPurchasing.PayNextPurchaseInTest();
                p.Run("click Diamonds3");
                Assert.Contains("Purchase successful!", Text("Notif/Box/Message"));
                Assert.Equal(65, Db(p, "UserProfile/{uid}/Diamond"));
                Assert.Equal("65", Text("TopBar/Diamond"));
                // An empty pending list shows the purchase was confirmed.
                Assert.Empty(UnityPurchasing.Pending);
                p.Run("click Notif/Box/OK", "click Diamonds3");
                Assert.Equal("Purchase failed!", Text("Notif/Box/Message"));
                Assert.Equal(65, Db(p, "UserProfile/{uid}/Diamond"));
            }
        }

        [Fact]
        public void AUsedUpItemsStorePanelBuysItThroughTheWalletAndItsBadgeRises()
        {
            using (var p = Ann(100, 5, "{'" + Dog + "':0}", true))
            {
                // The network is only needed while the room opens.
                using (new Network()) { p.Run("click -A1"); Settle(p); }
                Func<string> badge = () => Text("FavoriteSlots/" + Dog + "/Limit(Clone)/Background/Count");
                // Tapping an item with none left opens the store panel. Index 3 is four units: 4 ×
                // 30 = 120, more than the 100 coins.
                p.Run("click FavoriteSlots/" + Dog, Tap(Vector3.zero), "select StorePanel/Panel/AmountChoice 3");
                Assert.Equal("120", Text("StorePanel/Panel/Price"));
                p.Run("click StorePanel/Panel/Buy");
                Assert.Equal("Purchase failed!", Text("StorePanel/Notice/Message"));
                Assert.Equal((100, 0), (Db(p, "UserProfile/{uid}/Coin"), Db(p, "UserInventory/{uid}/" + Dog)));
                // Index 2 is three units: 100 − 90 = 10 coins, 0 + 3 = 3 dogs.
                p.Run("click StorePanel/Notice/OK", Tap(Vector3.zero), "select StorePanel/Panel/AmountChoice 2", "click StorePanel/Panel/Buy");
                Assert.Equal("Purchase successful!", Text("StorePanel/Notice/Message"));
                Assert.Equal((10, 3), (Db(p, "UserProfile/{uid}/Coin"), Db(p, "UserInventory/{uid}/" + Dog)));
                Assert.Equal("3", badge());
                // Placing one dog uses one up, so the badge drops to 2.
                p.Run("click StorePanel/Notice/OK", Tap(Vector3.zero));
                Assert.Equal("2", badge());
                Assert.NotNull(GameObject.Find(Dog + "_id000"));
            }
        }

        [Fact]
        public void AnEmptyRoomsBadgeShowsWhatTheMenuBoughtAndTheEditorsShopButtonOpensTheShop()
        {
            using (var p = Ann(100, 5, "{'" + Dog + "':5}", true))
            {
                // Buys two dogs in the menu: 5 + 2 = 7 should reach the room's badge.
                p.Run("click Shop", "click List/" + Dog, "select AmountChoice 1", "click PurchasePopup/Panel/Buy", "click Back");
                using (new Network()) { p.Run("click -A1"); Settle(p); }
                Assert.Equal("7", Text("FavoriteSlots/" + Dog + "/Limit(Clone)/Background/Count"));
                p.Run("click Tools/Shop");
                Assert.Equal("Main", SceneManager.GetActiveScene().name);
                Assert.Equal("dog 30 7", Tiles("ItemsPage")[1]);
            }
        }
    }
}
