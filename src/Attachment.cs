/*
 * Abstract MonoBehaviour base for attachments, holding one local position offset.
 */
using UnityEngine;

public abstract class Attachment : MonoBehaviour
{
	public Vector3 localPosition;
}
