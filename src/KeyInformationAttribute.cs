using System;

/// <summary>
/// Marks a key binding in Controls with a hint for the player.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class KeyInformationAttribute : Attribute
{
    string information;

    public KeyInformationAttribute(string information)
    {
        this.information = information;
    }
}
