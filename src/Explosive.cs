/*
 * An explosive part that, while running, detonates on a hard enough impact or on a toggle. It
 * pushes each rigidbody found within Radius and then hides itself. StopFunction resets it by
 * removing its fixed joints and the cached rigidbody, then showing it again.
 */
using UnityEngine;

public class Explosive : BaseMechanical
{
    public bool IsExploded;
    private Rigidbody rb;
    public float Radius = 5f;
    public float Power = 10f;
    public float ImpactVelocity = 2f;
    public float ExplosionLift = 1f;

    public override void OnToggleSwitch()
    {
        if(!IsExploded)
            Explode();
    }

    public override void StartFunction()
    {
        base.StartFunction();
        // The body is cached so StopFunction can destroy it later; if StartFunction never ran, rb
        // stays null and nothing is destroyed.
        rb = GetComponent<Rigidbody>();
    }

    public override void StopFunction()
    {
        base.StopFunction();

        FixedJoint[] Fixedjoint = GetComponents<FixedJoint>();

        for (int i = 0; i < Fixedjoint.Length; i++)
        {
            Destroy(Fixedjoint[i]);
        }

        if (rb != null)
        {
            Destroy(rb);
        }

        IsExploded = false;
        gameObject.SetActive(true);
    }

    private void OnCollisionEnter(Collision collision)
    {
        if(!IsFunctioning)
            return;
        // Example: with ImpactVelocity 2, a hit at a relative speed of 2.5 explodes, while a hit
        // at exactly 2 does not.
        if (collision.relativeVelocity.magnitude > ImpactVelocity)
        {
            Explode();
        }
    }

    private void Explode()
    {
        IsExploded = true;
        // OnToggleSwitch checks IsExploded, so a second toggle before StopFunction has no effect.
        IsFunctioning = false;

        Vector3 origin = transform.position;
        Collider[] colliders = Physics.OverlapSphere(origin, Radius);

        foreach (Collider col in colliders)
        {
            Rigidbody rb = col.GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.AddExplosionForce(Power, origin, Radius, ExplosionLift);
            }
        }
        // The object is deactivated rather than destroyed, so StopFunction can bring it back with
        // SetActive(true).
        gameObject.SetActive(false);
    }
}
