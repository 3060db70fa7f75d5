using System.IO;
using System.Linq;
using Firebase.Auth;
using GamePlayer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Game.Tests.EditorTests;

namespace Game.Tests
{
    public class PalettesTests
    {
        /// <summary>
        /// Cube carries the _id000 suffix, the name the first placed cube gets in the scene.
        /// </summary>
        const string Cube = "01_basicgeometry_01_cube_id000", Red = "02_bricks_bricks-red", Dog = "01_animals_02_dog", Horse = "01_animals_03_horse";

        // Ann, signed in with her wallet, the catalogue's prices and the inventory given, in the editor on her room
        // -A1 (with the creation given) opened from the menu.
        static Play Owner(string inventory, string build = null)
        {
            var p = new Play("ContentDownload");
            string uid = FirebaseAuth.DefaultInstance.CreateUserWithEmailAndPasswordAsync("ann@example.com", "secret123").Result.UserId;
            Put("UserProfile/" + uid, "{'Name':'Ann','Coin':100,'Diamond':5}");
            Put("ItemData", "{'" + Red + "':{'Coin':30,'Diamond':0},'01_animals_01_cat':{'Coin':0,'Diamond':4},'" + Dog + "':{'Coin':50,'Diamond':0}}");
            Put("UserInventory/" + uid, inventory);
            // HostID is the new user's id, so Ann opens -A1 as its owner.
            Put("DBrooms/-A1", "{'ID':'-A1','Name':'Castle','HostID':'" + uid + "','Mode':0,'FriendsID':[],'CreatedTime':'2020-01-01 10:00:00'}");
            if (build != null) Put("build-data/-A1", build);
            using (new Network())
            {
                Engine.RunOnMain(() => SceneManager.LoadScene("MenuProfile"));
                p.Run("wait 1", "click -A1");
                Settle(p);
            }
            return p;
        }
        static string[] Names(string path) { return T(path).Cast<Transform>().Select(t => t.name).ToArray(); }
        static string Slot(int i) { return T("FavoriteSlots").GetChild(i).name; }
        static string SlotMat(int i) { return T("FavoriteSlots").GetChild(i).GetChild(0).GetComponent<Renderer>().sharedMaterial.name; }
        /// <summary>
        /// The count sits between two bars coloured fully transparent white.
        /// </summary>
        static string Badge(int left) { return "\"<color=#FFFFFF00>|</color>" + left + "<color=#FFFFFF00>|</color>\""; }
        static string Text(string path) { return GameSession.Find(path).GetComponent<TMPro.TMP_Text>().text; }

        [Fact]
        public void EachCategoryListsItsItemsAndTheChosenItemStaysInTheActiveSlotOfThatRoom()
        {
            using (var p = Editor("-P1"))
            {
                p.Run("click Items");
                Assert.Equal(new[] { "01_basicgeometry_01_cube", "01_basicgeometry_02_sphere" }, Names("ComponentsContainer"));
                p.Run("click ItemCategories/animals");
                Assert.Equal(new[] { "01_animals_01_cat", Dog, Horse }, Names("ComponentsContainer"));
                // The cat slot is the active one, so the arch replaces the cat in slot 3.
                p.Run("click ItemCategories/architectural", "click FavoriteSlots/01_animals_01_cat", "click ComponentsContainer/01_architectural_02_arch", Tap(Vector3.zero));
                Assert.Equal("01_architectural_02_arch", Slot(3));
                Assert.Equal("ARCH", Text("NameOfComponent"));
                Assert.NotNull(GameObject.Find("01_architectural_02_arch_id000"));
                // an architectural slot has materials: the properties button shows their categories again
                p.Run("click ItemCategories/animals");
                Assert.Null(GameObject.Find("MaterialCategories"));
                p.Run("click Properties");
                Assert.NotNull(GameObject.Find("MaterialCategories"));
                // The choice survives reopening the room because it is saved in that room's slot
                // file.
                OpenRoom(p, "-P1", true);
                Assert.Equal("01_architectural_02_arch", Slot(3));
                Assert.True(File.Exists(Path.Combine(DataManager.current.saveDataPath, "slot", "favoriteSlotData_-P1.txt")));
                // Another room has its own slots, with the cat still in slot 3.
                OpenRoom(p, "-P2", true);
                Assert.Equal("01_animals_01_cat", Slot(3));
                // a shared room starts from the default slots: its own saved choice is cleared
                Engine.RunOnMain(() => { GameStatic.IsSinglePlayer = false; Backend.Instance._GameDataModule.CurrentRoomID = "-P1"; SceneManager.LoadScene("Main"); });
                p.Run("wait 1");
                Assert.Equal("01_animals_01_cat", Slot(3));
                Assert.False(File.Exists(Path.Combine(DataManager.current.saveDataPath, "slot", "favoriteSlotData_-P1.txt")));
            }
        }

