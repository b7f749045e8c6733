/*
 * A runtime terrain brush panel that edits the current terrain's shared mesh in place and either
 * commits the result or rolls it back. OnEnable snapshots every vertex height and hides the
 * terrain's children. Update then, each frame, picks the vertices under the cursor, draws a marker
 * on each and, while the left mouse is held off the UI, passes them to ModifyTerrain. Apply stores
 * the modified points and schedules a rebuild. Close restores the snapshot and removes water that
 * the snapshot never reached.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class EditTerrainPanel : MonoBehaviour {
    public ToggleButtonSwitch toolSwitch;
    public ToggleButtonSwitch shapeSwitch;

    public Slider radiusSlider;

    public Text heightSliderText;
    public Slider heightSlider;

    public Button applyButton;
    public Button closeButton;

    public Mesh nodeMesh;
    public Material nodeMaterial;

    RectTransform rt;
    /// <summary>
    /// One entry per mesh vertex, in vertex order, captured in OnEnable; null when the panel opened
    /// with no editor or terrain.
    /// </summary>
    float[] initHeights;

    void Start() {
        rt = gameObject.GetComponent<RectTransform>();

        closeButton.onClick.AddListener(() => {
            print("Close");

            //Revert terrain
            if (CustomBattleEditor.Instance.currentHeightPoints != null) {
                // Restores the snapshot heights here, while the other branch calls the no-argument
                // revert.
                CustomBattleEditor.Instance.currentTerrain.GetComponent<CustomTerrain>().RevertToOriginal(initHeights);
            } else {
                CustomBattleEditor.Instance.currentTerrain.GetComponent<CustomTerrain>().RevertToOriginal();
            }

            //Place children
            CustomBattleEditor.Instance.currentTerrain.GetComponent<CustomTerrain>().ShowChildren();

            //Destroy water if the original terrain had none below zero
            if (CustomBattleEditor.Instance.currentTerrain.GetComponentInChildren<LPWAsset.LowPolyWaterScript>() != null) {
                // The snapshot decides whether to keep water, because OnEnable may have generated
                // water that the terrain did not have before editing.
                bool hadWater = false;
                for (int i = 0; i < initHeights.Length; i++) {
                    if (initHeights[i] <= RandomEnvironmentGenerator.waterActivationHeight) {
                        hadWater = true;
                    }
                }

                if (!hadWater) {
                    Destroy(CustomBattleEditor.Instance.currentTerrain.GetComponentInChildren<LPWAsset.LowPolyWaterScript>().gameObject);
                }
            }

            //Close panel
            gameObject.SetActive(false);
        });

        applyButton.onClick.AddListener(() => {
            //Make terrain instance heightpoints
            CustomBattleEditor.Instance.currentHeightPoints = CustomBattleEditor.Instance.currentTerrain.GetComponent<CustomTerrain>().GetModifiedPoints();
            //Invoke rebuilding of terrain
            CustomBattleEditor.Instance.Invoke("RequestTerrainRebuild", 0.1f);

            CustomBattleEditor.Instance.Invoke("ReplaceAllUnits", 0.3f);

            //Close panel
            gameObject.SetActive(false);
        });

        toolSwitch.onValueChanged += () => {
            // Tool 3 digs holes; choosing it forces shape 2, the falloff shape in ModifyTerrain.
            if (toolSwitch.SelectedIndex == 3) {
                shapeSwitch.SelectedIndex = 2;
            }
        };
    }

    void OnEnable() {
        if (CustomBattleEditor.Instance == null || CustomBattleEditor.Instance.currentTerrain == null) {
            initHeights = null;
            return;
        }

        //Hide children
        CustomBattleEditor.Instance.currentTerrain.GetComponent<CustomTerrain>().HideChildren();

        //Store old height values
        Mesh m = CustomBattleEditor.Instance.currentTerrain.GetComponent<MeshFilter>().sharedMesh;
        Vector3[] verts = m.vertices;
        // The snapshot must be taken before any brushing, because ModifyTerrain writes straight
        // into this shared mesh.
        initHeights = new float[verts.Length];
        for (int i = 0; i < verts.Length; i++) {
            initHeights[i] = verts[i].y;
        }

        //Create water if there is no water
        CustomBattleEditor.Instance.environmentGenerator.GenerateWaterIfNonExists(CustomBattleEditor.Instance.currentTerrain, CustomBattleEditor.Instance.terrainBiomeDropdown.GetEnumValue<TerrainType>());
    }

    void Update() {
        // The panel grows to 300 units tall for the exact-height tool to make room for the height
        // slider. The height eases toward that target at a rate of ten times the frame time.
        float reqHeight = toolSwitch.SelectedIndex == 2 ? 300f : 240f;

        if (toolSwitch.SelectedIndex == 2) {
            if (!heightSlider.gameObject.activeInHierarchy) {
                heightSlider.gameObject.SetActive(true);
                heightSliderText.gameObject.SetActive(true);
            }
        } else {
            if (heightSlider.gameObject.activeInHierarchy) {
                heightSlider.gameObject.SetActive(false);
                heightSliderText.gameObject.SetActive(false);
            }
        }

        rt.sizeDelta = new Vector2(rt.sizeDelta.x, Mathp.Lerp(rt.sizeDelta.y, reqHeight, Time.deltaTime * 10f));

        // With no terrain, as in OnEnable, there is nothing to brush.
        GameObject terrain = CustomBattleEditor.Instance.currentTerrain;
        if (terrain == null) return;
        Mesh mesh = terrain.GetComponent<MeshFilter>().sharedMesh;

        Vector3 pos = terrain.transform.position;
        Quaternion rot = terrain.transform.rotation;
        Vector3 scale = terrain.transform.localScale;
        Vector3 nodeScale = new Vector3(0.3f, 0.3f, 0.3f);

        Vector3[] verts = mesh.vertices;

        Vector3 currentPos = Camera.main.transform.position;
        // If the ray misses the TerrainPlane layer, the brush centre falls back to the camera
        // position flattened to y = 0.
        currentPos.y = 0f;

        RaycastHit planeHit;
        if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out planeHit, float.PositiveInfinity, LayerMask.GetMask("TerrainPlane"))) {
            currentPos = planeHit.point;
        }
        List<int> indexList = new List<int>();

        for (int i = 0; i < verts.Length; i++) {
            // Vertices are brought into scaled space using only scale.x, so the brush test matches
            // the hit point. This copy is never written back.
            verts[i] *= scale.x;

            if (shapeSwitch.SelectedIndex == 0) {
                // Shape 0 is a square whose half-side is the square root of the slider value. A
                // value of 4 selects vertices within 2 units on both x and z.
                float r = Mathf.Sqrt(radiusSlider.value);
                if (Mathp.Abs((currentPos - verts[i]).x) > r || Mathp.Abs((currentPos - verts[i]).z) > r) continue;
            } else {
                // Other shapes compare FlatSquareDistance directly against the raw slider value.
                if (Mathp.FlatSquareDistance(currentPos, verts[i]) > radiusSlider.value) continue;
            }

            indexList.Add(i);

            if (SystemInfo.supportsInstancing) {
                // Each selected vertex gets a small marker drawn for this frame only, so the
                // markers follow the brush without creating objects.
                Graphics.DrawMeshInstanced(nodeMesh, 0, nodeMaterial, new Matrix4x4[] { Matrix4x4.TRS(pos + verts[i], rot, nodeScale) });
            } else {
                Graphics.DrawMesh(nodeMesh, pos + verts[i], rot, nodeMaterial, 0);
            }
        }

        if (Input.GetKey(KeyCode.Mouse0) && !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject()) {
            ModifyTerrain(indexList, terrain.GetComponent<MeshFilter>(), mesh, currentPos, scale.x);
        }
    }

    void ModifyTerrain(List<int> indexList, MeshFilter meshFilter, Mesh m, Vector3 midPoint, float terrainScale) {
        Vector3[] verts = m.vertices;
        // Scaling by frame time gives the same rate at any frame rate: 2 units per second before
        // shape falloff.
        float multiplier = Time.deltaTime * 2f;

        for (int i = 0; i < indexList.Count; i++) {
            float value = multiplier;
            float minValue = 0f;

            if (shapeSwitch.SelectedIndex == 2) {
                // Vertices here are unscaled, so they are scaled to match midPoint. The weight is
                // sqrt(2·radius) minus distance: with a slider value of 8 and a vertex 1 unit
                // away, value = multiplier × 3.
                value *= Mathf.Sqrt(radiusSlider.value * 2f) - Mathp.FlatDistance(midPoint, verts[indexList[i]] * terrainScale);
                if (toolSwitch.SelectedIndex != 3) {
                    // Non-dig tools damp the falloff and floor it at zero. Dig keeps negative
                    // weights, which raise vertices beyond the falloff edge.
                    value *= 0.2f;
                    if (value < 0f) value = 0f;
                }
            }

            if (toolSwitch.SelectedIndex == 0) { //UP
                verts[indexList[i]] += new Vector3(0f, value, 0f);
            } else if (toolSwitch.SelectedIndex == 1) { //DOWN
                verts[indexList[i]] += new Vector3(0f, -value, 0f);
            } else if (toolSwitch.SelectedIndex == 2) { //EXACT
                // Eases toward the height slider, at twice the brush rate.
                verts[indexList[i]].y = Mathp.Lerp(verts[indexList[i]].y, heightSlider.value, value * 2f);
            } else if (toolSwitch.SelectedIndex == 3) { //DIG HOLES

                verts[indexList[i]] += new Vector3(0f, -value, 0f);

                // Only digging may go below 0, and only down to -0.5.
                minValue = -0.5f;
            } else if (toolSwitch.SelectedIndex == 4) {
                // The average is recomputed per vertex and includes vertices already smoothed
                // earlier in this loop.
                verts[indexList[i]].y = Mathp.Lerp(verts[indexList[i]].y, indexList.Average(n => verts[n].y), value);
            }

            // Every tool's result is kept within [minValue, 7.5].
            verts[indexList[i]].y = Mathp.Clamp(verts[indexList[i]].y, minValue, 7.5f);
        }

        m.vertices = verts;
        meshFilter.sharedMesh = m;
    }

    float GetAverageFromNeighbourVerts(Vector3[] verts, int index) {
        return 0f;
    }
}
