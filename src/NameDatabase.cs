/*
 * Asset, created from the editor menu, that stores unit names, each listing the Unit.UnitEra
 * values it applies to.
 */
using UnityEngine;

[CreateAssetMenu]
public class NameDatabase : ScriptableObject 
{
    [System.Serializable]
    public class UnitName
    {
        public string name;

        public Unit.UnitEra[] eras;

        public UnitName(string name, Unit.UnitEra[] eras)
        {
            this.name = name;
            this.eras = eras;
        }

        public UnitName()
        {
        }
    }

    public UnitName[] names;
}
