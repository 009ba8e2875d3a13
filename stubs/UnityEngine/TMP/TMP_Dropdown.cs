// Stand-in for TextMeshPro's dropdown (TMPro.TMP_Dropdown): a list of options and a chosen index; no pop-up
// list is built. Setting value (clamped; -1 allowed when there is a placeholder) shows the option in
// captionText and raises onValueChanged.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable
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
    }
}
