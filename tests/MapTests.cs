using System;
using System.Globalization;
using System.Linq;
using Geolocation;
using GoShared;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandardAssets.Utility;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Hunt mode against the item map server. Each case starts signed in as u1, with only a profile
    /// record.
    /// </summary>
    public class MapTests
    {
        // The item map server scatters the same items around the same point; the elephant (common, 90 %) lies
        // 43 m from it and at least 40 m from every other item.
        const string Origin = "location -6.2 106.8";

        static Play Hunt(string records = "", string seed = null)
        {
            var p = new Play();
            // `records` goes before the closing brace, so it must start with a comma.
            p.File("db.json", "{\"UserProfile\":{\"u1\":{\"Name\":\"Ann\"}}" + records + "}");
            // Set before the scene starts, so the hunt runs as u1.
            PlayerPrefs.SetString("FirebaseID", "u1");
            // null clears the seed. "1" fixes the random rolls that the claim cases assert on.
            Environment.SetEnvironmentVariable("UNITY_SEED", seed);
            p.Start("HuntMode");
            return p;
        }
        static ObjectLocationData Item(string name) { return UnityEngine.Object.FindObjectOfType<ObjectManager>().LocationData.First(d => d.Name == name); }
        // Walks to the point `metres` from `from` towards `to`.
        static string Walk(Coordinates from, Coordinates to, double metres)
        {
            // Moves along a straight line in degrees by the fraction metres/distance. For example,
            // 16 m towards O from the elephant 43 m away gives f ≈ 0.37. metres 0 gives f 0
            // without dividing, because WalkTo passes the same point twice and the distance is
            // then 0.
            double f = metres == 0 ? 0 : metres / from.DistanceFromPoint(to);
            // Round-trip numbers in the invariant culture, so the command parses back to the same
            // point under any culture.
            return string.Format(CultureInfo.InvariantCulture, "location {0:R} {1:R}", from.latitude + (to.latitude - from.latitude) * f, from.longitude + (to.longitude - from.longitude) * f);
        }
        static string WalkTo(ObjectLocationData item) { return Walk(item.Location, item.Location, 0); }
        static readonly Coordinates O = new Coordinates(-6.2, 106.8);

        [Fact]
        public void FirstLocationInitialisesTheServerAndANearbyItemOpensTheClaim()
        {
            using (var p = Hunt())
            {
                Assert.Contains("disabled", p.Show("GeolocationUI/Claim"));
                p.Run(Origin);
                var map = p.Show("Map");
                foreach (var name in new[] { "Tree", "Elephant", "Frog", "Zebra", "Ostrich", "Triceratops" }) Assert.Contains("  " + name + "\n", map);
                // At the origin the elephant is 43 m off, still too far to claim.
                Assert.Contains("disabled", p.Show("GeolocationUI/Claim"));
                var elephant = Item("Elephant");
                p.Run(WalkTo(elephant), "click Claim");
                Assert.Equal("ClaimItem", SceneManager.GetActiveScene().name);
                // The claim scene gets the very item object, not a copy.
                Assert.Same(elephant, GameStatic.ItemData);
                Assert.Contains("CommonCube", p.Show("ClaimItem"));
            }
        }

        [Fact]
        public void OnADeviceWithCommaDecimalsTheServerIsToldTheRightPosition()
        {
            var culture = CultureInfo.CurrentCulture;
            // The current culture belongs to the thread. It is restored in finally so that later
            // tests run under the old one.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                using (var p = Hunt())
                {
                    p.Run(Origin);
                    // Within 45 m of O, allowing for the elephant's 43 m, which shows the items
                    // were placed around the origin.
                    Assert.InRange(Item("Elephant").Location.DistanceFromPoint(O), 10, 45);
                }
            }
            finally { CultureInfo.CurrentCulture = culture; }
        }

        [Fact]
        public void TapsCrackThenOpenTheCubeAndTheRollAddsTheItemToTheBackpack()
        {
            using (var p = Hunt(seed: "1"))
            {
                p.Run(Origin);
                var elephant = Item("Elephant");
                p.Run(WalkTo(elephant), "click Claim");
                var pieces = GameObject.Find("CommonCube").GetComponentsInChildren<Rigidbody>();
                int loose = 0;
                // Keeps the largest count over frames, because by the end of the three taps every
                // piece is kinematic again.
                Action look = () => loose = Math.Max(loose, pieces.Count(r => !r.isKinematic));
                Engine.AfterFrame += look;
                var cracks = new int[3];
                try { for (int i = 0; i < 3; i++) { p.Run("tap 540 960"); cracks[i] = loose; } }
                finally { Engine.AfterFrame -= look; }
                Assert.Equal(new[] { 1, 2, 3 }, cracks);
                Assert.All(pieces, r => Assert.True(r.isKinematic));
                Assert.Contains("dapet", p.Run("tap 540 960"));
                // With seed 1, the fourth tap frees every piece, stops the spin and writes the
                // item with Limit 1.
                Assert.All(pieces, r => Assert.False(r.isKinematic));
                Assert.False(GameObject.Find("CommonCube").GetComponent<AutoMoveAndRotate>().enabled);
                Assert.Equal("Elephant", (string)p.Db("user-inventory/u1/ClaimedItems/" + elephant.ID + "/Name"));
                Assert.Equal(1, (int)p.Db("user-inventory/u1/ClaimedItems/" + elephant.ID + "/Limit"));
                p.Run("tap 540 960", "click Backpack");
                Assert.Equal("HuntMode", SceneManager.GetActiveScene().name);
                Assert.Equal(1, GameObject.Find("Content").transform.childCount);
                Assert.Contains("\"Elephant\"", p.Show("ItemName"));
                Assert.Contains("\"Common\"", p.Show("ItemRarity"));
            }
        }

        [Fact]
        public void WalkingFiveHundredMetresBringsAFreeItem()
        {
            using (var p = Hunt())
            {
                // -6.2025 is about 278 m south of the origin (0.0025° at roughly 111 km per
                // degree), and no item shows yet.
                p.Run(Origin, "location -6.2025 106.8");
                Assert.Equal("Map\n", p.Show("Map"));
                // -6.2045 is about 500 m from the origin. After it, the one item on the map is the
                // free one, close enough to claim.
                p.Run("location -6.2045 106.8", "location -6.2045 106.8");
                var free = UnityEngine.Object.FindObjectOfType<ObjectManager>().LocationData.Single();
                Assert.Contains("  " + free.Name + "\n", p.Show("Map"));
                Assert.DoesNotContain("disabled", p.Show("GeolocationUI/Claim"));
            }
        }

        [Fact]
        public void APlacedCreationIsFoundAgainByANearbyFetch()
        {
            using (var p = Hunt())
            {
                p.Run(Origin, "click PlaceCreation");
                Assert.Equal("u1", (string)p.Db("creation-placement").AsObject().Single().Value["userID"]);
                // The placement is not shown until a later fetch.
                Assert.DoesNotContain("Creation", p.Show("Map"));
                // About 67 m from the origin, past the distance at which the map fetches again.
                p.Run("location -6.2006 106.8");
                Assert.Contains("    Creation\n", p.Show("Map"));
            }
        }

        [Fact]
        public void ASerialIsRefusedAndWithoutNetworkTheUserIsTold()
        {
            using (var p = Hunt())
            {
                p.Run("type SerialInput ABCD-1234-EFGH", "click ClaimSerial");
                Assert.Contains("\"Sorry, Wrong serial number\"", p.Show("SerialMessage"));
                Assert.Contains("(inactive)", p.Show("SerialItems"));
                var hosts = Environment.GetEnvironmentVariable("UNITY_HOSTS");
                // UNITY_HOSTS must name serials.example. Pointing it elsewhere makes the next
                // claim see no network, and it is restored in finally for later tests.
                Environment.SetEnvironmentVariable("UNITY_HOSTS", hosts.Replace("serials.example", "offline.example"));
                try { p.Run("click SerialMessage/OK", "click ClaimSerial"); }
                finally { Environment.SetEnvironmentVariable("UNITY_HOSTS", hosts); }
                Assert.Contains("\"Sorry, no internet connection\"", p.Show("SerialMessage"));
            }
        }

        [Fact]
        public void TheUsersInventoryLoadsAndUsingAnItemLowersItsLimitByOne()
        {
            Func<string, string, int, string> item = (id, name, limit) => "\"" + id + "\":{\"ID\":\"" + id + "\",\"Name\":\"" + name + "\",\"Rarity\":1,\"Limit\":" + limit + "}";
            using (var p = Hunt(",\"user-inventory\":{\"u1\":{\"StartingItems\":{" + item("s1", "Block", 5) + "},\"ClaimedItems\":{" + item("c1", "Zebra", 2) +
                "},\"PurchasedItems\":{" + item("p1", "Wheel", 3) + "," + item("p2", "Fan", 0) + "}},\"u2\":{\"ClaimedItems\":{" + item("x", "Frog", 1) + "}}}"))
            {
                var lines = p.Run("inventory").Trim().Split('\n');
                // Only the last four lines are compared, since other output may come before them.
                // Rarity 1 shows as Rare, and u2's item must not appear.
                Assert.Equal(new[] { "Starting s1 Block Rare limit 5", "Claimed c1 Zebra Rare limit 2", "Purchased p1 Wheel Rare limit 3", "Purchased p2 Fan Rare limit 0" }, lines.Skip(lines.Length - 4));
                Assert.Contains("c1 limit 1", p.Run("inventory use c1"));
                Assert.Contains("p1 limit 2", p.Run("inventory use p1"));
                // A limit already at 0 stays at 0.
                Assert.Contains("p2 limit 0", p.Run("inventory use p2"));
                Assert.Equal(1, (int)p.Db("user-inventory/u1/ClaimedItems/c1/Limit"));
                Assert.Equal(2, (int)p.Db("user-inventory/u1/PurchasedItems/p1/Limit"));
                Assert.Equal(0, (int)p.Db("user-inventory/u1/PurchasedItems/p2/Limit"));
            }
        }

        [Fact]
        public void RarityFollowsTheProbabilityAndPicksTheCube()
        {
            // Samples on both sides of each boundary: 80 and up is Common, 31 to 79 is Rare, and
            // 30 and below is Ultra_Rare.
            var rarities = new[] { 100, 80, 79, 31, 30, 0 }.Select(chance =>
            {
                var d = new ObjectLocationData();
                d.Deserialize(new System.Collections.Generic.Dictionary<string, object> { { "name", "x" }, { "lat", 0 }, { "lng", 0 }, { "probability", chance } });
                return d.ObjectRarity;
            });
            Assert.Equal(new[] { ItemDB.ItemRarity.Common, ItemDB.ItemRarity.Common, ItemDB.ItemRarity.Rare, ItemDB.ItemRarity.Rare, ItemDB.ItemRarity.Ultra_Rare, ItemDB.ItemRarity.Ultra_Rare }, rarities);
            using (var p = Hunt(seed: "1"))
            {
                p.Run(Origin);
                var triceratops = Item("Triceratops");
                p.Run(WalkTo(triceratops), "click Claim");
                var cubes = p.Show("ClaimItem");
                Assert.Contains("UltraRareCube", cubes);
                Assert.DoesNotContain("CommonCube", cubes);
                // With seed 1 the ultra-rare roll fails, so no inventory is written and the
                // backpack stays empty.
                Assert.Contains("ga dapet", p.Run("tap 540 960", "tap 540 960", "tap 540 960", "tap 540 960"));
                Assert.Null(p.Db("user-inventory"));
                p.Run("tap 540 960", "click Backpack");
                Assert.Equal(0, GameObject.Find("Content").transform.childCount);
            }
        }

        [Fact]
        public void TheBackpackListsOnlyObtainedItemsByRarity()
        {
            using (var p = new Play())
            {
                PlayerPrefs.SetString("FirebaseID", "u1");
                // Added to GameStatic.HiddenLocation before the scene starts. Tree has no claim
                // time, so the backpack leaves it out.
                foreach (var (name, chance, claimed) in new[] { ("Frog", 85, true), ("Zebra", 60, true), ("Ostrich", 45, true), ("Triceratops", 20, true), ("Tree", 95, false) })
                {
                    var d = new ObjectLocationData();
                    d.Deserialize(new System.Collections.Generic.Dictionary<string, object> { { "name", name }, { "lat", 0 }, { "lng", 0 }, { "probability", chance } });
                    if (claimed) d.ClaimedTime = DateTime.Now;
                    GameStatic.HiddenLocation.Add(d);
                }
                p.Start("HuntMode");
                Func<string, int> listed = category =>
                {
                    p.Run("click " + category);
                    var content = GameObject.Find("Content").transform;
                    return Enumerable.Range(0, content.childCount).Count(i => content.GetChild(i).gameObject.activeSelf);
                };
                Assert.Equal(4, listed("Backpack"));
                Assert.Equal(1, listed("Common"));
                Assert.Contains("\"Frog\"", p.Show("ItemName"));
                // By probability, Frog 85 is Common, Zebra 60 and Ostrich 45 are Rare, and
                // Triceratops 20 is Ultra Rare.
                Assert.Equal(2, listed("Rare"));
                Assert.Contains("\"Zebra\"", p.Show("ItemName"));
                Assert.Equal(1, listed("UltraRare"));
                Assert.Contains("\"Ultra Rare\"", p.Show("ItemRarity"));
            }
        }

        [Fact]
        public void ClaimNeedsTheNearbyRadiusAndTheMapFetchesAgainPastItsRadius()
        {
            using (var p = Hunt())
            {
                p.Run(Origin);
                var elephant = Item("Elephant").Location;
                p.Run(Walk(elephant, O, 16));
                // 16 m from the elephant is outside the claim radius, and 14 m is inside it.
                Assert.Contains("disabled", p.Show("GeolocationUI/Claim"));
                p.Run(Walk(elephant, O, 14));
                Assert.DoesNotContain("disabled", p.Show("GeolocationUI/Claim"));
                // At about 40 m from the origin the first fetch's items stay. At about 56 m the
                // map fetches again and the elephant is gone.
                p.Run("location -6.20036 106.8");
                Assert.Contains("Elephant", p.Show("Map"));
                p.Run("location -6.2005 106.8");
                Assert.DoesNotContain("Elephant", p.Show("Map"));
            }
        }

        [Fact]
        public void WaitingBringsAFreeItemOnlyAfterFiftyMetres()
        {
            using (var p = Hunt())
            {
                // TimeReq is lowered to 1 so that the wait passes it. Even so, the 40 m walk adds
                // nothing, and the seventh item comes only with the walk back to the origin.
                UnityEngine.Object.FindObjectOfType<FreeObjectController>().TimeReq = 1;
                p.Run(Origin, "wait 2", "location -6.20036 106.8");
                Assert.Equal(6, UnityEngine.Object.FindObjectOfType<ObjectManager>().LocationData.Count);
                p.Run(Origin);
                Assert.Equal(7, UnityEngine.Object.FindObjectOfType<ObjectManager>().LocationData.Count);
            }
        }
    }
}
