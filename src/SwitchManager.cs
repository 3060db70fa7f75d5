using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The switch buttons of mechanical parts in play mode: when play starts, every part of the creation starts working and
// gets a switch (a copy of Prefab in SwitchUIContainer, named after the part: NAME-switch) that turns it on and off;
// MechanicalSelection lists the parts and shows the switch of the one chosen. RemoveAll takes the switches away.
public class SwitchManager : MonoBehaviour
{
    public Dropdown MechanicalSelection;
    public GameObject Prefab;
    public Transform SwitchUIContainer;

    private bool playing;

    void Start()
    {
        MechanicalSelection.onValueChanged.AddListener(ShowSwitch);
    }

    void Update()
    {
        if (DataManager.current.onPlay == playing)
        {
            return;
        }
        playing = DataManager.current.onPlay;
        if (playing)
        {
            AddSwitches();
        }
    }

    void AddSwitches()
    {
        List<string> parts = new List<string>();
        foreach (BaseMechanical part in FindObjectsOfType<BaseMechanical>())
        {
            part.StartFunction();
            GameObject button = Instantiate(Prefab, SwitchUIContainer);
            button.name = part.name + "-switch";
            button.GetComponentInChildren<Text>().text = part.name;
            button.GetComponent<Button>().onClick.AddListener(part.OnToggleSwitch);
            parts.Add(part.name);
        }
        MechanicalSelection.ClearOptions();
        MechanicalSelection.AddOptions(parts);
        ShowSwitch(0);
    }

    public void ShowSwitch(int index)
    {
        for (int i = 0; i < SwitchUIContainer.childCount; i++)
        {
            SwitchUIContainer.GetChild(i).gameObject.SetActive(i == index);
        }
    }

    public void RemoveAll()
    {
        foreach (Transform button in SwitchUIContainer)
        {
            Destroy(button.gameObject);
        }
        MechanicalSelection.ClearOptions();
    }
}
