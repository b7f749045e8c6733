using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// A custom battle as the editor saves it to XML and the runtime reads it. Public fields and the
/// empty constructors are there for the XmlSerializer.
/// </summary>
public class CustomBattleData
{
    public string name;
    public DateTime date;
    public bool gameOverOnPlayerDeath;
    public int gameModeIndex;
    public CustomBattleObject[] objects;
    public CustomTerrainData terrainData;
    public Vector3 cameraPosition;
    public Quaternion cameraRotation;
    public Unit.UnitType playerType;

    public EquipmentPanel.EquipmentPanelData equipmentData;
    /// <summary>
    /// Army of the unit settings panel: unit id, side and amount.
    /// </summary>
    public List<Tuple<int, Unit.UnitType, int>> unitSpawnData;
    public int tickets;
    /// <summary>
    /// True when the battle was started from the main menu instead of the editor.
    /// </summary>
    public bool fromMainMenu;

    public CustomBattleData(string name, DateTime date, bool gameOverOnPlayerDeath, int gameModeIndex, CustomBattleObject[] objects, CustomTerrainData terrainData, Vector3 cameraPosition, Quaternion cameraRotation, Unit.UnitType playerType)
    {
        this.name = name;
        this.date = date;
        this.gameOverOnPlayerDeath = gameOverOnPlayerDeath;
        this.gameModeIndex = gameModeIndex;
        this.objects = objects;
        this.terrainData = terrainData;
        this.cameraPosition = cameraPosition;
        this.cameraRotation = cameraRotation;
        this.playerType = playerType;
    }

    public CustomBattleData() { }

    /// <summary>
    /// Reads a battle saved by the editor from an xml asset (the maps of the main menu).
    /// </summary>
    public static CustomBattleData EncodeFromResource(TextAsset xmlFile)
    {
        XmlSerializer s = new XmlSerializer(typeof(CustomBattleData));
        using (StringReader r = new StringReader(xmlFile.text))
        {
            return (CustomBattleData)s.Deserialize(r);
        }
    }

    /// <summary>
    /// A placed unit, object, player (id -1), flag (id -2) or target (id -3).
    /// </summary>
    public class CustomBattleObject
    {
        public int id;
        public Unit.UnitType type;
        public bool isObject;
        public Vector3 pos;
        public Vector3 rot;
        public UnitBehaviour behaviour;
        public bool isCustomUnit;
        public CustomUnitCreator.CustomUnitData customData;

        public CustomBattleObject(int id, Unit.UnitType type, bool isObject, Vector3 pos, Vector3 rot, UnitBehaviour behaviour, bool isCustomUnit, CustomUnitCreator.CustomUnitData customData)
        {
            this.id = id;
            this.type = type;
            this.isObject = isObject;
            this.pos = pos;
            this.rot = rot;
            this.behaviour = behaviour;
            this.isCustomUnit = isCustomUnit;
            this.customData = customData;
        }

        public CustomBattleObject() { }

        /// <summary>
        /// What the unit behaviour panel sets for a unit. Waypoints are only used by Patrol; a
        /// slot at Vector3.zero is empty.
        /// </summary>
        public class UnitBehaviour
        {
            /// <summary>
            /// The order matches the behaviour switch of the unit behaviour panel.
            /// </summary>
            public enum BehaviourType { Default, Guard, Patrol }
            /// <summary>
            /// The order matches the attack range switch of the unit behaviour panel.
            /// </summary>
            public enum AttackRange { Default, Short, Long }

            public BehaviourType behaviourType;
            public AttackRange attackRange;
            public bool repeat;
            /// <summary>
            /// 0..1, given to AI.SetSkill; 0.5 is the AI's default.
            /// </summary>
            public float skill = 0.5f;
            public Vector3[] wayPoints;

            public UnitBehaviour() { }
        }
    }

    /// <summary>
    /// Settings the terrain is generated from, with the heights edited by hand.
    /// </summary>
    public class CustomTerrainData
    {
        public TerrainType terrainType;
        public TerrainHeightType heightType;
        public TerrainSize terrainSize;
        public CloudAmount cloudAmount;
        public WaterAmount waterAmount;
        public int seed;
        public float time;
        public bool weather;
        public bool placeGrass;
        public bool placeRocks;
        public bool placeTrees;
        public HeightmapPoint[] points;

        public CustomTerrainData(TerrainType terrainType, TerrainHeightType heightType, TerrainSize terrainSize, CloudAmount cloudAmount, WaterAmount waterAmount, int seed, float time, bool weather, bool placeGrass, bool placeRocks, bool placeTrees, HeightmapPoint[] points)
        {
            this.terrainType = terrainType;
            this.heightType = heightType;
            this.terrainSize = terrainSize;
            this.cloudAmount = cloudAmount;
            this.waterAmount = waterAmount;
            this.seed = seed;
            this.time = time;
            this.weather = weather;
            this.placeGrass = placeGrass;
            this.placeRocks = placeRocks;
            this.placeTrees = placeTrees;
            this.points = points;
        }

        public CustomTerrainData() { }

        /// <summary>
        /// Height of one terrain vertex, keyed by its index in the mesh.
        /// </summary>
        public class HeightmapPoint
        {
            public int index;
            public float height;

            public HeightmapPoint(int index, float height)
            {
                this.index = index;
                this.height = height;
            }

            public HeightmapPoint() { }
        }
    }
}
