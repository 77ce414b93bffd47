/*
 * Reads only the first touch and raises Swipe at most once per touch, when the finger travels past
 * SwipeDistance pixels along its dominant axis. A touch beginning starts tracking, and ending,
 * cancelling or a fired swipe stops it.
 */
using System;
using UnityEngine;

public class SwipeDetector : MonoBehaviour {
    public enum SwipeDirection {
        Left,
        Right,
        Up,
        Down
    }

    public float SwipeDistance = 100.0f;

    /// <summary>
    /// Starts with an empty handler so it can be invoked with no subscribers.
    /// </summary>
    private Action<SwipeDirection> _onSwiped = (direction) => { };
    public event Action<SwipeDirection> Swipe {
        add {
            _onSwiped += value;
        }
        remove {
            _onSwiped -= value;
        }
    }

    private bool _tracking;
    private Vector3 _startPos;

    public void Update() {
        if(Input.touchCount == 0) {
            return;
        }

        switch(Input.touches[0].phase) {
            case TouchPhase.Began:
                this.HandleDown(Input.touches[0].position); 
                break;
            case TouchPhase.Ended:
            case TouchPhase.Canceled:
                this.HandleUp();
                break;
        }

        if(_tracking) {
            // Start minus current: moving from x 300 to 150 gives dx 150, which is above the
            // default 100 and larger than |dy|, so the swipe is Left.
            var dx = _startPos.x - Input.touches[0].position.x;
            var dy = _startPos.y - Input.touches[0].position.y;

            // When |dx| equals |dy|, neither branch fires and tracking continues on later frames.
            if(Mathf.Abs(dx) > this.SwipeDistance || Mathf.Abs(dy) > this.SwipeDistance) {
                // It's a horizontal move
                if(Mathf.Abs(dx) > Mathf.Abs(dy)) {
                    _onSwiped(Mathf.Sign(dx) > 0 ? SwipeDirection.Left : SwipeDirection.Right);
                    _tracking = false;
                }
                // vertical move
                else if(Mathf.Abs(dy) > Mathf.Abs(dx)) {
                    // Positive dy means the finger moved down, because screen y grows upward.
                    _onSwiped(Mathf.Sign(dy) > 0 ? SwipeDirection.Down : SwipeDirection.Up);
                    _tracking = false;
                }
            }
        }
    }

    private void HandleDown(Vector3 pos) {
        _startPos = pos;
        _tracking = true;
    }

    private void HandleUp() {
        _tracking = false;
    }
}
