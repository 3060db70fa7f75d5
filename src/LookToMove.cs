/*
 * Walks a CharacterController in the direction the VR camera faces, driven only by the camera's
 * pitch. Tilting down into the forward range moves forward at a speed that rises with the tilt,
 * and tilting up into the backward range moves back. A tap in a small square near the top-left of
 * the screen switches ARManager to its 3D mode.
 */
using System.Collections;
using UnityEngine;

public class LookToMove : MonoBehaviour
{
    public Transform VRCamera;
    public CharacterController _cc;

    [Range(0.0f, 360.0f)]
    public float forwardMinimumAngle = 20f, forwardMaximumAngle = 90f, backwardMinimumAngle = 315f, backwardMaximumAngle = 270f;

    [Range(1f, 6f)]
    public float slowSpeed, fastSpeed = 2, sprintSpeed = 4, backwardSpeed = 6;

    bool _moveForward, _moveBackward;

    public ARManager arm;

    IEnumerator delaye()
    {
        yield return new WaitForSeconds(0.1f);
    }

    // Update is called once per frame
    void Update()
    {
        // Input.mousePosition counts from the bottom-left, so on a screen 1000 pixels tall this
        // square covers x 0 to 200 and y 850 upward, the top-left corner.
        if (new Rect(0, Screen.height * 0.85f, Screen.height * 0.2f, Screen.height * 0.2f).Contains(Input.mousePosition) && Input.GetMouseButtonDown(0))
        {
            arm.Switch3DMode();
        }

        if (VRCamera.eulerAngles.x >= forwardMinimumAngle && VRCamera.eulerAngles.x < forwardMaximumAngle)
        {
            _moveForward = true;
        }
        else
        {
            _moveForward = false;
        }
        // looking up: from backwardMinimumAngle (315, 45 degrees up) to backwardMaximumAngle (270, straight up)
        _moveBackward = VRCamera.eulerAngles.x <= backwardMinimumAngle && VRCamera.eulerAngles.x > backwardMaximumAngle;

        if (_moveForward)
        {
            Vector3 forward = VRCamera.TransformDirection(Vector3.forward);
            _cc.SimpleMove(forward * determineForwardSpeed(VRCamera.eulerAngles.x));
        }
        else if (_moveBackward)
        {
            Vector3 forward = VRCamera.TransformDirection(Vector3.back);
            _cc.SimpleMove(forward * backwardSpeed);
        }

        if (!_cc.isGrounded)
            _cc.SimpleMove(Vector3.zero);
    }

    // Speed will only be applied along x- and z- axis
    // y-axis is controlled by the gravity


    float determineForwardSpeed(float angle)//0-360 , 0-20 , 20-30, 30 - 90
    {
        // The thresholds are fixed at 20 and 30 degrees, independent of the angle fields. Pitch 25
        // gives fastSpeed 2, pitch 45 gives sprintSpeed 4, and up to 20 gives slowSpeed, which is
        // 0 unless set in the Inspector.
        if (angle <= 20f)
            return slowSpeed;
        else if (angle > 20f && angle < 30f)
            return fastSpeed;
        else
            return sprintSpeed;
    }

}
