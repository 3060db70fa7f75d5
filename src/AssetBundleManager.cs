/*
 * Holds three public arrays: button objects, component objects and materials.
 */
using UnityEngine;

public class AssetBundleManager : MonoBehaviour
{
    public GameObject[] buttonComponent;
    public GameObject[] component;
    public Material[] material;
}
