// Stand-in for the engine's UI controls Selectable, Button, Toggle, ToggleGroup, Slider, Dropdown and InputField (UnityEngine.UI), written for this project: only what src/ calls.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        /// <summary>
        /// Only stored here; Unity also applies its colour tint or sprite swap to this graphic on
        /// hover, press and disable, but this stub never changes it.
        /// </summary>
        public Graphic targetGraphic { get; set; }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public UnityEvent onClick { get; set; } = new UnityEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            // Unity also ignores clicks of any but the left button and obeys the interactable flag
            // of parent CanvasGroups; this checks only the component's own state.
            if (isActiveAndEnabled && interactable) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        bool on;
        ToggleGroup toggleGroup;

        public UnityEvent<bool> onValueChanged { get; set; } = new UnityEvent<bool>();

        public ToggleGroup group
        {
            get { return toggleGroup; }
            set
            {
                toggleGroup?.toggles.Remove(this);
                toggleGroup = value;
                if (value == null || !isActiveAndEnabled) return;
                value.toggles.Add(this);
                if (on) value.SwitchOffOthers(this);
            }
        }

        bool InGroup { get { return toggleGroup != null && toggleGroup.isActiveAndEnabled && isActiveAndEnabled; } }

        // In a group that does not allow switching off, the only toggle that is on stays on; turning
        // one on turns the others of its group off.
        public bool isOn
        {
            get { return on; }
            set
            {
                if (value == on) return;
                if (!value && InGroup && !toggleGroup.allowSwitchOff && !toggleGroup.toggles.Exists(t => t != this && t.on)) return;
                on = value;
                if (value && InGroup) toggleGroup.SwitchOffOthers(this);
                onValueChanged.Invoke(value);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // The same two checks as Button: any pointer button toggles, and no CanvasGroup can
            // block it, unlike Unity.
            if (isActiveAndEnabled && interactable) isOn = !isOn;
        }

        void OnEnable()
        {
            if (toggleGroup != null && !toggleGroup.toggles.Contains(this)) toggleGroup.toggles.Add(this);
        }

        void OnDisable() { toggleGroup?.toggles.Remove(this); }
    }

    public class ToggleGroup : UIBehaviour
    {
        internal readonly List<Toggle> toggles = new List<Toggle>();

        public bool allowSwitchOff { get; set; }

        internal void SwitchOffOthers(Toggle keep)
        {
            foreach (Toggle t in toggles.ToArray())
                if (t != keep) t.isOn = false;
        }
    }

    public class Slider : Selectable
    {
        float min, max = 1, current;
        bool whole;

        /// <summary>
        /// Only stored; Unity resizes it to show the value's fraction of the range, while this stub
        /// leaves it as it is.
        /// </summary>
        public RectTransform fillRect { get; set; }
        public UnityEvent<float> onValueChanged { get; set; } = new UnityEvent<float>();

        public float minValue
        {
            get { return min; }
            set
            {
                min = value;
                Set(current);
            }
        }
        public float maxValue
        {
            get { return max; }
            set
            {
                max = value;
                Set(current);
            }
        }
        public bool wholeNumbers
        {
            get { return whole; }
            set
            {
                whole = value;
                Set(current);
            }
        }

        // Kept between minValue and maxValue, and rounded when wholeNumbers is set.
        public float value
        {
            get { return current; }
            set { Set(value); }
        }

        void Set(float input)
        {
            float v = Mathf.Clamp(input, min, max);
            if (whole) v = (float)Math.Round(v);
            if (v == current) return;
            current = v;
            onValueChanged.Invoke(v);
        }
    }

    public class Dropdown : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class OptionData
        {
            public string text { get; set; }

            OptionData() { }
            public OptionData(string text) { this.text = text; }
        }

        List<OptionData> optionList = new List<OptionData>();
        int current;
        [NonSerialized] GameObject shownList;

        // The inactive child that the open list is copied from: it holds a Toggle item (with a Text)
        // whose parent is the content that the items go into.
        public RectTransform template { get; set; }
        public Text captionText { get; set; }
        public UnityEvent<int> onValueChanged { get; set; } = new UnityEvent<int>();

        public List<OptionData> options
        {
            get { return optionList; }
            set
            {
                optionList = value ?? new List<OptionData>();
                RefreshShownValue();
            }
        }

        // The index of the chosen option, kept within the options.
        public int value
        {
            get { return current; }
            set
            {
                int v = Mathf.Clamp(value, 0, Math.Max(0, optionList.Count - 1));
                if (v == current) return;
                current = v;
                RefreshShownValue();
                onValueChanged.Invoke(v);
            }
        }

        void RefreshShownValue()
        {
            if (captionText != null) captionText.text = current < optionList.Count ? optionList[current].text : "";
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && interactable) Show();
        }

        // Opens the list: a copy of the template named "Dropdown List" beside it, whose content has
        // the (inactive) item template first and then one item per option; clicking an item chooses it.
        void Show()
        {
            // Unlike Unity, no blocker is laid over the canvas, so a click outside the open list
            // does not close it.
            if (!isActiveAndEnabled || !interactable || template == null || shownList != null) return;
            shownList = Instantiate(template.gameObject, template.parent);
            shownList.name = "Dropdown List";
            Toggle itemTemplate = shownList.GetComponentInChildren<Toggle>(true);
            if (itemTemplate != null)
            {
                itemTemplate.gameObject.SetActive(false);
                for (int i = 0; i < optionList.Count; i++)
                {
                    int index = i;
                    GameObject item = Instantiate(itemTemplate.gameObject, itemTemplate.transform.parent);
                    item.name = "Item " + i + ": " + optionList[i].text;
                    item.SetActive(true);
                    Text label = item.GetComponentInChildren<Text>(true);
                    if (label != null) label.text = optionList[i].text;
                    Toggle toggle = item.GetComponent<Toggle>();
                    toggle.isOn = i == current;
                    toggle.onValueChanged.AddListener(on =>
                    {
                        value = index;
                        Hide();
                    });
                }
            }
            shownList.SetActive(true);
        }

        void Hide()
        {
            // The list is removed at once, while Unity fades it out and destroys it after a short
            // delay.
            if (shownList != null) Destroy(shownList);
            shownList = null;
        }

        void OnDisable() { Hide(); }
    }

    public class InputField : Selectable
    {
        string current = "";

        public Text textComponent { get; set; }
        public UnityEvent<string> onValueChanged { get; set; } = new UnityEvent<string>();
        public UnityEvent<string> onEndEdit { get; set; } = new UnityEvent<string>();

        // Shown in textComponent.
        public string text
        {
            get { return current; }
            set
            {
                string v = value ?? "";
                if (v == current) return;
                current = v;
                if (textComponent != null) textComponent.text = v;
                onValueChanged.Invoke(v);
            }
        }

        // Being edited: the selected object of the current event system.
        public bool isFocused
        {
            // Unity sets this on its next update after the field is activated; here it is true as
            // soon as the field becomes the selection.
            get { return isActiveAndEnabled && EventSystem.current != null && ReferenceEquals(EventSystem.current.currentSelectedGameObject, gameObject); }
        }

        // Called by the event system when the field loses the selection.
        internal void EndEdit()
        {
            if (isActiveAndEnabled) onEndEdit.Invoke(current);
        }
    }
}
