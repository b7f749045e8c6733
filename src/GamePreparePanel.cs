using System;
using UnityEngine;

/// <summary>
/// Holds the map entries that the prepare panels of the main menu list.
/// </summary>
public class GamePreparePanel : MonoBehaviour
{
    /// <summary>
    /// A map to choose: its name in the list, its preview and the battle saved by the editor.
    /// </summary>
    [Serializable]
    public class Map
    {
        public string name;
        public Sprite icon;
        public TextAsset xmlFile;
    }
}
