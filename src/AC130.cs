using UnityEngine;

/// <summary>
/// The airdrop plane of the zombie mode. It flies straight to targetPos, drops one package when
/// it passes dropPosition and is removed at the end of its flight.
/// </summary>
public class AC130 : MonoBehaviour
{
    public GameObject airdropPackagePrefab;
    public float speed = 40f;

    [HideInInspector]
    public Vector3 targetPos;
    [HideInInspector]
    public Vector3 dropPosition;

    private bool dropped = false;

    private void Update()
    {
        transform.LookAt(targetPos);
        transform.position = Vector3.MoveTowards(transform.position, targetPos, speed * Time.deltaTime);

        // The drop point lies on the flight line, so it is passed once the plane is nearer to the
        // target than the drop point is.
        if (!dropped && Vector3.Distance(transform.position, targetPos) <= Vector3.Distance(dropPosition, targetPos))
        {
            dropped = true;
            Instantiate(airdropPackagePrefab, transform.position + Vector3.down * 5f, Quaternion.identity);
        }

        if (transform.position == targetPos)
        {
            Destroy(gameObject);
        }
    }
}
