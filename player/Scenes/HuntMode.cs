/*
 * Builds the HuntMode scene in code: a camera, a LocationManager feeding an ObjectManager map, and
 * a canvas holding the GeolocationUI. The map object also carries an ObjectNearbyDetector and a
 * FreeObjectController. The UI's buttons reach the detector, the map and the UI itself through
 * listeners bound by method name. HuntMode lays out the main screen, then Backpack adds the
 * backpack panel and Serial adds the serial-number claim, each using objects built before it.
 */
using Geolocation;
using GoShared;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static GamePlayer.SceneKit;

namespace GamePlayer
{
    static class HuntModeScene
    {
        /// <summary>
        /// Placeholder sprite made from a 4×4 texture by ConvertTexture2DToSprite, and named so
        /// each slot's sprite can be told apart.
        /// </summary>
        static Sprite Blank(string name) { var s = new Texture2D(4, 4).ConvertTexture2DToSprite(); s.name = name; return s; }

        [Scene("HuntMode")]
        static void HuntMode()
        {
            Add<EventSystem>("EventSystem");
            var camera = Add<Camera>("Main Camera");
            camera.tag = "MainCamera";
            // From y 150 and z -150, pitched 45° down, the camera's forward ray (0, -0.707, 0.707)
            // meets the origin after about 212 units, so the map's centre starts in view.
            camera.transform.position = new Vector3(0, 150, -150);
            camera.transform.rotation = Quaternion.Euler(45, 0, 0);
            var gps = Add<LocationManager>("LocationManager");
            var map = Add<ObjectManager>("Map");
            map.locManager = gps;
            map.Radius = 50;
            map.FreeItemOffsetPosition = 10;
            map.Prefab = Engine.Asset(() => Go("ItemMarker"));
            map.CreationPrefab = Engine.Asset(() => { var g = Go("CreationMarker"); Go("Creation", g.transform); return g; });
            var detector = map.gameObject.AddComponent<ObjectNearbyDetector>();
            detector.NearbyRadius = 15;
            map.gameObject.AddComponent<FreeObjectController>();

            var canvas = Ui("Canvas").transform;
            var ui = map.GeoUI = Ui<GeolocationUI>("GeolocationUI", canvas);
            ui.DefaultSprite = Blank("item");
            ui.NearbyItemSprite = Blank("nearby");
            ui.RarityCommon = Blank("common");
            ui.RarityRare = Blank("rare");
            ui.RarityUltraRare = Blank("ultra-rare");
            ui.ClaimButton = Button("Claim", ui.transform, "Claim");
            // These listeners name their target method as a string, so the compiler does not catch
            // a rename of GetNearbyComponents or any other target.
            ui.ClaimButton.onClick.AddPersistentListener(detector, "GetNearbyComponents");
            ui.ClaimObjectImage = Ui<Image>("ClaimObject", ui.ClaimButton.transform);
            var nearby = Ui("Nearby", ui.transform).transform;
            // Four fixed image slots for nearby objects; the loop fills every entry, so the array
            // holds no nulls.
            ui.NearbyObjects = new Image[4];
            for (int i = 0; i < ui.NearbyObjects.Length; i++) ui.NearbyObjects[i] = Ui<Image>("Nearby" + i, nearby);
            var bar = Ui("BackpackBar", ui.transform).transform;
            ui.BackpackObjects = new Image[3];
            for (int i = 0; i < ui.BackpackObjects.Length; i++)
            {
                var slot = Button("Slot" + i, bar);
                // Each of the three backpack slots starts as a disabled button whose item image is
                // hidden.
                slot.interactable = false;
                ui.BackpackObjects[i] = Ui<Image>("Item", slot.transform);
                ui.BackpackObjects[i].gameObject.SetActive(false);
            }
            ui.BackpackButton = Button("Backpack", ui.transform, "Backpack");
            // The listeners are added in this order: ShowBackpack first, then PopulateBackpack
            // with "all", the same string the panel's All button passes.
            ui.BackpackButton.onClick.AddPersistentListener(ui, "ShowBackpack");
            ui.BackpackButton.onClick.AddPersistentListener(map, "PopulateBackpack", "all");
            Button("PlaceCreation", ui.transform, "Place creation").onClick.AddPersistentListener(map, "PlaceCreation");
            Button("Back", ui.transform, "Back").onClick.AddPersistentListener(map, "Back");
            Ui<Image>("Compass", ui.transform).gameObject.AddComponent<Compass>();
            Backpack(ui, map);
            Serial(canvas);
        }

        static void Backpack(GeolocationUI ui, ObjectManager map)
        {
            ui.BackpackUI = (RectTransform)Ui("BackpackPanel", ui.transform).transform;
            // The panel starts 1080 units to the right of its anchor.
            ui.BackpackUI.anchoredPosition = new Vector2(1080, 0);
            var panel = ui.BackpackUI.transform;
            // Each pair gives the button's name and label, then the category string handed to
            // PopulateBackpack.
            foreach (var (name, category) in new[] { ("All", "all"), ("Common", "common"), ("Rare", "rare"), ("UltraRare", "ultra-rare") })
                Button(name, panel, name).onClick.AddPersistentListener(map, "PopulateBackpack", category);
            Button("Close", panel, "Close").onClick.AddPersistentListener(ui, "HideBackpack");
            ui.BackpackContent = Ui("Content", panel).transform;
            // Built with no parent through Engine.Asset: a button with an Icon image child.
            ui.BackpackPrefab = Engine.Asset(() => { var b = Button("BackpackItem", null); Ui<Image>("Icon", b.transform); return b.gameObject; });
            ui.ItemName = Label("ItemName", panel);
            ui.ItemDescription = Label("ItemDescription", panel);
            ui.ItemRarity = Label("ItemRarity", panel);
            ui.ItemImage = Ui<Image>("ItemImage", panel);
            ui.RarityImage = Ui<Image>("RarityImage", panel);
        }

        // The serial number claim (Claim4DSerial): the number, the check, the message, and the items it would unlock.
        static void Serial(Transform parent)
        {
            var serial = Ui<Claim4DSerial>("SerialClaim", parent);
            serial.panelInput = Field("SerialInput", serial.transform);
            serial.panelInput.onEndEdit.AddPersistentListener(serial, "updateSerialNumberToogle");
            Button("ClaimSerial", serial.transform, "Claim serial").onClick.AddPersistentListener(serial, "ClaimSerial");
            serial.emptySlot = Blank("empty");
            serial.panelClaim = Ui("SerialItems", serial.transform, false);
            serial.buttonContainer = Ui("Choices", serial.panelClaim.transform).transform;
            serial.slotContainer = Ui("Slots", serial.panelClaim.transform).transform;
            // Seven slot images, each showing emptySlot, so emptySlot must be assigned before this
            // loop runs.
            for (int i = 0; i < 7; i++) Ui<Image>("Empty", serial.slotContainer).sprite = serial.emptySlot;
            serial.panelNotif = Ui("SerialMessage", serial.transform, false);
            Label("Text", serial.panelNotif.transform);
            // OK hides the message panel by calling its SetActive with false.
            Button("OK", serial.panelNotif.transform, "OK").onClick.AddPersistentListener(serial.panelNotif, "SetActive", false);
        }
    }
}
