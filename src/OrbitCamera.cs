/*
 * Orbits the camera around a point 1.5 units above the target, driven by the movement axes and the
 * scroll wheel.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class OrbitCamera : MonoBehaviour {

    public Transform target;

    private float distance = 8;

    private void Update() {
        // Camera input is skipped while an input field is selected, so typing does not move the
        // view.
        if (EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject.GetComponent<InputField>() != null) {
            return;
        }

        Vector3 euler = gameObject.transform.rotation.eulerAngles;

        float vertical = Input.GetAxis("Vertical");
        float horizontal = -Input.GetAxis("Horizontal");

        // Turn speed is multiplied by distance, so a farther camera sweeps faster, and pitch is
        // held between 15 and 75 degrees.
        euler.x += vertical * 10 * distance * Time.deltaTime;
        euler.x = Mathp.Clamp(euler.x, 15, 75);
        euler.y += horizontal * 15 * distance * Time.deltaTime;
        Quaternion q = Quaternion.Euler(euler);

        // Eases toward the scrolled distance, so one scroll step of 0.1 aims 1 unit closer, and
        // the result is then kept between 1 and 15.
        distance = Mathp.Lerp(distance, distance - Input.GetAxis("Mouse ScrollWheel") * 10, Time.deltaTime * 15);
        distance = Mathp.Clamp(distance, 1, 15);

        gameObject.transform.position = q * new Vector3(0, 0, -distance) + (target.position + Vector3.up * 1.5f);
        gameObject.transform.rotation = q;
    }
}
