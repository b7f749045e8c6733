/*
 * Attachment with an on/off state; subclasses can override TurnOn and TurnOff to do more.
 */
using UnityEngine;

public class WeaponModification : Attachment
{
    bool isOn = false;
    public bool IsOn { get { return isOn; } }

    public virtual void TurnOn()
    {
        isOn = true;
    }

    public virtual void TurnOff()
    {
        isOn = false;
    }
}
