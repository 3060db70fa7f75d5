// The map's services and commands: the item map and serial servers (started with the player, reached
// through UNITY_HOSTS unless it names them), the GPS `location LAT LNG` and the `inventory` records.
using System;
using System.Globalization;
using System.Linq;
using GoShared;
using Servers;

namespace GamePlayer
{
    static class Map
    {
        [Persistent(1)]
        static void StartServers()
        {
            // Each entry is NAME=VALUE, where VALUE is what that server's Start returned. Entries
            // are joined by commas, as in UNITY_HOSTS.
            var hosts = "api.example=" + ItemMapServer.Start() + ",serials.example=" + SerialServer.Start();
            // unless the setting names them itself
            var setting = Environment.GetEnvironmentVariable("UNITY_HOSTS") ?? "";
            // The leading comma anchors the match at the start of an entry, so "x.api.example=..."
            // does not count as naming api.example. Example: a setting of "api.example=h" becomes
            // ",api.example=h", which contains ",api.example=", so that pair is skipped.
            foreach (var pair in hosts.Split(','))
                if (!("," + setting).Contains("," + pair.Split('=')[0] + "=")) setting = setting == "" ? pair : setting + "," + pair;
            Environment.SetEnvironmentVariable("UNITY_HOSTS", setting);
        }

        // location LAT LNG: the GPS reports this location (the first one is the map's origin).
        [Command("location")]
        static void Location(string[] args)
        {
            // Invariant culture, so "51.5" parses with a dot whatever the machine's locale.
            LocationManager.SetDeviceLocation(new Coordinates(double.Parse(args[0], CultureInfo.InvariantCulture), double.Parse(args[1], CultureInfo.InvariantCulture)));
        }

        // inventory: loads and prints the signed-in user's items; inventory use ID: uses one (its limit goes down by one).
        [Command("inventory")]
        static void Inventory(string[] args)
        {
            var users = Backend.Instance._UserDataModule;
            var inventory = users.Inventory;
            if (args.Length == 2 && args[0] == "use")
            {
                var claimed = inventory.ClaimedItems.FirstOrDefault(i => i.ID == args[1]);
                var purchased = inventory.PurchasedItems.FirstOrDefault(i => i.ID == args[1]);
                if (claimed != null) users.UseClaimedItem(claimed);
                else if (purchased != null) users.UsePurchasedItem(purchased);
                else throw new ArgumentException("No claimed or purchased item " + args[1]);
                // When an ID is both claimed and purchased, the claimed item is the one used and
                // printed.
                Console.WriteLine(args[1] + " limit " + (claimed ?? purchased).Limit);
                return;
            }
            // Declared before it is assigned so the handler can unsubscribe itself. It prints
            // once, on the next inventory retrieval, and handlers do not pile up across repeated
            // commands.
            UserDataModule.InventoryEvent print = null;
            print = () =>
            {
                users.OnRetrieveInventory -= print;
                foreach (var (kind, items) in new[] { ("Starting", inventory.StartingItems), ("Claimed", inventory.ClaimedItems), ("Purchased", inventory.PurchasedItems) })
                    foreach (var i in items) Console.WriteLine(kind + " " + i.ID + " " + i.Name + " " + i.Rarity + " limit " + i.Limit);
            };
            users.OnRetrieveInventory += print;
            users.GetCurrentUserInventory();
        }
    }
}
