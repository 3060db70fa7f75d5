/*
 * Holds one map entry, either a collectible item or a player creation, and fills an item from a
 * parsed JSON dictionary, deriving its rarity from the probability value. Two entries count as
 * equal when their locations are equal, whatever their other fields.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;
using GoShared;

namespace Geolocation {
    [System.Serializable]
    public class ObjectLocationData {
        public enum DataType {
            Item,
            Creation
        }
        /// <summary>
        /// Filled with a fresh GUID on every Deserialize call, so the same server item gets a
        /// different ID each time it is fetched; creations set this from the backend instead.
        /// </summary>
        public string ID;

        public string Name;
        public Coordinates Location;
        public ItemDB.ItemRarity ObjectRarity;
        public Sprite ObjectSprite;
        public int Probability;
        public DataType Type;
        /// <summary>
        /// Left at default(DateTime) until claimed; ObjectManager.Start moves only entries with a
        /// non-default value into the obtained list.
        /// </summary>
        public System.DateTime ClaimedTime;

        public ObjectLocationData() { }

        /// <summary>
        /// Expects the keys name, lat, lng and probability; a missing key makes the dictionary
        /// indexer throw, and each value is turned into text and parsed again.
        /// </summary>
        public void Deserialize(Dictionary<string, object> obj) {
            ID = System.Guid.NewGuid ().ToString();
            Name = obj ["name"].ToString();
            double lat = double.Parse(obj ["lat"].ToString());
			double lng = double.Parse(obj ["lng"].ToString());
			Location = new Coordinates(lat, lng);
            Probability = int.Parse(obj["probability"].ToString());
            // The three branches cover every integer: 80 or more gives Common, 31 to 79 gives
            // Rare, 30 or less gives Ultra_Rare, so 80 is Common and 30 is Ultra_Rare.
            if (Probability >= 80)
                ObjectRarity = ItemDB.ItemRarity.Common;
            else if (Probability < 80 && Probability > 30)
                ObjectRarity = ItemDB.ItemRarity.Rare;
            else if (Probability <= 30)
                ObjectRarity = ItemDB.ItemRarity.Ultra_Rare;
        }

        /// <summary>
        /// Compares only Location; ObjectManager relies on this to match a fetched entry to one
        /// already on the map.
        /// </summary>
        public bool Equals(ObjectLocationData comparedData) {
            return this.Location.Equals(comparedData.Location);
        }
    }
}
