/*
 * Free-flying camera driven in LateUpdate. Holding the right mouse button turns it and locks and
 * hides the cursor, and releasing the button unlocks it. Rotation eases toward the accumulated yaw
 * and pitch. Movement comes from the movement axes plus Y and X for up and down, with Left Shift
 * and Left Control scaling speed. Timing uses unscaled time, with a fixed 1/60 step while time is
 * stopped, and nothing runs while the pause menu is active.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SmoothFlyCamera : MonoBehaviour {
	public float normalMoveSpeed = 9f;
	public float fastMoveSpeedMultiplier = 4f;
	public float slowMoveSpeedMultiplier = 0.25f;
	/// <summary>
	/// Used as a per-frame Slerp factor with dt: 10 at 1/60 s covers about a sixth of the remaining
	/// rotation each frame.
	/// </summary>
	public float smoothTime = 10f;

	private Vector3 midPoint = Vector3.zero;
	private Vector3 heightVector = Vector3.zero;

	private float yaw = 0f;
	private float pitch = 0f;
	private float angle = 0f;

	private InputField selectedInputField;

	private float smoothedVertical = 0f;
	private float smoothedHorizontal = 0f;

	private void Start()
	{
		yaw = gameObject.transform.rotation.eulerAngles.y;
		// Pitch is the negated X angle because the rotation below is built around Vector3.left.
		pitch = -gameObject.transform.rotation.eulerAngles.x;
	}

	private void LateUpdate ()
	{
		if(PauseMenu.Instance != null && PauseMenu.Instance.isActive)
		{
			return;
		}
		float dt = (Time.timeScale == 0f) ? 0.016666668f : Time.unscaledDeltaTime;
		if(Input.GetKey(KeyCode.Mouse1))
		{			
			// One unit of mouse input at sensitivity 5 and 1/60 s adds 5 × 7 / 60, about 0.58
			// degrees.
			yaw += Input.GetAxis ("Mouse X") * Settings.mouseSensitivity * dt * 7f;
			pitch += Input.GetAxis ("Mouse Y") * Settings.mouseSensitivity * dt * 7f;
			pitch = Mathf.Clamp(pitch, -90f, 90f);
			if(Cursor.lockState == CursorLockMode.None)
			{
				Cursor.lockState = CursorLockMode.Locked;
				Cursor.visible = false;
			}
		} 
		else
		{
			if (Cursor.lockState == CursorLockMode.Locked)
			{
				Cursor.lockState = CursorLockMode.None;
				Cursor.visible = true;
			}
		}
		// Yaw is wrapped only from above; below zero it keeps decreasing, which AngleAxis still
		// handles.
		if(yaw > 360f)
		{
			yaw -= 360f;
		}
		Quaternion rotation = Quaternion.AngleAxis(yaw, Vector3.up);
		rotation *= Quaternion.AngleAxis(pitch, Vector3.left);
		gameObject.transform.localRotation = Quaternion.Slerp(gameObject.transform.localRotation, rotation, smoothTime * dt);
		// Rotation is already applied, so looking around still works while typing in a focused
		// input field; only movement is skipped.
		if(EventSystem.current.currentSelectedGameObject != null)
		{
			selectedInputField = EventSystem.current.currentSelectedGameObject.GetComponent<InputField>();
			if(selectedInputField != null)
			{
				if(selectedInputField.isFocused)
				{
					return;
				} 
				else
				{
					selectedInputField = null;
				}
			}
		}
		float moveSpeed = normalMoveSpeed;
		if (Input.GetKey(KeyCode.LeftShift)) moveSpeed *= fastMoveSpeedMultiplier;
		// Holding both keys multiplies the two factors: 9 × 4 × 0.25 gives 9 again.
		if (Input.GetKey(KeyCode.LeftControl)) moveSpeed *= slowMoveSpeedMultiplier;
		if(Input.GetKey(KeyCode.Y))
		{
			gameObject.transform.position += Vector3.up * moveSpeed * dt;
		}
		if(Input.GetKey(KeyCode.X))
		{
			gameObject.transform.position += Vector3.down * moveSpeed * dt;
		}
		// While time is stopped the raw axis ramps by 0.05 per call, so going from 0 to full input
		// takes 20 frames.
		gameObject.transform.position += gameObject.transform.forward * moveSpeed * ((Time.timeScale == 0f) ? GetSmoothedVerticalAxis() : Input.GetAxis("Vertical")) * dt * 7f;
		gameObject.transform.position += gameObject.transform.right * moveSpeed * ((Time.timeScale == 0f) ? GetSmoothedHorizontalAxis() : Input.GetAxis("Horizontal")) * dt * 7f;
	}

	private float GetSmoothedHorizontalAxis()
    {
		float value = Input.GetAxisRaw("Horizontal");
		smoothedHorizontal = Mathf.MoveTowards(smoothedHorizontal, value, 0.05f);
		return smoothedHorizontal;
	}

	private float GetSmoothedVerticalAxis()
    {
		float value = Input.GetAxisRaw("Vertical");
		smoothedVertical = Mathf.MoveTowards(smoothedVertical, value, 0.05f);
		return smoothedVertical;
	}
}
