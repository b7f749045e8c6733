/*
 * Spins the object about its local Y axis at speed degrees per second.
 */
using UnityEngine;

public class PlaneRotor : MonoBehaviour {

    public float speed = 10000;

    private void Update() {
        transform.Rotate(new Vector3(0, 1, 0), speed * Time.deltaTime);
    }
}
