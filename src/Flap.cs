/*
 * Swings FlapObject back and forth on its local X axis with chained linear tweens while running,
 * and joints each child to a "basic"-layer body above it. StartFunction records the starting
 * rotation, adds rigidbodies and joints, then calls Restart. Each tween's completion calls Restart
 * again until IsFunctioning is cleared, and then the recorded rotation is restored. StopFunction
 * removes the added joints and bodies and also restores the rotation.
 */
using DigitalRuby.Tween;
using DigitalRuby.PyroParticles;
using UnityEngine;
using DigitalOpus.MB.Core;


public class Flap : BaseMechanical
{
    public float Rotation;
    private float TargetRotation;
    [SerializeField] private float Duration;
    [SerializeField] private Transform FlapObject;
    private Vector3 InitRotation;
    public bool Test;
    public Transform[] Flaps;

    protected override void Initialize()
    {
        base.Initialize();
        // Children are gathered once here, so children added later get no rigidbody or joint.
        TargetRotation = FlapObject.localEulerAngles.x + Rotation;
        Flaps = new Transform[transform.childCount];
        for(int i = 0;i < transform.childCount; i++)
        {
            Flaps[i] = transform.GetChild(i);
        } 
    }

    private void Update()
    {
        if(Test)
        {
            Test = false;
            StartFunction();
        }
    }

    public override void StartFunction()
    {
        // This must be recorded before anything rotates, because both Restart's stop branch and
        // StopFunction restore to this value.
        InitRotation = FlapObject.localEulerAngles;
        base.StartFunction();
        AddJointFlap();
        Restart();
    }

    private void Restart()
    {

        if (!IsFunctioning)
        {
            FlapObject.localEulerAngles = InitRotation;
            return;
        }

        // Example with Rotation 30: a current angle of 10 gives a target of -20, and an angle of
        // 40 gives a target of 70.
        if (FlapObject.localEulerAngles.x < Rotation)
        {
            TargetRotation = FlapObject.localEulerAngles.x - Rotation;
        }
        else if (FlapObject.localEulerAngles.x >= Rotation)
        {
            TargetRotation = FlapObject.localEulerAngles.x + Rotation;
        }


        // The tween is keyed by this object's name, and each update forces Y and Z to -90 and 90.
        // The completion callback calls Restart, so the swings keep chaining until IsFunctioning
        // becomes false.
        TweenFactory.Tween(this.name, FlapObject.localEulerAngles.x, TargetRotation, Duration, TweenScaleFunctions.Linear, (t) =>
        {
            FlapObject.localEulerAngles = new Vector3(t.CurrentValue, -90,90 );
        }, (t) =>
        {
            Restart();
        });
    }

    public override void StopFunction()
    {
        base.StopFunction();
        RemoveJoints();
        FlapObject.localEulerAngles = InitRotation;
    }

    public override void OnToggleSwitch()
    {
        // Toggling routes through Start/StopFunction rather than the base flag flip, so the joints
        // and rotation follow the state.
        if (IsFunctioning)
            StopFunction();
        else
            StartFunction();
    }

    private void AddJointFlap()
    {
        for (int i = 0; i < Flaps.Length; i++)
        {
            RaycastHit RaycastUp;
            RaycastUp = new RaycastHit();
            Ray UpCast = new Ray(Flaps[i].position, Vector3.up);
            // A Rigidbody is added to every child whether or not the ray hits, and RemoveJoints
            // clears it again.
            Flaps[i].gameObject.AddComponent<Rigidbody>();

            // Only a hit within 1 unit straight up, on the "basic" layer, gets a FixedJoint, and
            // that joint breaks under a force above 500.
            if (Physics.Raycast(UpCast, out RaycastUp, 1, 1 << LayerMask.NameToLayer("basic")))
            {
                Debug.Log("a");
                GameObject HitObject = RaycastUp.collider.gameObject;
                FixedJoint FJ = Flaps[i].gameObject.AddComponent<FixedJoint>();
                FJ.connectedBody = HitObject.GetComponent<Rigidbody>();
                FJ.breakForce = 500;
            }
        }
    }

    private void RemoveJoints()
    {
        for (int i = 0; i < Flaps.Length; i++)
        {
            FixedJoint fj = Flaps[i].gameObject.GetComponent<FixedJoint>();
            Rigidbody rb = Flaps[i].gameObject.GetComponent<Rigidbody>();
            if (fj != null)
                Destroy(fj);
            if (rb != null)
                Destroy(rb);
        }
    }

    private void OnDrawGizmos()
    {
    }

}
