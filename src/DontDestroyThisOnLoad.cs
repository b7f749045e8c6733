/*
 * Keeps the GameObject this is attached to alive across scene loads by marking it in Awake.
 */
using UnityEngine;

public class DontDestroyThisOnLoad : MonoBehaviour
{
    void Awake()
    {
        DontDestroyOnLoad(this.gameObject);
    }
}
