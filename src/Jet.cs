/*
 * Flies a bomber in a straight line at a fixed altitude from a random start past a target,
 * dropping a random number of bombs near it. Init must be called first: it sets the start, the far
 * end point and the drop points. Update then moves the jet and spawns a bomb once at each drop
 * point it passes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Jet : MonoBehaviour
{
    [Header("Prefabs/SceneObjects")]
    public GameObject bombPrefab;

    public Vector2 bombAmountRange;

    public float speed;

    public Transform bombSpawnPoint;

    private Vector3 targetPos;
    private Vector3 endPosition;
    private Vector3 currentPos;

    private List<Tuple<Vector3, bool>> dropPoints = new List<Tuple<Vector3, bool>>();

    public void Init(Vector3 targetPos)
    {
        this.targetPos = targetPos;

        gameObject.transform.position = new Vector3(-500, 150, UnityEngine.Random.Range(-250f, 550f));

        // Raising the target to flight height puts the drop points on the jet's path, so the 3
        // unit check in Update can be met.
        targetPos.y = 150;

        // The end point is the start plus 100 times the offset, so the jet keeps flying well past
        // the target.
        this.endPosition = gameObject.transform.position + ((targetPos - gameObject.transform.position) * 100);

        Vector3 dir = (targetPos - gameObject.transform.position).normalized;

        // Integer Random.Range excludes the upper end, so a range of (2, 5) yields 2, 3 or 4
        // bombs.
        for (int i = 0, amount = UnityEngine.Random.Range((int)bombAmountRange.x, (int)bombAmountRange.y); i < amount; i++)
        {
            dropPoints.Add(new Tuple<Vector3, bool>(targetPos + (dir * UnityEngine.Random.Range(-20f, 20f)), false));
        }
    }

    void Update()
    {
        gameObject.transform.position = Vector3.MoveTowards(gameObject.transform.position, endPosition, Time.deltaTime * speed);
        gameObject.transform.LookAt(endPosition);
        gameObject.transform.Rotate(-90, 0, 0);

        currentPos = gameObject.transform.position;

        for (int i = 0; i < dropPoints.Count; i++)
        {
            // The flag in item2 keeps each drop point to a single bomb.
            if (!dropPoints[i].item2 && Vector3.Distance(currentPos, dropPoints[i].item1) < 3)
            {
                dropPoints[i].item2 = true;

                GameObject bomb = Instantiate(bombPrefab, bombSpawnPoint.TransformPoint(Mathp.zeroVector), Quaternion.Euler(90, 0, 0));
                bomb.GetComponent<Grenade>().deactivated = false;
            }
        }

    }
}
