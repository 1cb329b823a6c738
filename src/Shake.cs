/*
 * Jitters its object sideways while active. Each Update steps through center, left, center and
 * right, so local x goes 0, −10, 0, +10 and repeats every four frames. While inactive it puts x
 * back to 0 on every frame.
 */
using UnityEngine;

public class Shake : MonoBehaviour {
    private const int INIT_POSITION_X = 0;
    private const int SHAKE_INTERVAL = 10;

    private const int POSITION_STATUS_CENTER1 = 0;
    private const int POSITION_STATUS_LEFT = 1;
    private const int POSITION_STATUS_CENTER2 = 2;
    private const int POSITION_STATUS_RIGHT = 3;

    private bool isActive = false;
    private int positionStatus = 0;
    private int currentPositionX = 0;

    private void Start() {
        positionStatus = POSITION_STATUS_CENTER1;
        ResetPosition();
    }

    private void Update() {
        if (isActive) {
            switch (positionStatus) {
            case POSITION_STATUS_CENTER1:
            case POSITION_STATUS_CENTER2:
                currentPositionX = 0;
                break;
            case POSITION_STATUS_LEFT:
                currentPositionX = -SHAKE_INTERVAL;
                break;
            case POSITION_STATUS_RIGHT:
                currentPositionX = SHAKE_INTERVAL;
                break;
            }
            // Wraps from RIGHT back to CENTER1 to keep the four-step cycle.
            positionStatus++;
            if (positionStatus > POSITION_STATUS_RIGHT) {
                positionStatus = POSITION_STATUS_CENTER1;
            }

        } else {
            // Resetting the step means the next activation starts from the center.
            positionStatus = POSITION_STATUS_CENTER1;
            ResetPosition();
        }
        SetTransform();
    }

    private void SetTransform() {
		// Only x is set from the cycle; y and z keep their local values.
		transform.localPosition = new Vector3(currentPositionX, transform.localPosition.y, transform.localPosition.z);
    }

    private void ResetPosition() {
        currentPositionX = INIT_POSITION_X;
    }

    public void Activate() {
        this.isActive = true;
    }

    public void Inactivate() {
        this.isActive = false;
    }
}
