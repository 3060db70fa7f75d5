/*
 * Orbits the main camera around the point it is looking at while A or D is held.
 */
using UnityEngine;

public class CameraRotate : MonoBehaviour
{
    Bounds getBounds(GameObject objeto)
    {
        Bounds bounds = getRenderBounds(objeto);
        if (bounds.extents.x == 0)
        {
            bounds = new Bounds(objeto.transform.position, Vector3.zero);
            foreach (Transform child in objeto.transform)
            {
                if (child.GetComponent<Renderer>())
                {
                    bounds.Encapsulate(child.GetComponent<Renderer>().bounds);
                }
                else
                {
                    bounds.Encapsulate(getBounds(child.gameObject));
                }
            }
        }
        return bounds;
    }
    Bounds getRenderBounds(GameObject objeto)
    {
        Bounds bounds = new Bounds(Vector3.zero, Vector3.zero);
        Renderer render = objeto.GetComponent<Renderer>();
        if (render != null)
        {
            return render.bounds;
        }

        return bounds;
    }
    // Update is called once per frame
    void Update()
    {
        Ray ray = new Ray(Camera.main.transform.position, Camera.main.transform.forward);
        RaycastHit hit;
        Vector3 targetPoint = Vector3.zero;
        // The mask keeps only the layer named Default. If the forward ray hits nothing,
        // targetPoint stays at the world origin and the camera orbits that point instead.
        if(Physics.Raycast(ray,out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("Default"))){
            targetPoint = hit.point;
        }

        print(this.name);
        if (Input.GetKey(KeyCode.A))
        {
            // Vector2.up converts to the world up axis. A turns the camera 150 degrees per second
            // one way and D turns it the other way, scaled by frame time so the speed does not
            // depend on frame rate.
            Camera.main.transform.RotateAround(targetPoint, Vector2.up, (150 * Time.deltaTime));
        }
        if (Input.GetKey(KeyCode.D))
        {
            Camera.main.transform.RotateAround(targetPoint, Vector2.up, -(150 * Time.deltaTime));
        }
    }
}
