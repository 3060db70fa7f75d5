/*
 * Builds the item-claiming scene. It has a camera six units back, a ClaimItem with a light, and
 * three cracked cubes (white, blue and magenta) as children. A Back button is wired to
 * ClaimItem.Back. Each cube is made of ten kinematic pieces that share one material.
 */
using Geolocation;
using UnityEngine;
using UnityStandardAssets.Utility;
using static GamePlayer.SceneKit;

namespace GamePlayer
{
    static class ClaimItemScene
    {
        [Scene("ClaimItem")]
        static void ClaimItemBuild()
        {
            var camera = Add<Camera>("Main Camera");
            camera.tag = "MainCamera";
            camera.transform.position = new Vector3(0, 0, -6);
            var claim = Add<ClaimItem>("ClaimItem");
            claim.ClaimTap = 3;
            // Converts the layer index of "Default" into a one-bit layer mask.
            claim.TargetLayer = 1 << LayerMask.NameToLayer("Default");
            claim.VolumetricLight = Add<Light>("VolumetricLight", claim.transform);
            claim.Parent = claim.transform;
            claim.CommonCube = Cube("CommonCube", claim.transform, Color.white);
            claim.RareCube = Cube("RareCube", claim.transform, Color.blue);
            claim.UltraRareCube = Cube("UltraRareCube", claim.transform, Color.magenta);
            Button("Back", Ui("Canvas").transform, "Back").onClick.AddPersistentListener(claim, "Back");
        }

        // A cube of ten pieces that crack off one by one, held still until it opens.
        static CrackedCube Cube(string name, Transform parent, Color color)
        {
            var cube = Add<CrackedCube>(name, parent);
            cube.ShakeDuration = 0.3f;
            cube.ShakeRange = 0.05f;
            cube.gameObject.AddComponent<BoxCollider>();
            cube.gameObject.AddComponent<AutoMoveAndRotate>();
            var material = new Material(Shader.Find("Standard")) { color = color };
            // Black emission, so the cube starts without glow.
            material.SetColor("_EmissionColor", Color.black);
            for (int i = 0; i < 10; i++)
            {
                var piece = Go("Piece" + i, cube.transform);
                // The pieces form a 2×2 grid in three z layers. i=0 gives (-0.25,-0.25,-0.25). i=5
                // gives (0.25,-0.25,0). i=8 and i=9 give (∓0.25,-0.25,0.25), so the third layer
                // holds only these two pieces.
                piece.transform.localPosition = new Vector3(i % 2 - 0.5f, i / 2 % 2 - 0.5f, i / 4 * 0.5f - 0.5f) * 0.5f;
                piece.transform.localScale = Vector3.one * 0.5f;
                // Kinematic bodies are held still, and physics does not move them.
                piece.AddComponent<Rigidbody>().isKinematic = true;
                piece.AddComponent<MeshRenderer>().sharedMaterial = material;
            }
            return cube;
        }
    }
}
