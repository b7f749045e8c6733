/*
 * Shows equipment one piece at a time in a viewer. It loads the equipment database, sorts it by
 * type and uses Index to step through it with wrap-around. Each change of Index destroys the shown
 * model and spawns the new prefab in a pose chosen by its type. It then points the main camera at
 * the prefab's combined bounds and rebuilds a stats panel of text rows, tag boxes and progress
 * bars. DrawStats sets a target panel height, and Update eases the panel toward it each frame
 * while a held left mouse button spins the model.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;


public class Arsenal : MonoBehaviour
{
	[HideInInspector]
	public GameObject currentObject;
	private EquipmentDatabase.ED_Object[] allObjects;
	private int index;
	public Transform objectPanel;
	public Text nameText, descriptionText;
	public Color tagColor, progressBackgroundColor, progressFillColor;
	public Text amountText;
	public Button previousButton, nextButton;
	/// <summary>
	/// Wraps any value above the last index to 0 and any negative value to the last. With 5
	/// objects, 5 becomes 0 and -1 becomes 4. Every set also refreshes the counter (for example
	/// "1/5") and respawns the shown object.
	/// </summary>
	public int Index
	{
		get
		{
			return index;
		}
		set
		{
			index = value;
			if(index > allObjects.Length - 1)
			{
				index = 0;
			}
			if(index < 0)
			{
				index = allObjects.Length - 1;
			}
			amountText.text = (index + 1) + "/" + allObjects.Length;
			UpdateCurrentObject();
		}
	}
	public Button allObjectsButton;
	RectTransform objectPanelRt;
    void Start()
    {
        // Sorting descending on booleans puts matching entries first, so the order is primary
        // weapons, secondary, support, shield, chest plate, helmet, then every other type. LINQ
        // ordering is stable, so entries of one type keep their database order.
        allObjects = Resources.Load<EquipmentDatabase>("CustomAssets/EquipmentDatabase").objects
		.OrderByDescending(n => n.type == EquipmentDatabase.EquipmentType.PrimaryWeapon)
		.ThenByDescending(n => n.type == EquipmentDatabase.EquipmentType.SecondaryWeapon)
		.ThenByDescending(n => n.type == EquipmentDatabase.EquipmentType.Support)
		.ThenByDescending(n => n.type == EquipmentDatabase.EquipmentType.Shield)
		.ThenByDescending(n => n.type == EquipmentDatabase.EquipmentType.ChestPlate)
		.ThenByDescending(n => n.type == EquipmentDatabase.EquipmentType.Helmet).ToArray();
		// Must run after allObjects is filled and needs amountText assigned, because the setter
		// reads both and spawns the first object.
		Index = 0;
		objectPanelRt = objectPanel.GetComponent<RectTransform>();
		previousButton.onClick.AddListener(() => 
		{
			Index--;
		});
		nextButton.onClick.AddListener(() => 
		{
			Index++;
		});

    }
	
	/// <summary>
	/// Set by DrawStats to the absolute y of the last laid-out row. Update moves the panel height
	/// toward it.
	/// </summary>
	float targetHeight;
	float mouseDeltaX;
    // Update is called once per frame
    void Update()
    {
        // Dragging with the left mouse button spins the model about the vertical axis through its
        // renderer's bounds centre. The horizontal mouse delta is negated.
        if(Input.GetKey(KeyCode.Mouse0) &&  currentObject != null)
		{
			mouseDeltaX = -Input.GetAxis("Mouse X");
			currentObject.transform.RotateAround(currentObject.GetComponent<Renderer>().bounds.center, new Vector3(0, 1, 0), mouseDeltaX * Time.deltaTime * 100);
		}
		// Each frame closes a share of the gap equal to deltaTime*10, so the panel height eases
		// toward the target and does not jump.
		objectPanelRt.sizeDelta = new Vector2(objectPanelRt.sizeDelta.x, Mathf.Lerp(objectPanelRt.sizeDelta.y, targetHeight, Time.deltaTime * 10));

    }
	/// <summary>
	/// The base pose is (-90, -15, 0). Shields use yaw 135, and chest and arm plates add their
	/// Armor.defaultRotation.y minus 90. Weapons with defaultRotation.z of 180, or whose prefab
	/// name contains "bow" or "blow", are turned a further 180 degrees.
	/// </summary>
	void UpdateCurrentObject()
	{
		if(currentObject != null)
		{
			Destroy(currentObject);
		}
		Quaternion q = Quaternion.Euler(-90, -15, 0);
		if(allObjects[index].type == EquipmentDatabase.EquipmentType.Shield)
		{
			q = Quaternion.Euler(-90, 135, 0);
		}
		if(allObjects[index].type == EquipmentDatabase.EquipmentType.ChestPlate || allObjects[index].type == EquipmentDatabase.EquipmentType.ArmPlate)
		{
			q = Quaternion.Euler(-90, -15 + allObjects[index].prefab.GetComponent<Armor>().defaultRotation.y - 90, 0);
		}
		if(allObjects[index].prefab.GetComponent<Weapon>() != null)
		{
			if(allObjects[index].prefab.GetComponent<Weapon>().defaultRotation.z == 180 || allObjects[index].prefab.name.ToLower().Contains("bow") || allObjects[index].prefab.name.ToLower().Contains("blow"))
			{
				q = Quaternion.Euler(q.eulerAngles + new Vector3(0, 180, 0));
			}
		}
		// Weapon and Armor behaviours are disabled on the copy, so only the model is shown in the
		// viewer.
		currentObject = Instantiate(allObjects[index].prefab, new Vector3(0, 0, 0), q);
		if(currentObject.GetComponent<Weapon>() != null)
		{
			currentObject.GetComponent<Weapon>().enabled = false;
		}
		if(currentObject.GetComponent<Armor>() != null)
		{
			currentObject.GetComponent<Armor>().enabled = false;
		}
		// Merges the root renderer's bounds with every child renderer's. The camera then sits at
		// an offset of (3, 2, 0) from the centre and looks at it.
		Bounds b = currentObject.GetComponent<Renderer>().bounds;
		Renderer[] renderers = currentObject.GetComponentsInChildren<Renderer>();
		foreach(Renderer r in renderers)
		{
			b.Encapsulate(r.bounds);
		}
		Camera.main.transform.position = b.center + new Vector3(3, 2, 0);
		Camera.main.transform.LookAt(b.center);
		DrawObjectStats(allObjects[index]);

	}
	/// <summary>
	/// Each stat is a tuple of a label and a value. A Vector2 (value, maximum) is drawn as a
	/// progress bar and a string[] as tags. Ancient weapons show damage out of 150. Modern weapons
	/// show damage times bulletAmount (when above 1) out of 250, and rpm out of 1200. Any other
	/// item passes an empty array, which clears the old rows.
	/// </summary>
	void DrawObjectStats(EquipmentDatabase.ED_Object o)
	{
		nameText.text = o.name;
		descriptionText.text = o.description == string.Empty ? "<i>NO DESCRIPTION</i>" : "<i>" + o.description + "</i>";
		if(o.prefab.GetComponent<AncientWeapon>() != null)
		{
			AncientWeapon a = o.prefab.GetComponent<AncientWeapon>();
			DrawStats(new Tuple<string, object>[]
			{
				new Tuple<string, object>("Damage", new Vector2(a.damage, 150)),
				new Tuple<string, object>("Tags", new string[]{a.cutBodyParts ? "Sharp" : "Blunt", a.allowShield ? "Allow Shield" : "Forbit Shield"}),
			});
		}
		else if(o.prefab.GetComponent<ModernWeapon>() != null)
		{
			ModernWeapon w = o.prefab.GetComponent<ModernWeapon>();
			List<string> firemodes = new List<string>();
			foreach(ModernWeapon.Firemode mode in w.supportedFireModes)
			{
				firemodes.Add(mode.ToString());
			}
			DrawStats(new Tuple<string, object>[]
			{
				new Tuple<string, object>("Damage", new Vector2(w.damage * (w.bulletAmount > 1 ? w.bulletAmount : 1), 250)),
				new Tuple<string, object>("Rpm", new Vector2(w.rpm, 1200)),
				new Tuple<string, object>("Rounds", new string[]{w.magazineCapacity.ToString()}),
				new Tuple<string, object>("Caliber", new string[]{CaliberToString(w.caliber)}),
				new Tuple<string, object>("Firemodes", firemodes.ToArray()),
			});
		}
		else
		{
			DrawStats(new Tuple<string, object>[]{
				
			});
		}
	}
	/// <summary>
	/// Maps each caliber to a display label, and both "Other" calibers give "Other". An unlisted
	/// value prints a notice and also gives "Other".
	/// </summary>
	public static string CaliberToString(ModernWeapon.Caliber c)
	{
		switch (c) 
        {
            case ModernWeapon.Caliber._556mm:
                return "5.56mm";
            case ModernWeapon.Caliber._762mm:
                return "7.62mm";
            case ModernWeapon.Caliber._127mm:
                return "12.7mm";
            case ModernWeapon.Caliber._9mm:
                return "9mm";
            case ModernWeapon.Caliber._Gauge12:
                return "Gauge 12";
            case ModernWeapon.Caliber._BowArrow:
                return "Arrow";
            case ModernWeapon.Caliber._CrossbowBolt:
                return "Bolt";
            case ModernWeapon.Caliber._Other_Sharp:
                return "Other";
            case ModernWeapon.Caliber._Other_Blunt:
                return "Other";
            case ModernWeapon.Caliber._45ACP:
                return ".45 ACP";
            case ModernWeapon.Caliber._460mm:
                return "4.60mm";
            case ModernWeapon.Caliber._44Magnum:
                return ".44 Magnum";
            case ModernWeapon.Caliber._RPG:
                return "RPG";
            default:
                print("Switch label missing!");
                return "Other";
        }
	}
	/// <summary>
	/// Removes every panel child except the name and description texts. It then lays rows downward
	/// from y = -280, each 30 high plus a 2 gap. Tags start at x 150 and a bar sits at x 150 with
	/// its value label at 375.
	/// </summary>
	void DrawStats(Tuple<string, object>[] data)
	{
		// Unity's Destroy takes effect at the end of the frame, so childCount and the indices stay
		// stable during this loop.
		for(int i = 0; i < objectPanel.childCount; i++)
		{
			if(objectPanel.GetChild(i).gameObject != nameText.gameObject && objectPanel.GetChild(i).gameObject != descriptionText.gameObject)
			{
				Destroy(objectPanel.GetChild(i).gameObject);
			}
		}
		float y = -280;
		for(int i = 0; i < data.Length; i++)
		{
			GameObject go = new GameObject("StatText");
			RectTransform rt = go.AddComponent<RectTransform>();
			rt.SetParent(objectPanel);
			rt.localScale = new Vector3(1, 1, 1);
			rt.anchorMin = new Vector2(0, 1);
			rt.anchorMax = new Vector2(0, 1);
			rt.sizeDelta = new Vector2(150, 30);
			rt.anchoredPosition = new Vector2(rt.sizeDelta.x * 0.5f, y - rt.sizeDelta.y * 0.5f);
			y -= rt.sizeDelta.y + 2;
			Text text = go.AddComponent<Text>();
			text.fontSize = 21;
			text.font = nameText.font;
			text.text = data[i].item1;
			text.alignment = TextAnchor.MiddleLeft;
			// Only an exact string[] gets tags. An empty array shows a single "None" tag.
			if(data[i].item2.GetType() == typeof(string[]))
			{
				string[] tags = (string[])data[i].item2; 
				if(tags.Length == 0)
				{
					tags = new string[]{"None"};
				}
				float tx = 150;
				for(int j = 0; j < tags.Length; j++)
				{
					// A tag box is 15 units wide per character.
					float w = tags[j].Length * 15;
					//Draw tag
					go = new GameObject("Tag");
					rt = go.AddComponent<RectTransform>();
					rt.SetParent(objectPanel);
					rt.localScale = new Vector3(1, 1, 1);
					rt.anchorMin = new Vector2(0, 1);
					rt.anchorMax = new Vector2(0, 1);
					rt.sizeDelta = new Vector2(w, 30);
					// Wraps to a new line when the right edge would pass 400. For example, "Sharp"
					// (75 wide) moves tx from 150 to 227. "Allow Shield" (180 wide) would end at
					// 407, so it starts again at 150, 32 lower.
					if(tx + w > 350 + 50)
					{
						tx = 150;
						y -= 32;
					}
					rt.anchoredPosition = new Vector2(tx + w * 0.5f + 2, y + rt.sizeDelta.y * 0.5f + 2);
					tx += w + 2;
					Image image = go.AddComponent<Image>();
					image.color = tagColor;
					//Draw text
					go = new GameObject("Text");
					go.AddComponent<RectTransform>().SetParent(rt);
					rt = go.GetComponent<RectTransform>();
					rt.localScale = new Vector3(1, 1, 1);
					rt.anchorMin = new Vector2(0, 0);
					rt.anchorMax = new Vector2(1, 1);
					rt.offsetMin = new Vector2(0, 0);
					rt.offsetMax = new Vector2(0, 0);
					text = go.AddComponent<Text>();
					text.font = nameText.font;
					text.fontSize = 15;
					text.alignment = TextAnchor.MiddleCenter;
					text.text = tags[j];
				}

			}
			if(data[i].item2.GetType() == typeof(Vector2))
			{
				UI_Progressbar progressbar = UI_Progressbar.Create(new Vector2(200, 20), progressBackgroundColor, progressFillColor);
				rt = progressbar.GetComponent<RectTransform>();
				rt.SetParent(objectPanel);
				rt.localScale = new Vector3(1, 1, 1);
				rt.anchorMin = new Vector2(0, 1);
				rt.anchorMax = new Vector2(0, 1);
				rt.anchoredPosition = new Vector2(150 + rt.sizeDelta.x * 0.5f + 2, y + rt.sizeDelta.y * 0.5f + 2 + 5);
				// The fill is value over maximum. For example, damage 75 with maximum 150 gives
				// 0.5.
				progressbar.Progress = ((Vector2)(data[i].item2)).x / ((Vector2)(data[i].item2)).y;
				//Draw value
				go = new GameObject("Text");
				rt = go.AddComponent<RectTransform>();
				rt.SetParent(objectPanel);
				rt.localScale = new Vector3(1, 1, 1);
				rt.anchorMin = new Vector2(0, 1);
				rt.anchorMax = new Vector2(0, 1);
				rt.sizeDelta = new Vector2(50, 30);
				rt.anchoredPosition = new Vector2(350 + 25, y + rt.sizeDelta.y * 0.5f);
				text = go.AddComponent<Text>();
				text.fontSize = 15;
				text.font = nameText.font;
				text.text = ((Vector2)(data[i].item2)).x.ToString();
				text.alignment = TextAnchor.MiddleCenter;
			}

		}
		// The panel grows to hold all rows. With no rows it stays at 280.
		targetHeight = Mathf.Abs(y);
	}
}