        [Fact]
        public void AMaterialOrAPickedColourPaintsTheSelectedBlocksAndTheSlot()
        {
            using (var p = Editor())
            {
                var block = new Vector3(0, 0.5f, 0);
                p.Run(Tap(Vector3.zero), "click SelectMode", Tap(block), "click MaterialCategories/colors");
                Assert.Equal(new[] { "01_colors_red", "02_colors_blue" }, Names("MaterialContainer"));
                p.Run("click MaterialCategories/bricks", "click MaterialContainer/" + Red);
                Assert.Equal(Red, Mat(Cube));
                Assert.Equal(Red, SlotMat(0));
                // Undo brings the deleted block back with its red material.
                p.Run("click Delete", "click ConfirmationWindow/Panel/Yes", "click Done", "click Undo", Tap(block));
                Assert.Equal(Red, Mat(Cube));
                p.Run("pick 0.25 0.5 1");
                // A picked colour gets a material named after its three components.
                Assert.Equal("11_colors_picked_0.25_0.5_1", Mat(Cube));
                Assert.Equal(new Color(0.25f, 0.5f, 1f), T(Cube).GetComponent<Renderer>().sharedMaterial.color);
                Assert.Equal("11_colors_picked_0.25_0.5_1", SlotMat(0));
            }
        }

        [Fact]
        public void SwatchesKeepTheLastTenColoursRecallDeleteAndReloadPerRoom()
        {
            using (var p = Editor("-C1"))
            {
                System.Func<string> swatches = () => string.Join(" ", T("Swatches").GetComponentsInChildren<ColorSwatch>().Select(s => s.ColorImage.color.r.ToString("0.00")));
                // Eleven picks with red from 0.05 to 0.55. Only the newest ten stay, newest first,
                // so 0.05 drops out.
                for (int i = 1; i <= 11; i++) p.Run("pick " + (i / 20f).ToString(System.Globalization.CultureInfo.InvariantCulture) + " 0 0", "click AddColor");
                Assert.Equal("0.55 0.50 0.45 0.40 0.35 0.30 0.25 0.20 0.15 0.10", swatches());
                // A swatch's colour wins over the picked green.
                p.Run("pick 0 1 0", "click Swatches/ColorSwatch(Clone)/Color");
                Assert.Equal("11_colors_picked_0.55_0_0", SlotMat(0));
                // This deletes the newest swatch, 0.55. Tapping the ground then leaves delete mode
                // and hides the delete buttons.
                p.Run("click DeleteColors", "click Swatches/ColorSwatch(Clone)/Color/Delete", Tap(new Vector3(10, 0, 10)));
                Assert.Equal("0.50 0.45 0.40 0.35 0.30 0.25 0.20 0.15 0.10", swatches());
                // The file stores the swatches oldest first, hence the Reverse.
                Assert.Equal(swatches(), string.Join(" ", JsonUtility.FromJson<ColorSwatchesData>(File.ReadAllText(Path.Combine(DataManager.current.saveDataPath, "savedColorSwatches-C1.txt"))).r.Select(v => float.Parse(v).ToString("0.00")).Reverse()));
                Assert.DoesNotContain(T("Swatches").GetComponentsInChildren<ColorSwatch>(), s => s.DeleteButton.activeSelf);
                OpenRoom(p, "-C2", true);
                Assert.Equal("", swatches());
                OpenRoom(p, "-C1", true);
                Assert.Equal("0.50 0.45 0.40 0.35 0.30 0.25 0.20 0.15 0.10", swatches());
            }
        }

