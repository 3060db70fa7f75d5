/*
 * Checks reachability by pinging a fixed address one second after start and then every 30 seconds.
 * Each result sets offline and adds or removes an offline banner loaded from Resources.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CheckConnection : MonoBehaviour
{
    public bool offline = false;

    // Start is called before the first frame update
    void Start()
    {
        InvokeRepeating("checkwww", 1.0f,30f);
    }

    private void OnDestroy()
    {
        CancelInvoke("checkwww");
        print("cancel involke");
    }
    public void checkwww()
    {
        StartCoroutine(CheckConnectionToMasterServer());
    }
    IEnumerator CheckConnectionToMasterServer()
    {
        Ping pingMasterServer = new Ping("8.8.8.8");
        // The ping is polled every 0.1 s for at most 5 s; a ping still running after that counts
        // as offline.
        float startTime = Time.time;

        // check for a 5 seconds period
        while (!pingMasterServer.isDone && Time.time < startTime + 5.0f)
            yield return new WaitForSeconds(.1f);

        // If ping is finished in time...
        if (pingMasterServer.isDone)
        {
            offline = false;

            if(GameObject.Find("ConnectionOffline") != null)
            {
                Destroy(GameObject.Find("ConnectionOffline"));
            }

        }
        // If ping timed out...
        else
        {
            offline = true;
            print("Offline");
          
            if (GameObject.Find("ConnectionOffline") == null)
            {
                GameObject offlineBanner = Instantiate(Resources.Load<GameObject>("ConnectionOffline"));
                // Its retry button runs checkwww at once. Instantiate names the copy with a
                // (Clone) suffix, so the rename below lets GameObject.Find detect the banner and
                // keeps a later failed check from adding a second one.
                offlineBanner.transform.GetChild(0).GetChild(0).GetChild(1).GetComponent<Button>().onClick.AddListener(()=> { checkwww(); });
                offlineBanner.name = "ConnectionOffline";
            }
        }
    }

}
