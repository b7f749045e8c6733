/*
 * Copies the transform position into the inherited currentPos on each OnUpdate and exposes it
 * through CP.
 */
using UnityEngine;

public class PositionThreadSync : AI {

    private Transform t;
    private Vector3 cP;

    public Vector3 CP { get { return currentPos; } }

    private void Awake() {
        t = gameObject.transform;
        passiveMode = true;
    }

    protected override void OnUpdate() {
        currentPos = t.position;
    }
}
