/*
 * Edits the behaviour settings of the units selected in the custom battle editor: type, attack
 * range, patrol repeat, skill and patrol waypoints. Every change is written to all selected units
 * at once. OnEnable builds the units list from the selection and loads the first unit into the
 * controls through UpdateVisualsFromUnit. If the units have mixed types, it shows an overlay
 * instead of loading them. The listeners added in Start write control changes back, and
 * showingUnit and the dontUpdateSkillSlider timer keep that loading from being copied onto other
 * units. Update moves a waypoint preview under the mouse until a click stores the point or Escape
 * cancels. DrawWaypoints rebuilds the scene markers from the first unit.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System;
using System.Xml.Serialization;

public class UnitBehaviourPanel : MonoBehaviour
{

    /// <summary>
    /// Its SelectedIndex is cast to BehaviourType and also indexes behaviourPanels and
    /// behaviourHeights, so the switch order, both arrays and the enum order must match.
    /// </summary>
    public ToggleButtonSwitch behaviourSwitch;
    /// <summary>
    /// Shown when the selected units do not all share one behaviour type; the merge button hides it
    /// again.
    /// </summary>
    public GameObject errorOverlay;
    public Button mergeButton;
    public Text descriptionText;

    /// <summary>
    /// SelectedIndex is cast straight to AttackRange, so the switch order must follow the enum
    /// order.
    /// </summary>
    public ToggleButtonSwitch attackRangeSwitch;

    public Slider skillSlider;

    /// <summary>
    /// Only the entry at the behaviour switch index is active; the others are hidden.
    /// </summary>
    public GameObject[] behaviourPanels;
    /// <summary>
    /// Target panel height for each behaviour switch index; Update reads the entry for the current
    /// index every frame.
    /// </summary>
    public float[] behaviourHeights;

    [Header("PatrolBehaviourPanel")]
    public Button[] wayPointButtons;
    /// <summary>
    /// Indexed with the same i as wayPointButtons in Start, so it must be at least as long.
    /// </summary>
    public Button[] wayPointDeleteButtons;
    /// <summary>
    /// Index 0 maps to repeat false; any other index maps to repeat true.
    /// </summary>
    public ToggleButtonSwitch movementSwitch;

    //MISC SETTINGS
    [Header("Other")]
    public Color blueUIColor;
    /// <summary>
    /// Used on waypoint buttons whose slot is empty, and on every button when the unit is not
    /// patrolling; blueUIColor marks filled slots.
    /// </summary>
    public Color greyUIColor;

    //PREFABS
    public GameObject wayPointPrefab;
    /// <summary>
    /// Waypoint slot that the next placement click fills; a waypoint button sets it.
    /// </summary>
    private int currentIndex = 0;

    /// <summary>
    /// Rebuilt on every OnEnable from the editor selection; every write in this class loops over
    /// it.
    /// </summary>
    private List<CustomBattleEditorUnit> units = new List<CustomBattleEditorUnit>();
    /// <summary>
    /// Markers spawned by DrawWaypoints. Each connecting line is parented to a marker, so
    /// destroying the markers also removes the lines.
    /// </summary>
    private List<GameObject> sceneWaypoints = new List<GameObject>();
    /// <summary>
    /// Preview instance that follows the mouse while a point is being placed. Once it is destroyed,
    /// Unity's null check reads it as null and placement stops.
    /// </summary>
    private GameObject currentWaypoint;
    private RectTransform rt;
    private bool isPlacingWaypoint = false;

    /// <summary>
    /// Read-only view of the placing flag; it is set on frames where the placement raycast hits.
    /// </summary>
    public bool IsPlacingWaypoint
    {
        get
        {
            return isPlacingWaypoint;
        }
    }

    void Start()
    {
        rt = gameObject.GetComponent<RectTransform>();

        //BEHAVIOUR
        behaviourSwitch.onValueChanged += () => {
            BehaviourSwitchChanged();
        };

        // OnEnable runs before Start in Unity, so units may already hold the selection here. This
        // call then writes the switch's current type into each of them.
        BehaviourSwitchChanged();

        for (int i = 0; i < wayPointButtons.Length; i++)
        {
            // Copy of i so that each closure captures its own slot; the loop variable itself is
            // shared by all iterations.
            int index = i;
            wayPointButtons[i].onClick.AddListener(delegate
            {
                currentIndex = index;
                // A click while a preview already exists only changes the target slot and reuses
                // the preview.
                if (currentWaypoint == null)
                {
                    currentWaypoint = Instantiate(wayPointPrefab);
                }
            });

            wayPointDeleteButtons[i].onClick.AddListener(delegate
            {
                DeleteWaypoint(index);
            });
        }

        mergeButton.onClick.AddListener(delegate
        {
            // Counts the units of each type and picks the most common type. Only a strictly larger
            // count replaces the current pick, so ties go to the lower index. For example, counts
            // Default 2, Guard 2, Patrol 1 give Default.
            if (units.Count > 0)
            {
                var amounts = new int[]
                {
                    units.Where(n => n.behaviour.behaviourType == CustomBattleData.CustomBattleObject.UnitBehaviour.BehaviourType.Default).Count(),
                    units.Where(n => n.behaviour.behaviourType == CustomBattleData.CustomBattleObject.UnitBehaviour.BehaviourType.Guard).Count(),
                    units.Where(n => n.behaviour.behaviourType == CustomBattleData.CustomBattleObject.UnitBehaviour.BehaviourType.Patrol).Count(),
                };
                int indexOfMax = 0;
                for (int i = 1; i < amounts.Length; i++)
                {
                    if (amounts[i] > amounts[indexOfMax])
                    {
                        indexOfMax = i;
                    }
                }
                for (int i = 0; i < units.Count; i++)
                {
                    // The cast relies on the amounts order (Default, Guard, Patrol) matching the
                    // enum values 0, 1, 2.
                    units[i].behaviour.behaviourType = (CustomBattleData.CustomBattleObject.UnitBehaviour.BehaviourType)indexOfMax;
                }
                errorOverlay.gameObject.SetActive(false);
                // All units now share one type, so the first unit can stand for the whole
                // selection.
                UpdateVisualsFromUnit(units[0]);
            }
        });

        // While UpdateVisualsFromUnit shows the first unit, the switches write nothing back, so
        // the other selected units keep their own attack range and movement.
        attackRangeSwitch.onValueChanged += () =>
        {
            for (int i = 0; !showingUnit && i < units.Count; i++)
            {
                units[i].behaviour.attackRange = (CustomBattleData.CustomBattleObject.UnitBehaviour.AttackRange)attackRangeSwitch.SelectedIndex;
            }
        };

        movementSwitch.onValueChanged += () =>
        {
            for (int i = 0; !showingUnit && i < units.Count; i++)
            {
                // DrawWaypoints follows repeat, adding or dropping the closing line from the last
                // marker back to the first.
                units[i].behaviour.repeat = movementSwitch.SelectedIndex == 0 ? false : true;
            }
            DrawWaypoints();
        };

        skillSlider.onValueChanged.AddListener((float a) =>
        {
            // While the timer is positive, slider changes are not written, including user drags in
            // that window.
            if (dontUpdateSkillSlider <= 0f)
            {
                for (int i = 0; i < units.Count; i++)
                {
                    units[i].behaviour.skill = skillSlider.value;
                }
            }
        });
    }

    /// <summary>
    /// Seconds left during which skill slider changes are ignored; UpdateVisualsFromUnit sets it
    /// and Update counts it down.
    /// </summary>
    private float dontUpdateSkillSlider = 0f;

    /// <summary>
    /// True while UpdateVisualsFromUnit sets the attack range and movement switches.
    /// </summary>
    private bool showingUnit = false;

    private void Update()
    {
        float height = behaviourHeights[behaviourSwitch.SelectedIndex];
        // The panel height is driven toward the height of the active sub-panel, with a step scaled
        // by Time.deltaTime * 10.
        rt.sizeDelta = new Vector2(rt.sizeDelta.x, Mathp.Lerp(rt.sizeDelta.y, height, Time.deltaTime * 10f));

        if (dontUpdateSkillSlider > 0f)
        {
            dontUpdateSkillSlider -= Time.deltaTime;
        }

        if (currentWaypoint != null)
        {
            RaycastHit hit;
            // Ray from the main camera through the mouse, up to 100 units long, hitting only the
            // TerrainPlane and PlacementLayer layers. On a miss, the preview stays where it was.
            if(Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, 100f, LayerMask.GetMask(new string[] { "TerrainPlane", "PlacementLayer" })))
            {
                isPlacingWaypoint = true;
                currentWaypoint.transform.position = hit.point;
                // Destroy takes effect at the end of the frame, and the stored point comes from
                // this frame's hit.
                if (Input.GetKeyDown(KeyCode.Mouse0))
                {
                    Destroy(currentWaypoint);
                    SetWaypoint(currentIndex, hit.point);
                }
            }

            // Escape drops the preview without storing a point; the flag is cleared through
            // SuperInvoke with a delay of 0.05f.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Destroy(currentWaypoint);
                this.SuperInvoke(delegate
                {
                    isPlacingWaypoint = false;
                }, 0.05f);
            }
        }

        // Any left-button release clears the flag the same way, including the release that follows
        // a placement click.
        if (Input.GetKeyUp(KeyCode.Mouse0))
        {
            this.SuperInvoke(delegate
            {
                isPlacingWaypoint = false;
            }, 0.05f);
        }
    }

    private void OnEnable()
    {
        // With no editor or no selection, the panel turns itself off before reading anything.
        if (CustomBattleEditor.Instance == null || CustomBattleEditor.Instance.SelectedUnits.Count == 0)
        {
            behaviourSwitch.dontAutoSet = true;
            attackRangeSwitch.dontAutoSet = true;
            movementSwitch.dontAutoSet = true;
            gameObject.SetActive(false);
            return;
        }

        //Clean up selection
        units.Clear();
        CustomBattleEditor.Instance.SelectedUnits.ForEach(delegate (GameObject n)
        {
            units.Add(n.GetComponent<CustomBattleEditorUnit>());
        });
        // Walks backwards so that RemoveAt does not shift entries that have not been checked yet.
        for (int i = units.Count - 1; i >= 0; i--)
        {
            // Drops objects, entries with unit type None and entries with id -1, so only real
            // units are edited.
            if (units[i].isObject || units[i].unitType == Unit.UnitType.None || units[i].id == -1)
            {
                units.RemoveAt(i);
            }
            else if (units[i].behaviour == null)
            {
                //If unit has no behaviour created and it was selected, create a new one
                units[i].behaviour = new CustomBattleData.CustomBattleObject.UnitBehaviour();
            }
        }
        // If filtering left nothing, the panel hides itself.
        if (units.Count == 0)
        {
            gameObject.SetActive(false);
            return;
        }

        // With mixed types, the controls are not loaded and keep their previous values until the
        // merge button is used.
        if (units.Count > 0 && !units.All(n => n.behaviour.behaviourType == units[0].behaviour.behaviourType))
        {
            errorOverlay.SetActive(true);
        }
        else
        {
            errorOverlay.SetActive(false);
            UpdateVisualsFromUnit(units[0]);
        }
    }

    /// <summary>
    /// Updates the description, activates the matching sub-panel and writes the chosen type to
    /// every unit. An index outside 0 to 2 leaves the text unchanged and no sub-panel active.
    /// </summary>
    private void BehaviourSwitchChanged()
    {
        if (behaviourSwitch.SelectedIndex == 0)
        {
            descriptionText.text = "Default mode\nUnits will move slower towards far targets if they are allowed to. They will attack units in the selected attack range.";
        }
        else if (behaviourSwitch.SelectedIndex == 1)
        {
            descriptionText.text = "Guard mode\nUnits will stay at their position. They will attack units in the selected attack range.";
        }
        else if (behaviourSwitch.SelectedIndex == 2)
        {
            descriptionText.text = "Patrol mode\nUnits will patrol between their waypoints. They will attack units in the selected attack range.";
        }
        for (int i = 0; i < behaviourPanels.Length; i++)
        {
            if (i == behaviourSwitch.SelectedIndex)
            {
                behaviourPanels[i].SetActive(true);
            }
            else
            {
                behaviourPanels[i].SetActive(false);
            }
        }

        for (int i = 0; i < units.Count; i++)
        {
            units[i].behaviour.behaviourType = (CustomBattleData.CustomBattleObject.UnitBehaviour.BehaviourType)behaviourSwitch.SelectedIndex;
            if (units[i].behaviour.behaviourType == CustomBattleData.CustomBattleObject.UnitBehaviour.BehaviourType.Patrol)
            {
                // Patrol arrays are created lazily with 10 slots. Vector3.zero marks an empty
                // slot, and each DrawWaypoints call rebuilds everything, so repeated calls give
                // the same result.
                if (units[i].behaviour.wayPoints == null) units[i].behaviour.wayPoints = new Vector3[10];
                DrawWaypoints();
            }
        }
    }

    private void UpdateVisualsFromUnit(CustomBattleEditorUnit unit)
    {
        // Set before the slider is moved, so the first unit's skill is not copied onto the other
        // selected units.
        dontUpdateSkillSlider = 0.1f;
        
        // Setting SelectedIndex can raise onValueChanged. The behaviour type is the same on all
        // units here; the attack range and movement are not written back while showingUnit is set.
        behaviourSwitch.SelectedIndex = (int)unit.behaviour.behaviourType; 
        showingUnit = true;
        attackRangeSwitch.SelectedIndex = (int)unit.behaviour.attackRange;
        movementSwitch.SelectedIndex = !unit.behaviour.repeat ? 0 : 1;
        showingUnit = false;
        skillSlider.value = unit.behaviour.skill;

        DrawWaypointUI(unit);
    }

    /// <summary>
    /// Reads wayPoints[i] for each button, so a patrolling unit's array must exist and be at least
    /// as long as wayPointButtons.
    /// </summary>
    private void DrawWaypointUI(CustomBattleEditorUnit unit)
    {
        if (unit.behaviour.behaviourType == CustomBattleData.CustomBattleObject.UnitBehaviour.BehaviourType.Patrol)
        {
            for (int i = 0; i < wayPointButtons.Length; i++)
            {
                // A slot counts as filled when it is any point other than Vector3.zero.
                if (unit.behaviour.wayPoints[i] != Vector3.zero)
                {
                    wayPointButtons[i].targetGraphic.color = blueUIColor;
                }
                else
                {
                    wayPointButtons[i].targetGraphic.color = greyUIColor;
                }
            }

            DrawWaypoints();
        }
        else
        {
            for (int i = 0; i < wayPointButtons.Length; i++)
            {
                wayPointButtons[i].targetGraphic.color = greyUIColor;
            }
        }
    }

    /// <summary>
    /// Clears the slot on every unit, creating arrays if needed, then redraws the buttons and
    /// markers from units[0], so units must not be empty.
    /// </summary>
    private void DeleteWaypoint(int index)
    {
        for (int i = 0; i < units.Count; i++)
        {
            if (units[i].behaviour.wayPoints == null) units[i].behaviour.wayPoints = new Vector3[10];
            units[i].behaviour.wayPoints[index] = Vector3.zero;
        }
        DrawWaypointUI(units[0]);
    }

    /// <summary>
    /// Writes the same point into the slot of every unit. For example, slot 3 with a hit at (5,0,2)
    /// sets wayPoints[3] to (5,0,2) on each selected unit.
    /// </summary>
    private void SetWaypoint(int index, Vector3 pos)
    {
        for (int i = 0; i < units.Count; i++)
        {
            if (units[i].behaviour.wayPoints == null) units[i].behaviour.wayPoints = new Vector3[10];
            units[i].behaviour.wayPoints[index] = pos;
        }
        DrawWaypointUI(units[0]);
    }

    /// <summary>
    /// Spawns markers in slot order, skipping empty slots. For example, filled slots 0, 2 and 5
    /// give markers A, B and C with lines A-B and B-C, plus C-A when repeat is set.
    /// </summary>
    private void DrawWaypoints()
    {
        //Delete old waypoints
        for (int i = 0; i < sceneWaypoints.Count; i++)
        {
            Destroy(sceneWaypoints[i]);
        }
        sceneWaypoints.Clear();

        // Only the first unit's path is drawn. After SetWaypoint or DeleteWaypoint, all units hold
        // the same slots. A unit that never patrolled has no waypoints.
        if (units.Count > 0 && units[0].behaviour.wayPoints != null)
        {
            //Spawn new waypoints
            for (int i = 0; i < units[0].behaviour.wayPoints.Length; i++)
            {
                if (units[0].behaviour.wayPoints[i] != Vector3.zero)
                {
                    GameObject g = Instantiate(wayPointPrefab, units[0].behaviour.wayPoints[i], Quaternion.identity);
                    sceneWaypoints.Add(g);
                }
            }

            //Connect them
            for (int i = 0; i < sceneWaypoints.Count - 1; i++)
            {
                // One line per pair of neighbouring markers, parented to the earlier marker so it
                // is removed with it.
                GameObject g = new GameObject("Line");
                LineRenderer l = g.AddComponent<LineRenderer>();
                l.useWorldSpace = true;
                l.startWidth = 0.3f;
                l.endWidth = 0.3f;

                l.SetPositions(new Vector3[] { sceneWaypoints[i].transform.position, sceneWaypoints[i + 1].transform.position });

                // Takes its material from the first marker, so the waypoint prefab must carry a
                // Renderer.
                l.sharedMaterial = sceneWaypoints[0].GetComponent<Renderer>().sharedMaterial;
                l.transform.SetParent(sceneWaypoints[i].transform);
            }

            //try draw last point to first point if there are more than 2 waypoints
            if (sceneWaypoints.Count > 2 && units[0].behaviour.repeat)
            {
                GameObject g = new GameObject("Line");
                LineRenderer l = g.AddComponent<LineRenderer>();
                l.useWorldSpace = true;
                l.startWidth = 0.3f;
                l.endWidth = 0.3f;

                l.SetPositions(new Vector3[] { sceneWaypoints[0].transform.position, sceneWaypoints[sceneWaypoints.Count - 1].transform.position });

                l.sharedMaterial = sceneWaypoints[0].GetComponent<Renderer>().sharedMaterial;
                l.transform.SetParent(sceneWaypoints[0].transform);
            }
        }
    }

    /// <summary>
    /// Removes the preview and the markers when the panel hides, so none remain in the scene.
    /// </summary>
    private void OnDisable()
    {
        isPlacingWaypoint = false;
        if (currentWaypoint != null) Destroy(currentWaypoint);
        //Delete old waypoints
        for (int i = 0; i < sceneWaypoints.Count; i++)
        {
            Destroy(sceneWaypoints[i]);
        }
    }
}
