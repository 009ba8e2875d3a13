// Stand-in for TextMeshPro's dropdown (TMPro.TMP_Dropdown): a list of options and a chosen index. Setting value
// (clamped; -1 allowed when there is a placeholder) shows the option in captionText and raises onValueChanged.
// A left click opens the list ("Dropdown List", on a canvas sorted above the rest, below the dropdown): an item
// (Image, Button, label) per option, built without a template; a click on an item chooses its option and closes
// the list. There is no blocker: a click elsewhere leaves the list open.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Unlike TMP's dropdown, this stub handles no submit or cancel events, so an EventSystem
    /// Submit does not open the list and Cancel does not close it.
    /// </summary>
    public class TMP_Dropdown : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;
            [SerializeField] private Sprite m_Image;

            public string text { get { return m_Text; } set { m_Text = value; } }
            public Sprite image { get { return m_Image; } set { m_Image = value; } }

            public OptionData() { }
            public OptionData(string text) { m_Text = text; }
        }

        [Serializable]
        public class OptionDataList
        {
            [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
            public List<OptionData> options { get { return m_Options; } set { m_Options = value; } }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] protected TMP_Text m_CaptionText;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] protected int m_Value;
        [SerializeField] protected OptionDataList m_Options = new OptionDataList();
        [SerializeField] protected DropdownEvent m_OnValueChanged = new DropdownEvent();
        public TMP_Text captionText { get { return m_CaptionText; } set { m_CaptionText = value; RefreshShownValue(); } }
        public Graphic placeholder { get { return m_Placeholder; } set { m_Placeholder = value; RefreshShownValue(); } }

        public List<OptionData> options
        {
            get { return m_Options.options; }
            set { m_Options.options = value; RefreshShownValue(); }
        }

        public DropdownEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public int value
        {
            get { return m_Value; }
            set { SetValue(value, true); }
        }

        void SetValue(int v, bool sendCallback)
        {
            if (v == m_Value || options.Count == 0) return;
            m_Value = Mathf.Clamp(v, m_Placeholder != null ? -1 : 0, options.Count - 1);
            RefreshShownValue();
            if (sendCallback) m_OnValueChanged.Invoke(m_Value);
        }

        public void RefreshShownValue()
        {
            OptionData data = (m_Value >= 0 && m_Value < options.Count) ? options[m_Value] : null;
            if (m_CaptionText != null) m_CaptionText.text = data != null ? (data.text ?? string.Empty) : string.Empty;
            if (m_Placeholder != null) m_Placeholder.enabled = options.Count == 0 || m_Value == -1;
        }

        GameObject m_Dropdown;

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) Show();
        }

        public void Show()
        {
            if (!IsActive() || !IsInteractable() || m_Dropdown != null) return;
            m_Dropdown = new GameObject("Dropdown List", typeof(RectTransform));
            m_Dropdown.transform.SetParent(transform, false);
            var canvas = m_Dropdown.AddComponent<Canvas>();
            canvas.overrideSorting = true;
            canvas.sortingOrder = 30000;
            m_Dropdown.AddComponent<GraphicRaycaster>();
            Rect r = ((RectTransform)transform).rect;
            for (int i = 0; i < options.Count; i++)
            {
                int index = i;
                var item = new GameObject("Item " + i + ": " + options[i].text, typeof(RectTransform), typeof(Image), typeof(Button));
                var rt = (RectTransform)item.transform;
                rt.SetParent(m_Dropdown.transform, false);
                rt.sizeDelta = r.size;
                rt.anchoredPosition = new Vector2(0f, -r.height * (i + 1));
                item.GetComponent<Button>().onClick.AddListener(() => { value = index; Hide(); });
                var label = new GameObject("Item Label", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
                label.transform.SetParent(rt, false);
                label.text = options[i].text;
                label.raycastTarget = false;
            }
        }

        public void Hide()
        {
            // The list is destroyed at once, whereas TMP fades it out and destroys it after a
            // short delay.
            if (m_Dropdown != null) Destroy(m_Dropdown);
            m_Dropdown = null;
        }
    }
}
