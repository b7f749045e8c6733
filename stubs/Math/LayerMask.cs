// Stand-in for the engine's LayerMask (UnityEngine), written for this project: only what src/ calls.
namespace UnityEngine
{
    public struct LayerMask
    {
        // Layer names by index. 0-5 are the engine's built-in layers; the project's own layers,
        // which src/ asks for by name, are placed from 8 on in a fixed order of our choosing.
        private static readonly string[] names =
        {
            "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
            "TerrainPlane",                 // 8
            "PlacementLayer",               // 9
            "EnvironmentObjects",           // 10
            "Character_ArmatureCollider",   // 11
            "Character_MovementCollider",   // 12
            "Weapon_HelpCollider",          // 13
            "Shield_Layer",                 // 14
            "Armor",                        // 15
            "ProjectileCollider",           // 16
            "SupportEquipment",             // 17
            "OwnHelmetLayer",               // 18
            null, null, null, null, null, null, null, null, null, null, null, null, null
        };

        private int mask;

        public int value
        {
            get => mask;
            set => mask = value;
        }

        public static implicit operator int(LayerMask layerMask) => layerMask.mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { mask = intVal };

        // -1 for a name that is not a layer.
        public static int NameToLayer(string layerName)
        {
            return layerName == null ? -1 : System.Array.IndexOf(names, layerName);
        }

        // Bit mask of the named layers; unknown names are skipped.
        public static int GetMask(params string[] layerNames)
        {
            int result = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer >= 0)
                {
                    result |= 1 << layer;
                }
            }
            return result;
        }
    }
}