        [Fact]
        public void AnItemWhoseBundleIsMissingDownloadsIntoTheActiveSlot()
        {
            using (var p = Editor())
            {
                string file = Path.Combine(DataManager.current.saveDataPath, "ios", "animals", Horse + ".drameren");
                p.Run("click Items", "click ItemCategories/animals", "click ComponentsContainer/" + Horse);
                Assert.Contains("Download(Clone)", p.Show("ComponentsContainer/" + Horse));
                Assert.NotNull(GameObject.Find("DownloadPanel"));
                Assert.False(File.Exists(file));
                p.Run("click DownloadPanel/Download", Tap(Vector3.zero));
                Assert.True(File.Exists(file));
                Assert.Null(GameObject.Find("DownloadPanel"));
                Assert.Equal(Horse, Slot(0));
                Assert.DoesNotContain("Download", p.Show("ComponentsContainer/" + Horse));
                Assert.NotNull(GameObject.Find(Horse + "_id000"));
            }
        }

        [Fact]
        public void BadgesShowWhatIsLeftAndAUsedUpItemOpensTheStoreWithItsPrice()
        {
            // Ann owns 3 of red, 0 of cat and 2 of dog. Items she holds none of show no Limit
            // badge.
            using (var p = Owner("{'" + Red + "':3,'01_animals_01_cat':0,'" + Dog + "':2}"))
            {
                Assert.Contains(Badge(3), p.Show("FavoriteSlots/01_basicgeometry_02_sphere"));
                Assert.DoesNotContain("Limit", p.Show("FavoriteSlots/01_basicgeometry_01_cube"));
                p.Run("click FavoriteSlots/" + Dog, Tap(Vector3.zero));
                Assert.Contains(Badge(1), p.Show("FavoriteSlots/" + Dog));
                // The first of these taps uses the last dog. The second is refused, so no _id002
                // exists, and the store opens at the dog's price.
                p.Run(Tap(new Vector3(3, 0, 0)), Tap(new Vector3(-3, 0, 0)));
                Assert.Contains(Badge(0), p.Show("FavoriteSlots/" + Dog));
                Assert.Null(GameObject.Find(Dog + "_id002"));
                Assert.Equal(new[] { "dog", "50", "110" }, new[] { Text("StorePanel/Panel/Name"), Text("StorePanel/Panel/Price"), Text("StorePanel/Panel/Coin") });
                p.Run("click StorePanel/Panel/Close", "click Items", "click ItemCategories/animals", "click ComponentsContainer/01_animals_01_cat");
                Assert.Equal(new[] { "cat", "4" }, new[] { Text("StorePanel/Panel/Name"), Text("StorePanel/Panel/Price") });
                // The cat's price is in diamonds, so only the diamond icon is shown.
                Assert.Equal("DiamondIcon", T("StorePanel").Find("Panel/Price").Cast<Transform>().Single(t => t.gameObject.activeSelf).name);
                Assert.Equal(Dog, Slot(8));
            }
        }

