/*
 * Calls InteractLadder on the controlled player's movement controller every physics step the
 * player stays inside this trigger.
 */
using UnityEngine;

public class Ladder : MonoBehaviour
{
    void OnTriggerStay(Collider col)
    {
        if (col.transform.tag == "ControlledPlayer")
        {
            if (col.gameObject.GetComponent<CharacterMovementController>() != null)
            {
                col.gameObject.GetComponent<CharacterMovementController>().InteractLadder();
            }
        }
    }
}
