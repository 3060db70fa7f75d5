/*
 * While running, pulls each rigidbody within outerRadius toward this object every frame with a
 * fixed-size force of magnetForce, skipping bodies whose centres lie within innerRadius.
 * StartFunction makes its own body kinematic and gravity-free so it stays in place.
 */
using UnityEngine;

public class Magnet : BaseMechanical {

    public enum MagnetDirection
    {
        North,
        South
    }
    public float magnetForce = 15f;
    public bool isAttracted = true;
    public float innerRadius = 2f;
    public float outerRadius = 15f;
    public MagnetDirection Direction;

    void Update()
    {
        if(!IsFunctioning)
            return;

        if (isAttracted)
        {
            Collider[] cols = Physics.OverlapSphere(transform.position, outerRadius);
            foreach (Collider col in cols)
            {
                // Distance is measured between transform positions, not collider surfaces, and the
                // Rigidbody must be on the collider's own object.
                if (col.GetComponent<Rigidbody>() && Vector3.Distance(this.transform.position, col.transform.position) > innerRadius)
                {
                    int direction = 1;
                    // The force does not scale with distance: with magnetForce 15, a body 3 units
                    // away and one 14 units away both get 15 units toward the magnet each frame.
                    col.GetComponent<Rigidbody>().AddForce(direction * magnetForce * (this.transform.position - col.transform.position).normalized);
                }
            }
        }
    }

    public override void StartFunction()
    {
        base.StartFunction();
        Rigidbody rb = GetComponent<Rigidbody>();
        // This overrides the kinematic setting that base.StartFunction applied from IsKinematic.
        rb.isKinematic = true;
        rb.useGravity = false;
    }

    private void OnDrawGizmos()
    {
        // The gizmos show the outer pull range in blue and the inner dead zone in red, drawn only
        // when isAttracted is set.
        if (isAttracted)
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawWireSphere(transform.position, outerRadius);
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, innerRadius);
        }
    }
}
