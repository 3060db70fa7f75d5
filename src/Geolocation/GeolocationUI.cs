/*
 * Drives the geolocation HUD. It enables the claim button and image for a claimable object, fills
 * a fixed row of nearby icons and a fixed row of recent backpack icons, slides a backpack panel in
 * and out, and fills that panel with reusable buttons that open an item-detail view. Sprites fall
 * back to DefaultSprite when the data has none. Init must run before ClaimNearbyObject or the
 * backpack tweens, because it caches the slot Selectables and the panel's hidden x position.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Geolocation
{
    public class GeolocationUI : MonoBehaviour
    {
        [Header("Main UI")]
        public Button ClaimButton;
        public Image ClaimObjectImage;
        public Image[] NearbyObjects;
        public Image[] BackpackObjects;
        /// <summary>
        /// Parallel to BackpackObjects: entry i is the Selectable found on or above icon i.
        /// </summary>
        Selectable[] BackpackSlot;

        private ObjectLocationData NearbyObject;

        [Header("Claim Item")]
        public ClaimItem ClaimItemPanel;

        [Header("Backpack")]
        public Button BackpackButton;
        public RectTransform BackpackUI;
        public Transform BackpackContent;
        public GameObject BackpackPrefab;
        /// <summary>
        /// The panel's x position at Init, used as its hidden position; 0 is its shown position.
        /// </summary>
        float backpackX;
        List<ObjectLocationData> backpackData;
        /// <summary>
        /// Pool of backpack buttons; PopulateBackpack reuses them and only ever adds more.
        /// </summary>
        List<GameObject> backpackObjects = new List<GameObject>();

        [Header("Backpack Item Detail")]
        public Text ItemName;
        public Text ItemDescription;
        public Text ItemRarity;
        public Image ItemImage;
        public Image RarityImage;

        [Header("Sprites")]
        public Sprite RarityCommon;
        public Sprite RarityRare;
        public Sprite RarityUltraRare;
        public Sprite DefaultSprite;
        public Sprite NearbyItemSprite;

        void Start()
        {
            Init();
        }

        private void Init()
        {
            BackpackSlot = new Selectable[BackpackObjects.Length];

            for (int i = 0; i < BackpackObjects.Length; i++)
            {
                BackpackSlot[i] = BackpackObjects[i].GetComponentInParent<Selectable>();
            }

            backpackX = BackpackUI.anchoredPosition.x;
        }

        public void EnableClaim(ObjectLocationData obj)
        {
            ClaimButton.interactable = true;
            ClaimObjectImage.enabled = true;

            if (obj.ObjectSprite != null)
            {
                ClaimObjectImage.sprite = obj.ObjectSprite;
            }
            else
            {
                ClaimObjectImage.sprite = DefaultSprite;
            }
        }

        public void DisableClaim()
        {
            ClaimButton.interactable = false;
            ClaimObjectImage.enabled = false;
        }

        public void ShowNearby(List<ObjectLocationData> nearbyObjects)
        {
            // Icons beyond the list length are hidden, and objects beyond the icon count are not
            // shown: 3 icons and 5 objects show the first 3.
            for (int i = 0; i < NearbyObjects.Length; i++)
            {
                if (i < nearbyObjects.Count)
                {
                    NearbyObjects[i].gameObject.SetActive(true);
                    if (nearbyObjects[i].ObjectSprite != null)
                    {
                        NearbyObjects[i].sprite = nearbyObjects[i].ObjectSprite;
                    }
                    else
                    {
                        NearbyObjects[i].sprite = DefaultSprite;
                    }
                }
                else
                {
                    NearbyObjects[i].gameObject.SetActive(false);
                }
            }
        }

        public void ClaimNearbyObject(List<ObjectLocationData> claimedObject)
        {
            for (int i = 0; i < BackpackObjects.Length; i++)
            {
                if (i < claimedObject.Count)
                {
                    BackpackSlot[i].interactable = true;
                    BackpackObjects[i].gameObject.SetActive(true);
                    // Slots are filled newest-first: with 5 claimed objects and 3 slots, slots 0
                    // to 2 show elements 4, 3 and 2. Slots beyond the list length are left as they
                    // were.
                    if (claimedObject[claimedObject.Count - i - 1].ObjectSprite != null)
                    {
                        BackpackObjects[i].sprite = claimedObject[claimedObject.Count - i - 1].ObjectSprite;
                    }
                    else
                    {
                        BackpackObjects[i].sprite = DefaultSprite;
                    }
                }
            }
        }

        public void ShowBackpack()
        {
            // The tween always starts from backpackX, so showing a panel that is already shown
            // makes it jump back to the hidden position first.
            BackpackUI.gameObject.Tween(BackpackUI.anchoredPosition.x, backpackX, 0, .25f, DigitalRuby.Tween.TweenScaleFunctions.CubicEaseOut, t =>
            {
                BackpackUI.anchoredPosition = new Vector2(t.CurrentValue, BackpackUI.anchoredPosition.y);
            });
        }

        public void HideBackpack()
        {
            BackpackUI.gameObject.Tween(BackpackUI.anchoredPosition.x, 0, backpackX, .25f, DigitalRuby.Tween.TweenScaleFunctions.CubicEaseOut, t =>
            {
                BackpackUI.anchoredPosition = new Vector2(t.CurrentValue, BackpackUI.anchoredPosition.y);
            });
        }

        public void PopulateBackpack(List<ObjectLocationData> data)
        {
            for (int i = 0; i < backpackObjects.Count; i++)
            {
                if (i < data.Count)
                {
                    // Takes the second Image in hierarchy order, counting inactive children; the
                    // object's own Image, if it has one, comes first.
                    Image Image = backpackObjects[i].GetComponentsInChildren<Image>(true)[1];
                    if (data[i].ObjectSprite != null)
                    {
                        Image.sprite = data[i].ObjectSprite;
                    }
                    else
                    {
                        Image.sprite = DefaultSprite;
                    }
                    Button btn = backpackObjects[i].GetComponent<Button>();
                    backpackObjects[i].SetActive(true);
                    // SetParent keeps world scale by default, so local scale is reset to 1 to fit
                    // the content container.
                    backpackObjects[i].transform.SetParent(BackpackContent);
                    backpackObjects[i].transform.localScale = new Vector3(1, 1, 1);
                    // Reused buttons are cleared so old item handlers do not pile up.
                    btn.onClick.RemoveAllListeners();
                    // A local copy is captured so each handler keeps its own item rather than the
                    // shared loop index.
                    ObjectLocationData currentData = data[i];
                    btn.onClick.AddListener(() =>
                    {
                        ShowItemDetail(currentData);
                    });

                    //if first one, show detail
                    if (i == 0)
                    {
                        btn.Select();
                        btn.onClick.Invoke();
                    }
                }
                else
                {
                    backpackObjects[i].SetActive(false);
                }
            }
            // Creates new buttons only for items beyond the pool size and adds them to the pool;
            // extra pooled buttons stay hidden.
            for (int i = backpackObjects.Count; i < data.Count; i++)
            {
                GameObject obj = Instantiate(BackpackPrefab);
                Image Image = obj.GetComponentsInChildren<Image>()[1];
                if (data[i].ObjectSprite != null)
                {
                    Image.sprite = data[i].ObjectSprite;
                }
                else
                {
                    Image.sprite = DefaultSprite;
                }
                Button btn = obj.GetComponent<Button>();
                obj.SetActive(true);
                obj.transform.SetParent(BackpackContent);
                obj.transform.localScale = new Vector3(1, 1, 1);
                ObjectLocationData currentData = data[i];
                btn.onClick.AddListener(() =>
                {
                    ShowItemDetail(currentData);
                });
                backpackObjects.Add(obj);

                //if first one, show detail
                if (i == 0)
                {
                    btn.Select();
                    btn.onClick.Invoke();
                }
            }
        }

        public void ShowItemDetail(ObjectLocationData item)
        {
            var Info = new System.Globalization.CultureInfo("en-US", false).TextInfo;

            // Underscores become spaces before title-casing: "red_box" becomes "Red Box". The
            // en-US ToTitleCase leaves all-uppercase words as they are.
            ItemName.text = Info.ToTitleCase(item.Name.Replace("_", " "));
            // Lower-cased first so the rarity is title-cased fully: Ultra_Rare → "ultra rare" →
            // "Ultra Rare".
            ItemRarity.text = Info.ToTitleCase(item.ObjectRarity.ToString().Replace("_", " ").ToLower());
            ItemImage.sprite = item.ObjectSprite;

            // Any other rarity leaves RarityImage showing its previous sprite.
            switch (item.ObjectRarity)
            {
                case ItemDB.ItemRarity.Common:
                    RarityImage.sprite = RarityCommon;
                    break;
                case ItemDB.ItemRarity.Rare:
                    RarityImage.sprite = RarityRare;
                    break;
                case ItemDB.ItemRarity.Ultra_Rare:
                    RarityImage.sprite = RarityUltraRare;
                    break;
            }
        }
    }
}
