/*
 * Keeps every key binding as a public static KeyCode field and saves them in PlayerPrefs through
 * reflection, keyed by field name. LoadControls reads each stored field, or sets None when it has
 * no stored value. If any of the siege-range, secondary, stab or top attack keys came back None,
 * it restores and saves the full default set. SaveControls writes every field back as an int. A
 * new field with no stored value loads as None unless one of those checked keys is also None.
 */
using UnityEngine;
using System.Reflection;

public class Controls
{
    #region Behaviour
    public static KeyCode attackKey;

    [KeyInformation("You have to press this key with the \"Attack Key\"")]
    public static KeyCode secondaryAttackKey;

    [KeyInformation("You can also scroll the mouse wheel to execute this action")]
    public static KeyCode stabAttackKey;

    [KeyInformation("You can also scroll the mouse wheel to execute this action")]
    public static KeyCode topAttackKey;

    public static KeyCode aimKey;
    public static KeyCode defendKey;
    public static KeyCode throwKey;
    public static KeyCode interactKey;
    public static KeyCode equipmentKey;
    public static KeyCode dropKey;
    public static KeyCode reloadKey;
    public static KeyCode fireModeKey;
    public static KeyCode changeViewKey;
    public static KeyCode sprintKey;
    public static KeyCode crouchKey;
    public static KeyCode jumpKey;
    public static KeyCode pickupWeaponKey;
    public static KeyCode pickupShieldKey;
    public static KeyCode deleteKey;
    public static KeyCode increaseSiegeRangeKey;
    public static KeyCode decreaseSiegeRangeKey;

    public static KeyCode weapon1Key;
    public static KeyCode weapon2Key;
    public static KeyCode weapon3Key;
    public static KeyCode weapon4Key;
    public static KeyCode weapon5Key;
    public static KeyCode weapon6Key;
    public static KeyCode weapon7Key;
    public static KeyCode weapon8Key;
    public static KeyCode weapon9Key;
    #endregion

    public static void RestoreDefaults()
    {
        attackKey = KeyCode.Mouse0;
        secondaryAttackKey = KeyCode.LeftAlt;
        stabAttackKey = KeyCode.Y;
        topAttackKey = KeyCode.X;

        aimKey = KeyCode.Mouse1;
        // aimKey and defendKey share Mouse1, and throwKey and dropKey share T.
        defendKey = KeyCode.Mouse1;
        throwKey = KeyCode.T;
        interactKey = KeyCode.F;
        equipmentKey = KeyCode.G;
        dropKey = KeyCode.T;
        reloadKey = KeyCode.R;
        fireModeKey = KeyCode.V;
        changeViewKey = KeyCode.C;
        sprintKey = KeyCode.LeftShift;
        crouchKey = KeyCode.LeftControl;
        jumpKey = KeyCode.Space;
        pickupWeaponKey = KeyCode.Tab;
        pickupShieldKey = KeyCode.Q;
        deleteKey = KeyCode.Delete;
        increaseSiegeRangeKey = KeyCode.N;
        decreaseSiegeRangeKey = KeyCode.B;

        weapon1Key = KeyCode.Alpha1;
        weapon2Key = KeyCode.Alpha2;
        weapon3Key = KeyCode.Alpha3;
        weapon4Key = KeyCode.Alpha4;
        weapon5Key = KeyCode.Alpha5;
        weapon6Key = KeyCode.Alpha6;
        weapon7Key = KeyCode.Alpha7;
        weapon8Key = KeyCode.Alpha8;
        weapon9Key = KeyCode.Alpha9;
    }

    public static void LoadControls()
    {
        // GetFields with no flags returns public fields, these statics included, so every public
        // field here must be a KeyCode for the int cast in SaveControls.
        FieldInfo[] fields = typeof(Controls).GetFields();
        foreach (FieldInfo field in fields)
        {
            if (PlayerPrefs.HasKey(field.Name))
                field.SetValue(null, PlayerPrefs.GetInt(field.Name));
            else
                field.SetValue(null, KeyCode.None);
        }

        // A None here resets every binding, not only the missing one, and saves the result,
        // overwriting the user's other choices.
        if (increaseSiegeRangeKey == KeyCode.None)
        {
            RestoreDefaults();
            SaveControls();
        }
        if (decreaseSiegeRangeKey == KeyCode.None)
        {
            RestoreDefaults();
            SaveControls();
        }
        if (secondaryAttackKey == KeyCode.None || stabAttackKey == KeyCode.None || topAttackKey == KeyCode.None)
        {
            RestoreDefaults();
            SaveControls();
        }
    }
    
    public static void SaveControls()
    {
        FieldInfo[] fields = typeof(Controls).GetFields();
        foreach (FieldInfo field in fields)
        {
            // The field name is the storage key, so renaming a field loses its saved value on the
            // next load.
            PlayerPrefs.SetInt(field.Name, (int)field.GetValue(null));
        }
    }
}
