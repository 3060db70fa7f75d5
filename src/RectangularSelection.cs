/*
 * On a left-button release while IsSelecting, builds a screen rectangle from the press and release
 * points. It then asks transformObject to show buttons for each block of the creation whose centre
 * projects inside that rectangle.
 */
using System.Collections.Generic;
using UnityEngine;

// Selecting by a dragged rectangle: while IsSelecting, a drag selects every block whose centre lies inside it.
public class RectangularSelection : MonoBehaviour
{
    public bool IsSelecting;
    public TransformObject transformObject;
    Vector2 startPosition;

    void Update()
    {
        if (!IsSelecting)
        {
            return;
        }
        if (Input.GetMouseButtonDown(0))
        {
            startPosition = Input.mousePosition;
        }
        if (Input.GetMouseButtonUp(0))
        {
            Vector2 end = Input.mousePosition;
            // Min and Abs make any drag direction work. For example, press (300,200) and release
            // (100,50) give Rect(100,50,200,150).
            Rect area = new Rect(Mathf.Min(startPosition.x, end.x), Mathf.Min(startPosition.y, end.y), Mathf.Abs(end.x - startPosition.x), Mathf.Abs(end.y - startPosition.y));
            List<GameObject> inside = new List<GameObject>();
            // Only direct children of the creation holder are considered.
            foreach (Transform child in transformObject.CreationHolder)
            {
                Vector3 screen = Camera.main.WorldToScreenPoint(child.position);
                // A positive z keeps only points in front of the camera, since points behind it
                // also project onto the screen.
                if (!child.CompareTag("theWorld") && child.name != "tempTransform" && screen.z > 0 && area.Contains(screen))
                {
                    inside.Add(child.gameObject);
                }
            }
            foreach (GameObject block in inside)
            {
                transformObject.ShowButtons(block, true);
            }
        }
    }
}
