using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A dropdown whose options are the names of an enum's members. The value is read by name, so
/// the options need not follow the enum's numbers (TerrainType starts at 2, CloudAmount is 0/30/50/100/160).
/// </summary>
public class EnumDropdown : MonoBehaviour
{
    /// <summary>
    /// Name of the option the dropdown is reset to.
    /// </summary>
    public string startValue;

    public Dropdown Dropdown
    {
        get
        {
            return GetComponent<Dropdown>();
        }
    }

    /// <summary>
    /// The enum member named like the selected option.
    /// </summary>
    public T GetEnumValue<T>()
    {
        return (T)Enum.Parse(typeof(T), Dropdown.options[Dropdown.value].text);
    }

    /// <summary>
    /// Selects the option with this name; an unknown name leaves the selection as it is.
    /// </summary>
    public void SetDisplayValue(string value)
    {
        int index = Dropdown.options.FindIndex(n => n.text == value);
        if (index >= 0)
        {
            Dropdown.value = index;
        }
    }
}
