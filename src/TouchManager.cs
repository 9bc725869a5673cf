/*
 * Turns touches into swipe and pinch UnityEvents on each Update while monitoring is on. The state
 * is a bit mask. StartMonitoring and StopMonitoring overwrite it whole, while the swipe and pinch
 * bits are added on top of monitoring and cleared when their gesture ends. Swipe positions are
 * converted to world space through cameraController, while pinch works on raw screen distances.
 */
using UnityEngine;

public class TouchManager : MonoBehaviour
{
	[System.Serializable]
	public class SwipeEvent : UnityEngine.Events.UnityEvent<Vector3, Vector3> { }

	[System.Serializable]
	public class PinchEvent : UnityEngine.Events.UnityEvent<float> { }

	public CameraController cameraController;

	public SwipeEvent onSwipeStart;
	public SwipeEvent onSwipe;
	public UnityEngine.Events.UnityEvent onSwipeEnd;

	public PinchEvent onPinchStart;
	public PinchEvent onPinch;
	public UnityEngine.Events.UnityEvent onPinchEnd;

	/// <summary>
	/// Compared against a world-space distance, so its scale depends on the camera.
	/// </summary>
	public float minSwipe = 0.5f;
	public float minPinch = 0.5f;

	private Vector3 startTouchPos;

	private Vector2 startTouchPos1;
	private Vector2 startTouchPos2;
	private Vector2 lastTouchPos1;
	private Vector2 lastTouchPos2;

	private bool swipeFlag;
	private int oldTouchCount;

	private bool pinchFlag;

	/// <summary>
	/// Powers of two, so the states can be combined as bit flags.
	/// </summary>
	private static int STATE_IDLE 			= 1;
	private static int STATE_MONITORING 	= 2;
	private static int STATE_SWIPING 		= 4;
	private static int STATE_PINCHING 		= 8;

	private int state = STATE_IDLE;

	public bool IsIdle { get { return ((state & STATE_IDLE) == STATE_IDLE); } }
	public bool IsMonitoring { get { return ((state & STATE_MONITORING) == STATE_MONITORING); } }
	public bool IsSwiping { get { return ((state & STATE_SWIPING) == STATE_SWIPING); } }
	public bool IsPiching { get { return ((state & STATE_PINCHING) == STATE_PINCHING); } }

	void Update()
	{
		if(IsMonitoring) {
			MonitorTouch();
		}
	}

	public void StartMonitoring()
	{
		state = STATE_MONITORING;
	}

	public void StopMonitoring()
	{
		if(IsSwiping) {
			onSwipeEnd.Invoke();
		}
		if(IsPiching) {
			onPinchEnd.Invoke();
		}
		state = STATE_IDLE;

		swipeFlag = false;
		pinchFlag = false;
		oldTouchCount = 0;
	}

	private void MonitorTouch()
	{
		// swipeFlag keeps a repeated press from moving the anchor of a swipe already in progress.
		if (Input.GetMouseButtonDown(0)) {
			if(!swipeFlag && Input.touchCount > 0) {
				swipeFlag = true;
				startTouchPos = cameraController.ScreenToWorldPoint(Input.touches[0].position);
			}
		}
		else if (Input.GetMouseButton(0)) {

			if(Input.touchCount == 1 || Input.touchCount == 2) {
				Vector3 currentTouchPos = cameraController.ScreenToWorldPoint(Input.touches[0].position);

				// When the finger count changes, for example from one to two, the anchor moves to
				// the current point so the swipe delta does not jump.
				if(oldTouchCount != Input.touchCount) {
					startTouchPos = currentTouchPos;
				}
				else {
					// The delta points from the current touch back to the anchor, opposite to the
					// finger's movement. Both the start event and later events get the total
					// offset, not the change per frame.
					Vector3 touchDelta = startTouchPos - currentTouchPos;

					if(!IsSwiping) {
						if(touchDelta.magnitude > minSwipe) {
							onSwipeStart.Invoke(currentTouchPos, touchDelta);
							state |= STATE_SWIPING;
						}
					}
					else {
						onSwipe.Invoke(currentTouchPos, touchDelta);
					}
				}
			}

			if(Input.touchCount == 2) {
				Vector2 touchPos1 = Input.touches[0].position;
				Vector2 touchPos2 = Input.touches[1].position;

				if(!pinchFlag) {
					pinchFlag = true;
					startTouchPos1 = touchPos1;
					startTouchPos2 = touchPos2;
				}
				else {
					float pinchDelta;

					if(!IsPiching) {
						// The first pinch event measures from where the two fingers landed, and
						// later events use last frame's positions, so onPinch gets the change per
						// frame. The value is positive when the fingers close: 300 apart at start
						// and 250 now gives 50.
						pinchDelta = Vector2.Distance(startTouchPos1, startTouchPos2) - Vector2.Distance(touchPos1, touchPos2);
						state |= STATE_PINCHING;
						onPinchStart.Invoke(pinchDelta);
					}
					else {
						pinchDelta = Vector2.Distance(lastTouchPos1, lastTouchPos2) - Vector2.Distance(touchPos1, touchPos2);
						onPinch.Invoke(pinchDelta);
					}
				}

				lastTouchPos1 = touchPos1;
				lastTouchPos2 = touchPos2;
			}

			oldTouchCount = Input.touchCount;
		}
		else if (Input.GetMouseButtonUp(0)) {
			if(IsSwiping) {
				onSwipeEnd.Invoke();
			}
			state &= ~STATE_SWIPING;

			swipeFlag = false;
			oldTouchCount = 0;
		}

		// Runs on every monitored frame, whichever button branch ran, so lifting one finger ends a
		// pinch while a swipe can continue.
		if(Input.touchCount < 2) {
			if(IsPiching) {
				onPinchEnd.Invoke();
			}
			state &= ~STATE_PINCHING;

			pinchFlag = false;
		}
	}
}
