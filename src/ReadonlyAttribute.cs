/*
 * Field attribute with no members; it adds only its type.
 */
using UnityEngine;

public class ReadonlyAttribute : PropertyAttribute {}
