/*
 * Checks a serial number with a remote service and, on success, lets the user pick reward items
 * into a row of slots. ClaimSerial clears the slots and old buttons before ClaimSerialFcn posts
 * the serial. A positive reply opens the claim panel, and loadAssetCategoryClaim fills
 * buttonContainer from the local animals bundle. Each button feeds SelectClaim and DeselectClaim
 * empties a slot. claimItem allows confirmation only when no slot is still named Empty.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class Claim4DSerial : MonoBehaviour
{
    public string serialNumber;
    public InputField panelInput;
    public string pathServer;
    public GameObject panelClaim;
    public GameObject panelNotif;

    public GameObject panelConfirm;
    public GameObject panelError;

    public Transform buttonContainer;
    public Transform slotContainer;
    public Sprite emptySlot;
    /// <summary>
    /// Number of filled slots. Deselected slots are moved to the end, so slots 0 to slotUsed-1 stay
    /// filled and this is also the next free index.
    /// </summary>
    public int slotUsed;

    // Start is called before the first frame update
    void Start()
    {
    }

    public void updateSerialNumberToogle()
    {
        serialNumber = panelInput.text;
    }

    public void ClaimSerial()
    {
        // Resetting names to Empty matters: claimItem and DeselectClaim recognise free slots by
        // that name, not by the sprite.
        slotUsed = 0;

        for (int i = 0; i < slotContainer.childCount; i++)
        {
            slotContainer.GetChild(i).name = "Empty";
            slotContainer.GetChild(i).GetComponent<Image>().sprite = emptySlot;
        }
            if (buttonContainer.childCount >0)
        {
            for (int i = 0; i < buttonContainer.childCount; i++)
            {
                // Destroy takes effect at the end of the frame, so childCount stays constant while
                // this loop runs and every old button is visited.
                Destroy(buttonContainer.GetChild(i).gameObject);
            }
        }

        StartCoroutine(ClaimSerialFcn());
    }

    IEnumerator ClaimSerialFcn()
    {
        string url = "https://serials.example/api/1.0/serialnumber/check";
        WWWForm form = new WWWForm();
        form.AddField("key", "YOUR_SERIAL_API_KEY");
        form.AddField("sn", serialNumber);
        form.AddField("product", "animal");
      
        WWW checkSerial = new WWW(url,form);
        yield return checkSerial;

        if (string.IsNullOrEmpty(checkSerial.error))
        {
            
            print(checkSerial.text);
            print(slotContainer.name);
            // The reply text is matched by substring. Any ':true' means valid; otherwise any
            // 'close' means the serial is tied to another device, and anything else is reported as
            // a wrong serial.
            if(checkSerial.text.Contains(":true"))
            {
                panelClaim.SetActive(true);
               StartCoroutine( loadAssetCategoryClaim("animals"));

            }else if (checkSerial.text.Contains("close"))
            {
                panelNotif.SetActive(true);
                panelNotif.transform.GetChild(0).GetComponent<Text>().text = "Sorry, Serial number used by another device";
            }
            else
            {
                panelNotif.SetActive(true);
                panelNotif.transform.GetChild(0).GetComponent<Text>().text = "Sorry, Wrong serial number";
            }
        }
        else
        {
            // A request error of any kind is reported as no internet connection.
            print(checkSerial.text);
            panelNotif.SetActive(true);
            panelNotif.transform.GetChild(0).GetComponent<Text>().text = "Sorry, no internet connection";

        }

    }

    IEnumerator loadAssetCategoryClaim(string category)
    {
        print(System.Uri.EscapeUriString(@"file://" + DataManager.current.saveDataPath + DataManager.current.pathPlatform+"/button/" + category + ".drameren"));
        // Reads the bundle from local storage through a file URL; EscapeUriString escapes
        // characters such as spaces in the save path.
        WWW wwwComponentAsset = new WWW(System.Uri.EscapeUriString(@"file://" + DataManager.current.saveDataPath + DataManager.current.pathPlatform + "/button/" + category + ".drameren"));
        yield return wwwComponentAsset;

        if (string.IsNullOrEmpty(wwwComponentAsset.error))
        {
            for (int i = 0; i < slotContainer.childCount; i++)
            {
                slotContainer.GetChild(i).GetComponent<Image>().sprite = emptySlot;
            }
            var bundleComp = wwwComponentAsset.assetBundle;
            var requestButtonCOmponent = bundleComp.LoadAllAssetsAsync();
            yield return requestButtonCOmponent;
            for (int i = 0; i < requestButtonCOmponent.allAssets.Length; i++)
            {
    
                GameObject btn = Instantiate(requestButtonCOmponent.allAssets[i] as GameObject);
                btn.name = requestButtonCOmponent.allAssets[i].name;
                btn.transform.SetParent(buttonContainer);
                btn.transform.localPosition = Vector3.zero;
                btn.transform.localScale = Vector3.one;

                Button newButton = btn.GetComponent<Button>();
                // btn is declared inside the loop, so each listener captures its own button.
                newButton.onClick.AddListener(()=> { SelectClaim(btn); });
            }

            // Unload(false) frees the bundle but keeps the loaded assets that the instantiated
            // buttons use.
            bundleComp.Unload(false);
        }
        else
        {
            print("data not found");
        }

        wwwComponentAsset.Dispose();
    }

    public void SelectClaim(GameObject gm)
    {
        // At most seven picks are stored. With slotUsed 2, the pick goes to slot 2 and slotUsed
        // becomes 3. The slot container needs at least seven children.
        if (slotUsed < 7)
        {
            slotContainer.GetChild(slotUsed).GetComponent<Image>().sprite = gm.GetComponent<Image>().sprite;
            slotContainer.GetChild(slotUsed).name = gm.name;
            slotUsed += 1;
        }

    }

    public void DeselectClaim(Image gm)
    {
        if (slotUsed >= 1 && gm.name != "Empty")
        {
            gm.name  = "Empty";
            gm.sprite = emptySlot;
            // Moving the emptied slot to the end keeps filled slots contiguous. With A, B and C
            // filled, removing B gives A, C, then the empties, and slotUsed 2 points at the first
            // empty one.
            gm.transform.SetSiblingIndex(gm.transform.parent.childCount-1);
            slotUsed -= 1;
        }

    }

    public void claimItem()
    {
        int empty = 0;
        for (int i = 0; i < slotContainer.childCount; i++)
        {
            // Example: seven slots with five filled gives empty 2 and the message Select 2 item
            // again to claim.
            if (slotContainer.GetChild(i).name.Contains("Empty"))
            {
                empty += 1;
            }
        }

        if (empty == 0)
        {
            panelConfirm.SetActive(true);
        }
        else
        {
            panelError.SetActive(true);
            panelError.transform.GetChild(0).GetComponent<Text>().text = "Select "+empty+" item again to claim";
        }
    }

    public void ConfirmClaim(GameObject gm)
    {
        List<string> name = new List<string>();
        List<int> amount = new List<int>();
        for (int i = 0; i < slotContainer.childCount; i++)
        {
            if(i == 0)
            {
                name.Add(slotContainer.GetChild(i).name);
                amount.Add(1);
            }else
            {
                bool found = false;
                int tempIndex = 0;
                for (int j = 0; j < name.Count; j++)
                {
                    if (slotContainer.GetChild(i).name == name[j])
                    {
                        found = true;
                        tempIndex = j;
                    }
                }
                if (!found)
                {
                    name.Add(slotContainer.GetChild(i).name);
                    amount.Add(1);
                }
                else
                {
                    amount[tempIndex] += 1;
                }
            }
        }
        gm.SetActive(false);
    }

    public void resetSerialNumber()
    {
        serialNumber = string.Empty;
        panelInput.text = string.Empty;
    }
}
