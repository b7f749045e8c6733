/*
 * Empty property attribute that carries no data and acts only as a marker on fields.
 */
using UnityEngine;

public class LeftToggleAttribute : PropertyAttribute
{
}
