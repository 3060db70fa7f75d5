/*
 * Attaches this part to neighbouring "basic"-layer bodies when it starts. Rays of length 1 along
 * its local up and down axes create hinge joints, and rays along forward, back, right and left
 * create fixed joints. With Angle set to _180, the hinges are limited to -90..90 degrees; _360
 * leaves them as created. StopFunction destroys the six stored joint references.
 */
using UnityEngine;

public class FlatJoint : BaseMechanical
{
    /// <summary>
    /// These fields hold the joints made by SetJoints so RemoveJoints can destroy them; a direction
    /// whose ray misses leaves its field unchanged.
    /// </summary>
    HingeJoint HingeJointTop, HingeJointBot;
    FixedJoint FixedRight, FixedLeft, FixedForward, FixedBack;

    public enum JointAngle
    {
        _180, _360
    }

    public JointAngle Angle;
    public override void StartFunction()
    {
        base.StartFunction();
        SetJoints();
    }

    public override void StopFunction()
    {
        base.StopFunction();
        RemoveJoints();
    }

    void SetAngle()
    {
        // Only _180 changes anything here, so _360 hinges keep the limit settings they were
        // created with.
        if (Angle == JointAngle._180)
        {
            if (HingeJointTop != null)
            {
                // JointLimits is a struct, so the copy must be edited and assigned back for the
                // new range to take effect.
                HingeJointTop.useLimits = true;
                var limTop = HingeJointTop.limits;
                limTop.min = -90;
                limTop.max = 90;
                HingeJointTop.limits = limTop;
            }
            if (HingeJointBot != null)
            {
                HingeJointBot.useLimits = true;
                var limBot = HingeJointBot.limits;
                limBot.min = -90;
                limBot.max = 90;
                HingeJointBot.limits = limBot;
            }
        }
    }

    private void SetJoints()
    {
        RaycastHit hit; hit = new RaycastHit();
        // The direction is rotated by the part's rotation, so "up" means the part's own up axis,
        // not world up.
        Ray cast = new Ray(transform.position, transform.rotation * Vector3.up);
        if (Physics.Raycast(cast, out hit, 1f, 1 << LayerMask.NameToLayer("basic")))
        {
            // Both hinges are anchored at the part's centre and turn about its local up axis, with
            // the connected body taken from the hit collider's object.
            HingeJointTop = gameObject.AddComponent<HingeJoint>();
            HingeJointTop.anchor = Vector3.zero;
            HingeJointTop.axis = Vector3.up;
            HingeJointTop.connectedAnchor = transform.localPosition;
            HingeJointTop.connectedBody = hit.collider.gameObject.GetComponent<Rigidbody>();
        }

        cast = new Ray(transform.position, transform.rotation * Vector3.down);
        if (Physics.Raycast(cast, out hit, 1f, 1 << LayerMask.NameToLayer("basic")))
        {
            HingeJointBot = gameObject.AddComponent<HingeJoint>();
            HingeJointBot.anchor = Vector3.zero;
            HingeJointBot.axis = Vector3.up;
            HingeJointBot.connectedAnchor = transform.localPosition;
            HingeJointBot.connectedBody = hit.collider.gameObject.GetComponent<Rigidbody>();
        }

        // The four side directions lock the part rigidly to whatever they touch, while only the
        // up/down contacts can rotate.
        cast = new Ray(transform.position, transform.rotation * Vector3.forward);
        if (Physics.Raycast(cast, out hit, 1f, 1 << LayerMask.NameToLayer("basic")))
        {
            FixedForward = gameObject.AddComponent<FixedJoint>();
            FixedForward.connectedBody = hit.collider.gameObject.GetComponent<Rigidbody>();
        }

        cast = new Ray(transform.position, transform.rotation * Vector3.back);
        if (Physics.Raycast(cast, out hit, 1f, 1 << LayerMask.NameToLayer("basic")))
        {
            FixedBack = gameObject.AddComponent<FixedJoint>();
            FixedBack.connectedBody = hit.collider.gameObject.GetComponent<Rigidbody>();
        }

        cast = new Ray(transform.position, transform.rotation * Vector3.right);
        if (Physics.Raycast(cast, out hit, 1f, 1 << LayerMask.NameToLayer("basic")))
        {
            FixedRight = gameObject.AddComponent<FixedJoint>();
            FixedRight.connectedBody = hit.collider.gameObject.GetComponent<Rigidbody>();
        }

        cast = new Ray(transform.position, transform.rotation * Vector3.left);
        if (Physics.Raycast(cast, out hit, 1f, 1 << LayerMask.NameToLayer("basic")))
        {
            FixedLeft = gameObject.AddComponent<FixedJoint>();
            FixedLeft.connectedBody = hit.collider.gameObject.GetComponent<Rigidbody>();
        }
        // SetAngle must run after the hinges are created, since it only adjusts hinges that are
        // not null.
        SetAngle();
    }

    private void RemoveJoints()
    {
        // All six stored references are destroyed here, but the fields themselves are not cleared.
        Destroy(HingeJointTop);
        Destroy(HingeJointBot);
        Destroy(FixedBack);
        Destroy(FixedForward);
        Destroy(FixedLeft);
        Destroy(FixedRight);
    }
}
