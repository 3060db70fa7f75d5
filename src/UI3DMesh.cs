using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

///The UI 3D Mesh component allows you to draw UI 3D meshes instead of the regular UI quads

[RequireComponent(typeof(CanvasRenderer))]
[ExecuteInEditMode]
public class UI3DMesh : MonoBehaviour
{
    //the actual 3D mesh to render
    public Mesh TheMesh;

    //materials: the first material is the "main" material, other materials will added as sub meshes
    public List<Material> Materials;

    void ResetData()
    {
        CanvasRenderer tmp = GetComponent<CanvasRenderer>();
        tmp.SetMesh(this.TheMesh);

        //also apply all materials
        tmp.materialCount = this.Materials.Count;
        for (int i = 0; i < this.Materials.Count; i++)
        {
            tmp.SetMaterial(this.Materials[i], i);
        }
    }

    private void OnEnable()
    {
        this.ResetData();
    }

    //called on script load / editor changes
    private void OnValidate()
    {
        // This runs in the editor on each inspector change, so edits show without entering play
        // mode.
        this.ResetData();
    }
}
