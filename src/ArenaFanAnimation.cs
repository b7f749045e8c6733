/*
 * Bobs the object up and down around its starting local height along the shared yCurve.
 * evaluatePoint advances with time and, once past 1, restarts at a random value between -1 and 0,
 * where the curve is flat, so each fan pauses for a random time before its next 0.2-high hop.
 */
using UnityEngine;

public class ArenaFanAnimation : MonoBehaviour
{
    float defaultYPos;
    float evaluatePoint;

    bool useConfetti;
    float confettiTimer = 5f;

    void Start()
    {
        defaultYPos = transform.localPosition.y;

        if (Random.Range(0, 25) == 0)
        {
            useConfetti = true;
        }
    }

    void Update()
    {
        transform.localPosition = new Vector3(transform.localPosition.x, defaultYPos + yCurve.Evaluate(evaluatePoint), transform.localPosition.z);
        evaluatePoint += Time.deltaTime;

        if (evaluatePoint > 1)
        {
            evaluatePoint = Random.Range(-1f, 0f);
        }
    }

    static AnimationCurve yCurve = new AnimationCurve(new Keyframe(-1, 0), new Keyframe(0, 0), new Keyframe(0.5f, 0.2f), new Keyframe(1, 0));
}