        [Fact]
        public void WhatIsLeftIsOwnedLessUsedNeverBelowNoneAndOnlyWhatTheUserHoldsIsLimited()
        {
            string cubes = "{'nameObject':['" + Cube + "','01_basicgeometry_01_cube_id001'],'positionObject':[{'x':0,'y':0.5,'z':0},{'x':3,'y':0.5,'z':0}],"
                + "'rotationObject':[{'x':0,'y':0,'z':0},{'x':0,'y':0,'z':0}],'sizeObject':[{'x':1,'y':1,'z':1},{'x':1,'y':1,'z':1}],'materialNameObject':['" + Red + "','" + Red + "'],'SaveTime':'2020-01-01 10:00:00'}";
            using (var p = Owner("{'" + Red + "':1}", cubes))
            {
                var inventory = UserInventoryManager.current;
                // -1 means no limit, for an item the user does not hold. Two red cubes on one
                // owned red leave 0, not -1.
                Assert.Equal(-1, inventory.countItemLimit("01_bricks_bricks-payne-grey"));
                Assert.Equal(0, inventory.countItemLimit(Red));
                p.Run("click SelectMode", "click SelectAll", "click Delete", "click ConfirmationWindow/Panel/Yes", "click Done");
                Assert.Equal(1, inventory.countItemLimit(Red));
                Assert.Contains(Badge(1), p.Show("MaterialContainer/" + Red));
                var second = new Vector3(3, 0.5f, 0);
                // One red is left for two selected cubes, so the cube keeps its payne-grey.
                p.Run("click CreateMode", Tap(Vector3.zero), Tap(new Vector3(3, 0, 0)), "click SelectMode", "click SelectAll", "click MaterialContainer/" + Red);
                Assert.Equal("01_bricks_bricks-payne-grey", Mat(Cube));
                p.Run("click Done", Tap(second), "click MaterialContainer/" + Red, "click Done");
                Assert.Equal(Red, Mat("01_basicgeometry_01_cube_id001"));
                Assert.Contains(Badge(0), p.Show("MaterialContainer/" + Red));
                p.Run("click MaterialContainer/" + Red);
                Assert.Equal("30", Text("StorePanel/Panel/Price"));
                // The sphere uses red bricks, so with none left it is not placed and the store
                // opens for red instead.
                p.Run("click StorePanel/Panel/Close", "click FavoriteSlots/01_basicgeometry_02_sphere", Tap(new Vector3(-3, 0, 0)));
                Assert.Null(GameObject.Find("01_basicgeometry_02_sphere_id000"));
                Assert.Equal("bricks red", Text("StorePanel/Panel/Name"));
            }
        }

        [Fact]
        public void InputItemDataSeedsTheCatalogueThatThePricesComeFrom()
        {
            using (var p = new Play("LoginScene"))
            {
                var dir = Path.Combine(Application.dataPath, "StreamingAssets");
                Directory.CreateDirectory(dir);
                File.WriteAllText(Path.Combine(dir, "listItem.txt"), "01_animals_01_cat," + Red);
                File.WriteAllText(Path.Combine(dir, "listPrice.txt"), "40,25");
                Assert.Contains("berhasil update harga", p.Run("spawn InputItemData"));
                // Coin is stored as the text read from the price list, while the other numbers
                // stay numbers.
                Assert.Equal("{\"Availability\":0,\"Coin\":\"40\",\"Description\":\" \",\"Diamond\":0,\"DisplayName\":\"cat\",\"Infinite\":false,\"Rarity\":0,\"RequireLevel\":0,\"Type\":0}",
                    p.Db("ItemData/01_animals_01_cat").ToJsonString());
                Assert.Equal("bricks red", (string)p.Db("ItemData/" + Red + "/DisplayName"));
                Assert.Equal(1, (int)p.Db("ItemData/" + Red + "/Type"));
                // the list as PrintAllItem writes it, with a leading comma
                File.WriteAllText(Path.Combine(dir, "listItem.txt"), ",01_animals_02_dog");
                File.WriteAllText(Path.Combine(dir, "listPrice.txt"), ",30");
                Assert.Contains("berhasil update harga", p.Run("spawn InputItemData"));
                Assert.Equal("30", (string)p.Db("ItemData/01_animals_02_dog/Coin"));
                FirebaseAuth.DefaultInstance.CreateUserWithEmailAndPasswordAsync("ann@example.com", "secret123").Wait();
                p.Run("call UserInventoryManager UserInventoryManager.Initialize");
                // Prices are read only once Initialize has run for the signed-in user.
                Assert.Equal(new[] { 40, 25, 0 }, new[] { UserInventoryManager.current.checkPriceCoin("01_animals_01_cat"), UserInventoryManager.current.checkPriceCoin(Red), UserInventoryManager.current.checkPriceDiamond(Red) });
            }
        }
    }
}
