/*
 * Builds a seeded, procedurally shaped terrain mesh and dresses it with an island, water,
 * scattered props, clouds, lighting and weather. GenerateTerrain seeds Unity's Random, lays out a
 * square vertex grid whose heights come from Perlin noise, triangulates it, lowers vertices for
 * rivers or swamps, applies explicit height points and then builds the scene objects. The
 * placement helpers draw from that seeded sequence in a fixed order, so reordering calls changes
 * layouts. The terrain object, its world bounds and the size flags are kept in fields that
 * SetupLighting, SetupWeather and CreateClouds read later. Awake must run first to find the lights
 * and walls.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using LPWAsset;

using Random = UnityEngine.Random;

using UnityStandardAssets.ImageEffects;

public class RandomEnvironmentGenerator : MonoBehaviour {
	[Header("Resources")]
	public GameObject islandPrefab;
	public Material daySkybox;
	public Material nightSkybox;
	public GameObject waterPrefab_HQ;
	public Material defaultWaterMaterial;

	/// <summary>
	/// Local Y of the spawned water object; vertices are dug to -0.5, below this level.
	/// </summary>
	public const float waterHeight = -0.2f;
	/// <summary>
	/// Any vertex at or below this height makes GenerateTerrain spawn water, and scattered objects
	/// whose ground hit lies below it are dropped.
	/// </summary>
	public const float waterActivationHeight = -0.05f;

	[Header("DayNightCycle")]
	public Gradient sunGradient;
	public AnimationCurve sunIntensityCurve;
	public AnimationCurve moonIntensityCurve;
	public AnimationCurve ambientIntensityCurve;
	public Gradient skyboxTintGradient;
	public AnimationCurve skyboxExposureCurve;
	public Gradient ambientGradient;

	public Material dynamicSkybox;
	[Readonly]
	public float currentTime;

	[Header("Data")]
	public RandomEnvironmentData[] environments;
	
	[Header("SceneObjects")]
	Light sun;
	Light moon;

	GameObject wall;
	GameObject largeWall;
	GameObject ultraWall;

	int size = 100;
	/// <summary>
	/// Uniform scale of the terrain plane, so a 100-cell grid spans 300 world units; object
	/// scattering multiplies the grid size by it to match.
	/// </summary>
	const int sizeScale = 3;

	/// <summary>
	/// Reset by every GenerateTerrain call and read by CreateClouds to multiply the cloud count.
	/// </summary>
	bool isCurrentLargeTerrain;
	bool isCurrentUltraTerrain;

	[HideInInspector]
	public Bounds currentTerrainBounds;
	GameObject currentTerrain;

	/// <summary>
	/// A missing Sun or Moon child, or a missing wall child name, throws here, because the result
	/// is dereferenced immediately.
	/// </summary>
	void Awake() {
		sun = gameObject.GetComponentInChildren<Sun>().GetComponent<Light>();
		moon = gameObject.GetComponentInChildren<Moon>().GetComponent<Light>();

		wall = gameObject.transform.Find("Wall").gameObject;
		largeWall = gameObject.transform.Find("LargeWall").gameObject;
		ultraWall = gameObject.transform.Find("UltraWall").gameObject;
	}

	/// <summary>
	/// Returns the new "Terrain" object; every prop, cloud, island and water object is parented
	/// under it.
	/// </summary>
	public GameObject GenerateTerrain(TerrainHeightType height, bool placeGrass, bool placeRocks, bool placeTrees, TerrainType type, int seed, bool weather, float time, TerrainSize size, 
		CloudAmount cloudAmount, WaterAmount water, CustomBattleData.CustomTerrainData.HeightmapPoint[] points = null) {
		//Initalized
		Random.InitState(seed);

		//Always has to be a thing due to the terrain size thingy!
		int gridSize = (int)size;

		isCurrentLargeTerrain = false;
		isCurrentUltraTerrain = false;

		// Sizes other than Default and Large skip TryUpdateWall, so walls keep whatever state the
		// previous call left.
		switch (size) {
			case TerrainSize.Default:
				TryUpdateWall(true, false, false);
				break;
			case TerrainSize.Large:
				TryUpdateWall(false, true, false);
				isCurrentLargeTerrain = true;
				break;
		}

		bool hasWater = false;
		MeshData data = new MeshData();
		List<float> heights = new List<float>();
		// heights and rootHeights start identical; custom points later overwrite only heights, so
		// rootHeights keep the pre-point shape.
		List<float> rootHeights = new List<float>();

		//VERTICIES CREATION
		for (int x = 0; x <= gridSize; x++) {
			for (int z = 0; z <= gridSize; z++) {
				switch (height) {
					case TerrainHeightType.Flat:
						data.vertices.Add(new Vector3(x, 0, z));
						data.normals.Add(Vector3.up);
						break;
					case TerrainHeightType.Plains:
						// The noise input is offset by the seed and sampled at 0.099 per cell, so
						// plains undulate by about one unit; Hills triples that amplitude.
						data.vertices.Add(new Vector3(x, Mathp.Abs(Mathf.PerlinNoise((x + seed) * 0.099f, (z + seed) * 0.099f)), z));
						data.normals.Add(Vector3.up);
						break;
					case TerrainHeightType.Hills:
						data.vertices.Add(new Vector3(x, Mathp.Abs(Mathf.PerlinNoise((x + seed) * 0.099f, (z + seed) * 0.099f) * 3), z));
						data.normals.Add(Vector3.up);
						break;
				}

				heights.Add(data.vertices[data.vertices.Count - 1].y);
				rootHeights.Add(data.vertices[data.vertices.Count - 1].y);

				//Check for water
				if (data.vertices[data.vertices.Count - 1].y <= waterActivationHeight) {
					hasWater = true;
				}
			}
		}

		//TRIANGLE CREATION
		int[] tris = new int[gridSize * gridSize * 6];
		int trisIndex = 0;
		int z1 = 0;
		for (int z = 0; z < gridSize; z++) {
			for (int x = 0; x < gridSize; x++)
			{
				tris[trisIndex] = z1;
				tris[trisIndex + 4] = tris[trisIndex + 1] = z1 + 1;
				tris[trisIndex + 3] = tris[trisIndex + 2] = z1 + gridSize + 1;
				tris[trisIndex + 5] = z1 + gridSize + 2;
				trisIndex += 6;
				z1++;
			}
			// Skips the last vertex of each row, because a row has one more vertex than it has
			// cells.
			z1++;
		}
		data.triangles = tris.ToList();

		// The dig edits vertices in place through ref, so both height arrays are resynced
		// afterwards; a requested river or swamp always spawns water.
		if (water != WaterAmount.None) {
			DigRandomRiver(ref data, seed, water);
			hasWater = true;

			for (int i = 0; i < data.vertices.Count; i++) {
				heights[i] = data.vertices[i].y;
				rootHeights[i] = data.vertices[i].y;
			}
		}

		// Each point's index addresses the vertex list directly; an index beyond the vertex count
		// throws.
		if (points != null) {
			for (int i = 0; i < points.Length; i++) {
				var vert = data.vertices[points[i].index];
				vert.y = points[i].height;

				data.vertices[points[i].index] = vert;

				if (points[i].height <= waterActivationHeight) hasWater = true;

				heights[points[i].index] = data.vertices[points[i].index].y;
			}
		}

		// If no environment matches the type, this yields null and the material lookup below
		// throws.
		RandomEnvironmentData environment = environments.FirstOrDefault(n => n.type == type);

		GameObject plane = new GameObject("Terrain");
		plane.tag = "TerrainPlane";
		plane.transform.position = new Vector3(0, 0, 0);
		plane.transform.localScale = new Vector3(sizeScale, sizeScale, sizeScale);

		plane.AddComponent<MeshFilter>().sharedMesh = data.ToMesh();
		plane.AddComponent<MeshRenderer>().sharedMaterial = environment.terrainMaterial;
		plane.AddComponent<MeshCollider>();

		// Read after the mesh and scale are set, so the bounds cover the scaled world extent.
		currentTerrainBounds = plane.GetComponent<Renderer>().bounds;
		currentTerrain = plane;

		// CreateObjectsLegacy raycasts only against this layer to find ground heights.
		plane.layer = LayerMask.NameToLayer("TerrainPlane");

		plane.AddComponent<CustomTerrain>().SetOriginalHeights(heights.ToArray());
		plane.GetComponent<CustomTerrain>().SetRootHeights(rootHeights.ToArray());

		GameObject island = Instantiate(islandPrefab);
		island.transform.SetParent(plane.transform);

		//Scaling islands
		int objectAmountMultiplier = 1;

		switch (size) {
			case TerrainSize.Default:
				// The island's local position is the grid centre, gridSize*0.5 on x and z, sunk
				// below the surface.
				island.transform.localScale = new Vector3(gridSize * 10, gridSize * 10, gridSize * 10);
				island.transform.localPosition = new Vector3(gridSize * 0.5f, -42.32f, gridSize * 0.5f);
				break;
			case TerrainSize.Large:
				island.transform.localScale = new Vector3(0f, 0f, 0f);
				island.transform.localPosition = new Vector3(gridSize * 0.5f, -84.64f, gridSize * 0.5f);
				objectAmountMultiplier = 4;
				break;

		}

		if (hasWater) {
			GenerateWaterIfNonExists(plane, type);
		}

		// Collected once and shared by every placement pass, so obstacles spawned by these passes
		// are not included.
		EnvironmentObstacle[] obstacles = FindObjectsOfType<EnvironmentObstacle>();

		// Grass, rocks, trees and then others consume the seeded Random sequence in this order;
		// changing any count shifts all later placements.
		if (placeGrass) {
			CreateObjectsLegacy(gridSize, environment.grassAmount * objectAmountMultiplier, environment.overrideGrassMaterial, environment.grassObjects, height, obstacles, false, plane, false);
		}

		if (placeRocks) {
			CreateObjectsLegacy(gridSize, environment.stoneAmount * objectAmountMultiplier, environment.overrideStoneMaterial, environment.stoneObjects, height, obstacles, false, plane, true);
		}

		if (placeTrees) {
			CreateObjectsLegacy(gridSize, environment.treeAmount * objectAmountMultiplier, environment.overrideTreeMaterial, environment.treeObjects, height, obstacles, true, plane, true);
		}

		// Extra object sets are placed only when grass is enabled.
		if (environment.others != null && placeGrass == true) {
			for (int i = 0; i < environment.others.Length; i++) {
				CreateObjectsLegacy(gridSize, environment.others[i].amountToPlace, environment.others[i].overrideMaterial, environment.others[i].objectPrefabs, height, obstacles, environment.others[i].detectObstacles, plane, environment.others[i].addCollider);
			}
		}

		// The cloud helper reseeds with the same seed, so clouds do not depend on how many props
		// were drawn before.
		if (cloudAmount != CloudAmount.None) {
			CreateClouds(plane, seed, gridSize, gridSize, weather && environment.darkCloudMaterial != null, cloudAmount, environment);
		}

		// Lighting runs after currentTerrainBounds is set, because it positions the lights from
		// those bounds.
		SetupLighting(time);
		SetupWeather(weather, type);

		return plane;
	}

	/// <summary>
	/// Replaces any existing water: the old object is destroyed, and Unity defers that destruction
	/// to the end of the frame.
	/// </summary>
	public void GenerateWaterIfNonExists(GameObject terrainPlane, TerrainType type) {
		if (terrainPlane.GetComponentInChildren<LowPolyWaterScript>() != null) {
			Destroy(terrainPlane.GetComponentInChildren<LowPolyWaterScript>().gameObject);
		}

		RandomEnvironmentData environment = environments.FirstOrDefault(n => n.type == type);
		var water = Instantiate(waterPrefab_HQ, terrainPlane.transform);
		// The local position is multiplied by the plane's scale of 3 in world space.
		water.transform.localPosition = new Vector3(50, waterHeight, 50);

		AdjustWaterSettings(water.GetComponent<LowPolyWaterScript>());
	}

	/// <summary>
	/// Distortion is held at 0 while the water mesh is generated and restored to 1 after 0.1
	/// seconds; an exception at that point, for example if the water was destroyed in the meantime,
	/// is ignored.
	/// </summary>
	void AdjustWaterSettings(LowPolyWaterScript water) {
		water.enableReflection = Settings.waterReflections;
		water.receiveShadows = Settings.waterDepthEffect;

		water.material.SetFloat("_Distort", 0);
		water.Generate();

		this.SuperInvoke(() => {
			try {
				water.material.SetFloat("_Distort", 1);
			}
			catch { }
		}, 0.1f);
	}

	/// <summary>
	/// time is a 0–1 day fraction used to sample every curve and gradient; outside play mode
	/// nothing is changed.
	/// </summary>
	public void SetupLighting(float time) {
		if (!Application.isPlaying) {
			print("Didn't set up lighting because the player is not running");
			return;
		}

		currentTime = time;

		sun.color = sunGradient.Evaluate(time);
		sun.intensity = sunIntensityCurve.Evaluate(time);

		moon.intensity = moonIntensityCurve.Evaluate(time);

		RenderSettings.ambientIntensity = ambientIntensityCurve.Evaluate(time);
		dynamicSkybox.SetColor("_SkyTint", skyboxTintGradient.Evaluate(time));
		dynamicSkybox.SetFloat("_Exposure", skyboxExposureCurve.Evaluate(time));
		RenderSettings.skybox = dynamicSkybox;

		// The moon becomes the scene sun for times above 0.725 or below 0.275, near the horizon
		// crossings at 0.25 and 0.75.
		RenderSettings.sun = time > .725f || time < .275 ? moon : sun;

		// The sun circles in the XY plane at radius extents.z+500: time 0.25 gives angle 0
		// (horizon on +x), time 0.5 gives 90° (overhead), time 0.75 gives 180°.
		sun.transform.position = currentTerrainBounds.center + Quaternion.Euler(0, 0, time * 360 - 90) * ((currentTerrainBounds.extents.z + 500) * Vector3.right);
		// Pushes the light back along -Z so it looks at the terrain at an angle instead of
		// edge-on.
		sun.transform.position += Vector3.back * (currentTerrainBounds.extents.x + 200);
		sun.transform.LookAt(currentTerrainBounds.center);

		// The moon's offset changes at midday: time 0 gives 70° elevation and time 1 gives 110°,
		// keeping it high around midnight.
		moon.transform.position = currentTerrainBounds.center + Quaternion.Euler(0, 0, time * 360 - (time < 0.5f ? 290 : 250)) * ((currentTerrainBounds.extents.z + 500) * Vector3.right);
		moon.transform.position += Vector3.back * (currentTerrainBounds.extents.x + 200);
		moon.transform.LookAt(currentTerrainBounds.center);
		
		//Update to the global skybox colors anyways
		if (Camera.main.GetComponent<CameraImageEffects>() != null) {
			// value is 0 at noon and 1 at midnight; only the last tenth is passed on, e.g. time
			// 0.02 gives value 0.96 and a setting of 0.6.
			float value = Mathp.Abs(0.5f - time)*2;

			if(value > 0.9f) {
				Camera.main.GetComponent<CameraImageEffects>().AdjustSettings((value-0.9f) * 10f);
			}
			else {
				Camera.main.GetComponent<CameraImageEffects>().AdjustSettings(0);
			}
		}

		//Make sure haloes are off when intensity is zero
		Behaviour halo = (Behaviour)sun.GetComponent("Halo");
		if (sun.intensity < 0.05f) {
			halo.enabled = false;
		}
		else {
			halo.enabled = true;
		}

		halo = (Behaviour)moon.GetComponent("Halo");
		if (moon.intensity == 0) {
			halo.enabled = false;
		}
		else {
			halo.enabled = true;
		}
		
		//Update water cycling
		if (currentTerrain != null) {
			if (currentTerrain.GetComponentInChildren<LowPolyWaterScript>() != null) {
				currentTerrain.GetComponentInChildren<LowPolyWaterScript>().sun = RenderSettings.sun;
			}
		}
	}

	/// <summary>
	/// Weather is added only once, when none exists under the terrain; switching weather off
	/// destroys the existing instance.
	/// </summary>
	public void SetupWeather(bool weather, TerrainType type) {
		RandomEnvironmentData environment = environments.FirstOrDefault(n => n.type == type);

		if (currentTerrain != null) {
			if (weather) {
				//Add new weather
				if (currentTerrain.GetComponentInChildren<Weather>() == null && environment != null && environment.weatherPrefab != null) {
					GameObject weatherObject = Instantiate(environment.weatherPrefab, currentTerrain.transform, false);

					if (weatherObject.GetComponent<ParticleSystem>() != null) {
						// Advances the particles by 25 seconds before playing, so precipitation is
						// already spread out when the scene appears.
						weatherObject.GetComponent<ParticleSystem>().Simulate(25);
						weatherObject.GetComponent<ParticleSystem>().Play();
					}
				}
			}
			else if (currentTerrain.GetComponentInChildren<Weather>() != null) {
				//Remove weather
				Destroy(currentTerrain.GetComponentInChildren<Weather>().gameObject);
			}
		}

		//Screenspace overlay
		ScreenOverlay screenSpaceOverlay = Camera.main.GetComponent<ScreenOverlay>();

		if (screenSpaceOverlay == null) {
			screenSpaceOverlay = Camera.main.gameObject.AddComponent<ScreenOverlay>();
		}

		// The environment is dereferenced here without a null check, unlike the weather branch
		// above.
		bool enableOverlay = environment.drawScreenSpaceOverlay;

		// The overlay shows only when the environment enables it and either weather is on or the
		// environment allows it without weather.
		if(!weather && !environment.drawScreenSpaceOverlayWithoutWeather) {
			enableOverlay = false;
		}

		screenSpaceOverlay.enabled = enableOverlay;

		if (screenSpaceOverlay.enabled) {
			screenSpaceOverlay.texture = environment.screenSpaceOverlayTexture;
			screenSpaceOverlay.intensity = environment.screenSpaceOverlayIntensity;
			screenSpaceOverlay.blendMode = environment.blendMode;
		}
	}

	/// <summary>
	/// Assumes a square grid: the square root of the vertex count recovers the vertices per side,
	/// e.g. 10201 gives 101.
	/// </summary>
	public void DigRandomRiver(ref MeshData data, int seed, WaterAmount water) {
		int size = (int)Mathf.Sqrt(data.vertices.Count);

		if(water == WaterAmount.River) {
			AStar.Node[,] nodes = new AStar.Node[size,size];

			for(int i = 0; i < nodes.GetLength(0); i++) {
				for(int j = 0; j < nodes.GetLength(1); j++) {
					// Random costs from 0 to 199 make the A* route wander instead of running
					// straight.
					nodes[i, j] = new AStar.Node(i, j, Random.Range(0, 200));
				}
			}

			//Compute path
			AStar astar = new AStar(nodes);
			int x1 = 0;
			int x2 = size - 1;
			// The river always runs from the first to the last node column, starting and ending on
			// random rows.
			int y1 = Random.Range(0, size);
			int y2 = Random.Range(0, size);

			Vector2[] path = astar.GetPath2D(nodes[x1, y1], nodes[x2, y2]);

			for (int i = 0; i < path.Length; i++) {
				// Node i is compared with vertex x and node j with vertex z, so the path is
				// located by grid coordinates.
				Vector3 vert = data.vertices.FirstOrDefault(n => (int)n.x == (int)path[i].x && (int)n.z == (int)path[i].y);
				int index = data.vertices.IndexOf(vert);

				vert.y = -0.5f;
				data.vertices[index] = vert;

				//Dig surroundings
				for (int k = 0; k < data.vertices.Count; k++) {
					// The distance uses the already lowered vertex, so height counts: a neighbour
					// 2 units away at height 1 gives 4+2.25=6.25 and is dug, while one at height 2
					// gives 10.25 and is not.
					if ((vert - data.vertices[k]).sqrMagnitude < 8) {
						var vert2 = data.vertices[k];
						vert2.y = -0.5f;
						data.vertices[k] = vert2;
					}
				}
			}
		}
		else if(water == WaterAmount.Swamp) {
			for (int i = 0; i < data.vertices.Count; i++) {
				// Unlike the plains noise, the seed is added after scaling; points with noise
				// below 0.375 become swamp at -0.5.
				if (Mathp.Abs(Mathf.PerlinNoise(data.vertices[i].x * 0.0999f + seed, data.vertices[i].z * 0.0999f + seed)) < 0.375f) {
					var vert2 = data.vertices[i];
					vert2.y = -0.5f;
					data.vertices[i] = vert2;
				}
			}
		}
	}

	/// <summary>
	/// Attempts `amount` placements; skipped attempts are not retried, so amount is an upper bound.
	/// Instances are merged into combined meshes under the plane.
	/// </summary>
	void CreateObjectsLegacy(int size, int amount, Material overrideMaterial, RandomEnvironmentData.EnvironmentObject[] objects, TerrainHeightType heightType, EnvironmentObstacle[] obstacles, bool detectObstacles, GameObject plane, bool collider) {
		if (objects == null || objects.Length == 0) {
			return;
		}

		//CHANGE UP THE SIZE
		size = size * sizeScale;

		//SPAWN LOGIC
		List<GameObject> createdObjects = new List<GameObject>();

		for (int i = 0; i < amount; i++) {
			// Each ray starts at height 30, anywhere over the scaled terrain.
			Vector3 vec = new Vector3(Random.Range(0f, size), 30, Random.Range(0f, size));
			Vector3 srcVec = vec;

			srcVec.y = 0;

			RaycastHit hit;

			//Use raycasting
			if (Physics.Raycast(vec, Vector3.down, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("TerrainPlane"))) {
				// A missed ray keeps the point at ground level 0.
				srcVec = hit.point;

				if (hit.point.y < waterActivationHeight) {
					continue;
				}
			}

			if (detectObstacles && obstacles != null) {
				bool blocked = false;
				for (int j = 0; j < obstacles.Length; j++) {
					if (Vector3.Distance(srcVec, obstacles[j].transform.position) <= obstacles[j].range) {
						blocked = true;
						break;
					}
				}
				if (blocked) {
					continue;
				}
			}

			var obj = objects[Random.Range(0, objects.Length)];

			int attempts = 25;
			// Rerolls objects that fail their probability up to 25 times; after that the last pick
			// is used regardless.
			while (obj.useProbability && Random.value > obj.probability && attempts > 0) {
				obj = objects[Random.Range(0, objects.Length)];
				attempts--;
			}

			GameObject instance = Instantiate(obj.prefab);

			if (instance.GetComponent<Collider>() != null) {
				// Colliders are disabled on the instances; when requested, collision comes from
				// the merged colliders built at the end.
				instance.GetComponent<Collider>().enabled = false;
			}

			if (obj.placementType == RandomEnvironmentData.EnvironmentObject.PlacementType.OriginPlacement) {
				srcVec.y += obj.heightModifier;
			}
			else if (obj.placementType == RandomEnvironmentData.EnvironmentObject.PlacementType.BoundsPlacement) {
				// BoundsPlacement lifts the object by half its rendered height so its base rests
				// on the ground.
				Bounds bounds = instance.GetComponent<Renderer>().bounds;

				srcVec.y += bounds.extents.y;
				srcVec.y += obj.heightModifier;
			}

			instance.transform.position = srcVec;

			if (obj.randomScale) {
				// Random per-axis scale replaces the prefab's scale; a uniform factor then
				// multiplies whatever scale results.
				instance.transform.localScale = new Vector3(Random.Range(obj.minScale.x, obj.maxScale.x), Random.Range(obj.minScale.y, obj.maxScale.y), Random.Range(obj.minScale.z, obj.maxScale.z));
			}

			if (obj.randomUniformScale) {
				instance.transform.localScale *= Random.Range(obj.minUniformScale, obj.maxUniformScale);
			}

			if (obj.randomRotation) {
				Vector3 eulerAngles = instance.transform.rotation.eulerAngles;

				if (obj.rXRot) {
					eulerAngles.x = Random.value * 360.0f;
				}

				if (obj.rYRot) {
					eulerAngles.y = Random.value * 360.0f;
				}

				if (obj.rZRot) {
					eulerAngles.z = Random.value * 360.0f;
				}

				instance.transform.rotation = Quaternion.Euler(eulerAngles);
			}

			if (obj.alignToGround) {
				// Tilts the object's up axis onto the ground normal after any random rotation.
				instance.transform.rotation = Quaternion.FromToRotation(instance.transform.up, hit.normal) * instance.transform.rotation;
			}

			instance.transform.SetParent(plane.transform);
			createdObjects.Add(instance);
		}

		// The same instance list feeds both the render combine here and the collider combine
		// below.
		GameObject[] gameobjects = DynamicMeshCombiner.CombineObjectsComplex(createdObjects.ToArray(), plane, true, false, false, false, false);

		for (int i = 0; i < gameobjects.Length; i++) {
			gameobjects[i].layer = LayerMask.NameToLayer("EnvironmentObjects");

			if(overrideMaterial != null) {
				gameobjects[i].GetComponent<Renderer>().sharedMaterial = overrideMaterial;
			}
		}

		// Merged colliders are skipped in the custom battle editor.
		if (collider && !GameManager.IsCustomBattleEditor) {
			gameobjects = DynamicMeshCombiner.CombineMeshCollidersComplex(createdObjects.ToArray(), plane);

			for (int i = 0; i < gameobjects.Length; i++) {
				gameobjects[i].layer = LayerMask.NameToLayer("EnvironmentObjects");
			}
		}
	}

	/// <summary>
	/// Instead of instantiating prefabs, this variant feeds meshes, positions, scales and rotations
	/// into a DynamicMeshBuilder. It raycasts only on non-flat terrain and does not skip underwater
	/// points.
	/// </summary>
	void CreateObjects(int size, int amount, Material overrideMaterial, RandomEnvironmentData.EnvironmentObject[] objects, TerrainHeightType heightType, EnvironmentObstacle[] obstacles, bool detectObstacles, GameObject plane, bool collider) {
		if (objects == null || objects.Length == 0) {
			return;
		}

		//CHANGE UP THE SIZE
		size = size * sizeScale;

		//SPAWN LOGIC
		DynamicMeshBuilder builder = new DynamicMeshBuilder();

		List<GameObject> createdObjects = new List<GameObject>();

		for (int i = 0; i < amount; i++) {
			Vector3 vec = new Vector3(Random.Range(0f, size), 30, Random.Range(0f, size));
			Vector3 srcVec = vec;

			srcVec.y = 0;

			RaycastHit hit;

			//Use raycasting
			if (heightType != TerrainHeightType.Flat && Physics.Raycast(vec, Vector3.down, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("TerrainPlane"))) {
				srcVec = hit.point;
			}

			if (detectObstacles && obstacles != null) {
				bool blocked = false;
				for (int j = 0; j < obstacles.Length; j++) {
					if (Vector3.Distance(srcVec, obstacles[j].transform.position) <= obstacles[j].range) {
						blocked = true;
						break;
					}
				}
				if (blocked) {
					continue;
				}
			}

			var obj = objects[Random.Range(0, objects.Length)];

			if (obj.placementType == RandomEnvironmentData.EnvironmentObject.PlacementType.OriginPlacement) {
				srcVec.y += obj.heightModifier;
			}
			else if (obj.placementType == RandomEnvironmentData.EnvironmentObject.PlacementType.BoundsPlacement) {
				// Bounds are read from the prefab's renderer, not from a placed instance.
				Renderer renderer = obj.prefab.GetComponent<Renderer>();

				Bounds bounds = renderer.bounds;

				srcVec.y += bounds.extents.y;
				srcVec.y += obj.heightModifier;
			
			}


			Vector3 scale = obj.prefab.transform.localScale;

			if (obj.randomScale) {
				scale = new Vector3(Random.Range(obj.minScale.x, obj.maxScale.x), Random.Range(obj.minScale.y, obj.maxScale.y), Random.Range(obj.minScale.z, obj.maxScale.z));
			}

			if (obj.randomUniformScale) {
				scale *= Random.Range(obj.minUniformScale, obj.maxUniformScale);
			}

			Vector3 eulerAngles = obj.prefab.transform.localRotation.eulerAngles;

			if (obj.randomRotation) {
				if (obj.rXRot) {
					eulerAngles.x = Random.value * 360.0f;
				}

				if (obj.rYRot) {
					eulerAngles.y = Random.value * 360.0f;
				}

				if (obj.rZRot) {
					eulerAngles.z = Random.value * 360.0f;
				}
			}

			builder.AddMesh(srcVec, obj.prefab.GetComponent<MeshFilter>().sharedMesh, obj.prefab.GetComponent<MeshRenderer>().sharedMaterials,
				scale,
				eulerAngles
			);
		}

		List<GameObject> objs = builder.Result;
		for(int i = 0; i < objs.Count; i++) {
			// Builder results are reset to the origin before parenting; this assumes the vertices
			// are already in world positions.
			objs[i].transform.position = Vector3.zero;
			objs[i].transform.SetParent(plane.transform);
		}
	}

	/// <summary>
	/// Reseeds so clouds depend only on the seed, count and size, not on earlier draws.
	/// </summary>
	void CreateClouds(GameObject plane, int seed, int sizeX, int sizeZ, bool useDarkMaterial, CloudAmount amount, RandomEnvironmentData data) {
		Random.InitState(seed);

		int goalClouds = (int)amount;

		Vector3 bigCloudSizeScale = new Vector3(sizeScale, sizeScale, sizeScale);

		if(isCurrentLargeTerrain) {
			goalClouds *= 4;
		}

		if (isCurrentUltraTerrain) {
			goalClouds *= 6;
			bigCloudSizeScale.x *= 2.0f;
			bigCloudSizeScale.z *= 2.0f;
		}

		List<GameObject> createdClouds = new List<GameObject>();

		//Create clouds
		for (int i = 0; i < goalClouds; i++) {
			// Each cluster has 5 to 14 spheres, since the integer Range excludes its maximum.
			int bigCloudSize = UnityEngine.Random.Range(5, 15);
			float xPos = 0;
			float zPos = 0;

			// Clusters spread half a terrain beyond each edge: with gridSize 100 and scale 3, x
			// ranges from -150 to 450.
			xPos = UnityEngine.Random.Range(-sizeX * bigCloudSizeScale.x * 0.5f, sizeX * bigCloudSizeScale.x * 1.5f);
			zPos = UnityEngine.Random.Range(-sizeX * bigCloudSizeScale.x * 0.5f, sizeZ * bigCloudSizeScale.z * 1.5f);

			//On top
			Vector3 startPosition = new Vector3(xPos, UnityEngine.Random.Range(150f, 155f), zPos);

			for (int j = 0; j < bigCloudSize; j++) {
				var cloud = GameObject.CreatePrimitive(PrimitiveType.Sphere);
				cloud.transform.SetParent(plane.transform);
				// SetParent keeps the world transform, so under the 3× plane the local scale
				// starts at 1/3 and the world size ends up equal to the 5–10 factor, flattened to
				// 40–60% height below.
				cloud.transform.localScale *= UnityEngine.Random.Range(5f, 10f);
				cloud.transform.localScale = new Vector3(cloud.transform.localScale.x, cloud.transform.localScale.y * UnityEngine.Random.Range(0.4f, 0.6f), cloud.transform.localScale.z);

				if (!useDarkMaterial) {
					cloud.GetComponent<MeshRenderer>().sharedMaterial = data.cloudMaterial;
				}
				else {
					cloud.GetComponent<MeshRenderer>().sharedMaterial = data.darkCloudMaterial;
				}

				//Others
				if (j == 0) {
					cloud.transform.position = startPosition;
				}
				else {
					// Larger clusters spread wider: 10 spheres scatter within ±7.5 horizontally
					// and ±3 vertically.
					float dist = 0.75f * bigCloudSize;
					cloud.transform.position = startPosition + new Vector3(UnityEngine.Random.Range(-dist, dist), UnityEngine.Random.Range(-dist * 0.4f, dist * 0.4f), UnityEngine.Random.Range(-dist, dist));
				}

				createdClouds.Add(cloud);
			}
		}

		DynamicMeshCombiner.CombineObjects(createdClouds.ToArray(), plane, true, false, false, false, false);
	}

	/// <summary>
	/// Each wall found in Awake is switched off first and switched back on only if requested; walls
	/// that no longer exist are skipped.
	/// </summary>
	void TryUpdateWall(bool wall, bool largeWall, bool ultraWall) {
		if (this.wall != null) {
			this.wall.SetActive(false);

			if (wall) {
				this.wall.SetActive(true);
			}
		}

		if (this.largeWall != null) {
			this.largeWall.SetActive(false);

			if (largeWall) {
				this.largeWall.SetActive(true);
			}
		}

		if (this.ultraWall != null) {
			this.ultraWall.SetActive(false);

			if (ultraWall) {
				this.ultraWall.SetActive(true);
			}
		}
	}
}
