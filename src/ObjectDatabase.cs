using System;
using System.Linq;
using UnityEngine;

public class ObjectDatabase : ScriptableObject {

    public OD_Object[] objects;

    public GameObject GetPrefab(int id) {
        // With duplicate ids the first entry in the array wins.
        OD_Object od = objects.FirstOrDefault(n => n.id == id);
        return od != null ? od.prefab : null;
    }

    public OD_Object GetUnit(int id) {
        // Returns null when no entry has the id.
        return objects.FirstOrDefault(n => n.id == id);
    }

    /// <summary>
    /// Encapsulates an object
    /// </summary>
    [Serializable]
    public class OD_Object {
        public string name;
        public int id;
        public string description;
        public Sprite icon;
        public GameObject prefab;

        /// <summary>
        /// Age of Unit
        /// </summary>
        public Unit.UnitEra area;
        /// <summary>
        /// Is unit allowed in demo version?
        /// </summary>
        public bool allowInDemo;
    }
}
