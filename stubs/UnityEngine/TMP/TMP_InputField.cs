// Stand-in for TextMeshPro's input field (TMPro.TMP_InputField). There is no keyboard or IME here: the
// player types through SimulateTyping / SimulateSubmit / SimulateEndEdit, which follow TMP's rules:
//  - focus: selecting the field (EventSystem) raises onSelect and activates it; ActivateInputField takes
//    effect in the next LateUpdate (as in TMP); activation selects all text when onFocusSelectAll is set;
//    a left click activates it and goes no further up (TMP's OnPointerClick).
//  - each typed character goes through onValidateInput (if set), else characterValidation (custom
//    inputValidator included), then replaces the selection and is inserted at the caret unless
//    characterLimit is reached; onValueChanged is raised per accepted character.
//  - '\b' is Backspace, '\u007f' Delete, '\u001b' Escape (cancel), '\n'/'\r' Enter (new line in
//    MultiLineNewline, otherwise submit).
//  - DeactivateInputField raises onEndEdit; losing the EventSystem selection raises onDeselect.
//  - while focused and selected, keys given through Input (inputString, Enter, Backspace, Delete, Escape)
//    are handled the same way (OnUpdateSelected, sent by the EventSystem).
// Caret and string positions are the same here (no rich-text editing).
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, IUpdateSelectedHandler, IPointerClickHandler
    {
        public enum ContentType
        {
            Standard,
            Autocorrected,
            IntegerNumber,
            DecimalNumber,
            Alphanumeric,
            Name,
            EmailAddress,
            Password,
            Pin,
            Custom,
        }

        public enum InputType
        {
            Standard,
            AutoCorrect,
            Password,
        }

        public enum CharacterValidation
        {
            None,
            Digit,
            Integer,
            Decimal,
            Alphanumeric,
            Name,
            Regex,
            EmailAddress,
            CustomValidator,
        }

        public enum LineType
        {
            SingleLine,
            MultiLineSubmit,
            MultiLineNewline,
        }

        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] protected RectTransform m_TextViewport;
        [SerializeField] protected TMP_Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] protected string m_Text = string.Empty;
        /// <summary>
        /// TMP exposes characterLimit, asteriskChar, resetOnDeActivation and
        /// restoreOriginalTextOnEscape as public properties, but this stub has none, so these
        /// fields can be set only through serialization or a subclass.
        /// </summary>
        [SerializeField] protected int m_CharacterLimit;
        [SerializeField] protected ContentType m_ContentType = ContentType.Standard;
        [SerializeField] protected InputType m_InputType = InputType.Standard;
        [SerializeField] protected LineType m_LineType = LineType.SingleLine;
        [SerializeField] protected CharacterValidation m_CharacterValidation = CharacterValidation.None;
        [SerializeField] protected TMP_InputValidator m_InputValidator;
        [SerializeField] protected char m_AsteriskChar = '*';
        [SerializeField] protected bool m_ReadOnly;
        [SerializeField] protected bool m_RichText = true;
        [SerializeField] protected bool m_OnFocusSelectAll = true;
        [SerializeField] protected bool m_ResetOnDeActivation = true;
        [SerializeField] protected bool m_RestoreOriginalTextOnEscape = true;

        [SerializeField] protected SubmitEvent m_OnEndEdit = new SubmitEvent();
        /// <summary>
        /// TMP makes this event public as onSubmit, but this stub has no such property, so
        /// listeners can be added only through the serialized field or a subclass.
        /// </summary>
        [SerializeField] protected SubmitEvent m_OnSubmit = new SubmitEvent();
        [SerializeField] protected SelectionEvent m_OnSelect = new SelectionEvent();
        [SerializeField] protected SelectionEvent m_OnDeselect = new SelectionEvent();
        [SerializeField] protected OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        public OnValidateInput onValidateInput;

        // Focus and selection state (not serialized).
        bool m_AllowInput;
        bool m_ShouldActivateNextUpdate;
        bool m_WasCanceled;
        bool m_OnSelectRaised;
        bool m_OnDeselectRaised;
        string m_OriginalText = string.Empty;
        int m_AnchorPosition;   // TMP's stringPosition / caretPosition (selection anchor)
        int m_FocusPosition;    // TMP's stringSelectPosition / caretSelectPosition (selection focus)

        // ---- components ----

        public RectTransform textViewport { get { return m_TextViewport; } set { m_TextViewport = value; } }

        public TMP_Text textComponent
        {
            get { return m_TextComponent; }
            set { m_TextComponent = value; UpdateLabel(); }
        }

        public Graphic placeholder
        {
            get { return m_Placeholder; }
            set { m_Placeholder = value; UpdateLabel(); }
        }

        // ---- settings ----

        public ContentType contentType
        {
            get { return m_ContentType; }
            set { m_ContentType = value; EnforceContentType(); }
        }

        public InputType inputType
        {
            get { return m_InputType; }
            set { m_InputType = value; m_ContentType = ContentType.Custom; UpdateLabel(); }
        }

        public LineType lineType
        {
            get { return m_LineType; }
            set
            {
                m_LineType = value;
                if (m_ContentType != ContentType.Standard && m_ContentType != ContentType.Autocorrected)
                    m_ContentType = ContentType.Custom;
            }
        }

        public CharacterValidation characterValidation
        {
            get { return m_CharacterValidation; }
            set { m_CharacterValidation = value; m_ContentType = ContentType.Custom; }
        }

        public TMP_InputValidator inputValidator
        {
            get { return m_InputValidator; }
            set { m_InputValidator = value; m_CharacterValidation = CharacterValidation.CustomValidator; m_ContentType = ContentType.Custom; }
        }
        public bool readOnly { get { return m_ReadOnly; } set { m_ReadOnly = value; } }
        public bool richText { get { return m_RichText; } set { m_RichText = value; if (m_TextComponent != null) m_TextComponent.richText = value; } }
        public bool onFocusSelectAll { get { return m_OnFocusSelectAll; } set { m_OnFocusSelectAll = value; } }

        // ---- events ----

        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
        public SelectionEvent onSelect { get { return m_OnSelect; } set { m_OnSelect = value; } }
        public SelectionEvent onDeselect { get { return m_OnDeselect; } set { m_OnDeselect = value; } }
        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        // ---- text ----

        public string text
        {
            get { return m_Text; }
            set { SetText(value, true); }
        }

        public void SetTextWithoutNotify(string input)
        {
            SetText(input, false);
        }

        protected void SetText(string value, bool sendCallback)
        {
            if (value == null) value = string.Empty;
            value = value.Replace("\0", string.Empty);
            if (m_LineType == LineType.SingleLine) value = value.Replace("\n", string.Empty).Replace("\t", string.Empty);
            if (m_Text == value) return;

            if (m_CharacterValidation != CharacterValidation.None && m_CharacterValidation != CharacterValidation.CustomValidator)
            {
                var sb = new System.Text.StringBuilder(value.Length);
                foreach (char c in value)
                    if (ValidateBuiltIn(sb.ToString(), sb.Length, c) != 0) sb.Append(c);
                value = sb.ToString();
            }

            m_Text = (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) ? value.Substring(0, m_CharacterLimit) : value;
            ClampPositions();
            UpdateLabel();
            if (sendCallback) SendOnValueChanged();
        }

        // ---- caret and selection (string and caret positions coincide here) ----

        public int caretPosition
        {
            get { return m_FocusPosition; }
            set { selectionAnchorPosition = value; selectionFocusPosition = value; }
        }

        public int stringPosition
        {
            get { return m_FocusPosition; }
            set { selectionStringAnchorPosition = value; selectionStringFocusPosition = value; }
        }

        public int selectionAnchorPosition
        {
            get { return m_AnchorPosition; }
            set { m_AnchorPosition = ClampPos(value); }
        }

        public int selectionFocusPosition
        {
            get { return m_FocusPosition; }
            set { m_FocusPosition = ClampPos(value); }
        }

        public int selectionStringAnchorPosition
        {
            get { return m_AnchorPosition; }
            set { m_AnchorPosition = ClampPos(value); }
        }

        public int selectionStringFocusPosition
        {
            get { return m_FocusPosition; }
            set { m_FocusPosition = ClampPos(value); }
        }

        // ---- focus ----

        public bool isFocused { get { return m_AllowInput; } }

        /// <summary>Asks for focus; as in TMP it takes effect in the next LateUpdate.</summary>
        public void ActivateInputField()
        {
            if (m_TextComponent == null || !isActiveAndEnabled || !interactable) return;
            if (isFocused)
            {
                // TMP keeps the current caret and selection when the field already has focus.
                m_ShouldActivateNextUpdate = false;
                return;
            }
            m_ShouldActivateNextUpdate = true;
        }

        public void DeactivateInputField(bool clearSelection = false)
        {
            m_ShouldActivateNextUpdate = false;
            if (!m_AllowInput) return;
            m_AllowInput = false;

            if (m_WasCanceled && m_RestoreOriginalTextOnEscape) text = m_OriginalText;
            m_WasCanceled = false;

            if (m_ResetOnDeActivation || clearSelection)
            {
                m_AnchorPosition = 0;
                m_FocusPosition = 0;
            }
            UpdateLabel();
            m_OnEndEdit.Invoke(m_Text);
        }

        public void ForceLabelUpdate()
        {
            UpdateLabel();
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            SendOnFocus();
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
            SendOnFocusLost();
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            bool wasFocused = isFocused;
            base.OnPointerDown(eventData);
            // A press inside a field that already has focus moves the caret there (TMP); a first press
            // focuses it in the next LateUpdate.
            if (wasFocused && isFocused && eventData.button == PointerEventData.InputButton.Left && m_TextComponent != null)
            {
                Camera cam = eventData.pressEventCamera;
                int idx = TMP_TextUtilities.GetCursorIndexFromPosition(m_TextComponent, eventData.position, cam);
                m_AnchorPosition = m_FocusPosition = ClampPos(idx);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            ActivateInputField();
        }

        /// <summary>
        /// Sent by the EventSystem each frame while the field is selected: keys the player pressed through
        /// Input act on a focused field as TMP's keyboard handling does (Input.inputString characters,
        /// Enter/KeypadEnter, Backspace, Delete, Escape).
        /// </summary>
        public virtual void OnUpdateSelected(BaseEventData eventData)
        {
            // Only the keys handled below act on the field, so arrow keys, Home, End and Ctrl
            // shortcuts such as select all, copy, cut and paste do nothing here, unlike TMP's
            // keyboard handling.
            if (!isFocused) return;
            string typed = Input.inputString ?? string.Empty;
            bool enter = Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter);
            if (Input.GetKeyDown(KeyCode.Escape)) { SimulateCancel(); eventData?.Use(); return; }
            foreach (char c in typed)
            {
                if (!isFocused) break;
                ProcessChar(c);
            }
            if (isFocused && Input.GetKeyDown(KeyCode.Backspace) && typed.IndexOf('\b') < 0) ProcessChar('\b');
            if (isFocused && Input.GetKeyDown(KeyCode.Delete)) ProcessChar('\u007f');
            if (isFocused && enter && typed.IndexOf('\n') < 0 && typed.IndexOf('\r') < 0) ProcessChar('\n');
            eventData?.Use();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_Text == null) m_Text = string.Empty;
            UpdateLabel();
        }

        protected override void OnDisable()
        {
            m_ShouldActivateNextUpdate = false;
            DeactivateInputField();
            base.OnDisable();
        }

        protected virtual void LateUpdate()
        {
            if (m_ShouldActivateNextUpdate)
            {
                m_ShouldActivateNextUpdate = false;
                if (!isFocused) ActivateInputFieldInternal();
            }
        }

        void ActivateInputFieldInternal()
        {
            if (!isActiveAndEnabled || !interactable) return;
            EventSystem es = EventSystem.current;
            if (es != null && es.currentSelectedGameObject != gameObject)
                es.SetSelectedGameObject(gameObject);
            m_ShouldActivateNextUpdate = false;

            m_AllowInput = true;
            m_OriginalText = m_Text;
            m_WasCanceled = false;
            if (m_OnFocusSelectAll)
            {
                m_AnchorPosition = m_Text.Length;
                m_FocusPosition = 0;
            }
            else
            {
                ClampPositions();
            }
            UpdateLabel();
        }

        // ---- the player's keyboard ----

        /// <summary>
        /// Focuses the field now (raising onSelect as an EventSystem selection does) and types the text
        /// one character at a time as TMP's keyboard handling would.
        /// </summary>
        public void SimulateTyping(string input)
        {
            if (!FocusNow() || input == null) return;
            foreach (char c in input)
            {
                if (!isFocused) break;
                ProcessChar(c);
            }
        }

        /// <summary>Enter on a single-line or MultiLineSubmit field: onSubmit, then onEndEdit; the field stays selected.</summary>
        public void SimulateSubmit()
        {
            if (!FocusNow()) return;
            m_OnSubmit.Invoke(m_Text);
            DeactivateInputField();
        }

        /// <summary>Ends the edit as clicking elsewhere does: onEndEdit, then onDeselect; focus is lost.</summary>
        public void SimulateEndEdit()
        {
            bool wasFocused = isFocused;
            m_OnDeselectRaised = false;
            EventSystem es = EventSystem.current;
            if (es != null && es.currentSelectedGameObject == gameObject)
                es.SetSelectedGameObject(null);
            if (isFocused) DeactivateInputField();
            if (wasFocused && !m_OnDeselectRaised) SendOnFocusLost();
        }

        /// <summary>Escape: cancels the edit (original text restored if restoreOriginalTextOnEscape).</summary>
        public void SimulateCancel()
        {
            if (!isFocused) return;
            m_WasCanceled = true;
            DeactivateInputField();
        }

        bool FocusNow()
        {
            if (isFocused) return true;
            if (!isActiveAndEnabled || !interactable) return false;
            m_OnSelectRaised = false;
            EventSystem es = EventSystem.current;
            if (es != null && es.currentSelectedGameObject != gameObject)
                es.SetSelectedGameObject(gameObject);
            if (!m_OnSelectRaised) SendOnFocus();
            ActivateInputFieldInternal();
            return isFocused;
        }

        void ProcessChar(char c)
        {
            switch (c)
            {
                case '\b':
                    Backspace();
                    return;
                case '\u007f':
                    ForwardSpace();
                    return;
                case '\u001b':
                    SimulateCancel();
                    return;
                case '\r':
                case '\n':
                    if (m_LineType == LineType.MultiLineNewline) Append('\n');
                    else SimulateSubmit();
                    return;
                case '\t':
                    if (m_LineType == LineType.SingleLine) return;
                    break;
            }
            if (c == 0) return;
            Append(c);
        }

        protected virtual void Append(char input)
        {
            if (m_ReadOnly || !isFocused) return;

            // As TMP: validators see the text with the selection taken out and the insertion index.
            int insertionPosition = SelectionStart();
            string validateText = TextWithoutSelection();

            if (onValidateInput != null)
            {
                input = onValidateInput(validateText, insertionPosition, input);
            }
            else if (m_CharacterValidation == CharacterValidation.CustomValidator)
            {
                if (m_InputValidator == null) { Insert(input); return; }
                string t = validateText;
                int pos = insertionPosition;
                char result = m_InputValidator.Validate(ref t, ref pos, input);
                if (result == 0) return;
                m_Text = t ?? string.Empty;
                m_AnchorPosition = m_FocusPosition = ClampPos(pos);
                UpdateLabel();
                SendOnValueChanged();
                return;
            }
            else if (m_CharacterValidation != CharacterValidation.None)
            {
                input = ValidateBuiltIn(validateText, insertionPosition, input);
            }

            if (input == 0) return;
            Insert(input);
        }

        string TextWithoutSelection()
        {
            int a = ClampPos(m_AnchorPosition), f = ClampPos(m_FocusPosition);
            if (a == f) return m_Text;
            int start = Math.Min(a, f);
            return m_Text.Remove(start, Math.Max(a, f) - start);
        }

        void Insert(char c)
        {
            if (m_ReadOnly) return;
            DeleteSelection();
            if (m_CharacterLimit > 0 && m_Text.Length >= m_CharacterLimit) return;
            int pos = ClampPos(m_FocusPosition);
            m_Text = m_Text.Insert(pos, c.ToString());
            m_AnchorPosition = m_FocusPosition = pos + 1;
            UpdateLabel();
            SendOnValueChanged();
        }

        void Backspace()
        {
            if (m_ReadOnly) return;
            if (HasSelection())
            {
                DeleteSelection();
            }
            else
            {
                int pos = ClampPos(m_FocusPosition);
                if (pos <= 0) return;
                m_Text = m_Text.Remove(pos - 1, 1);
                m_AnchorPosition = m_FocusPosition = pos - 1;
            }
            UpdateLabel();
            SendOnValueChanged();
        }

        void ForwardSpace()
        {
            if (m_ReadOnly) return;
            if (HasSelection())
            {
                DeleteSelection();
            }
            else
            {
                int pos = ClampPos(m_FocusPosition);
                if (pos >= m_Text.Length) return;
                m_Text = m_Text.Remove(pos, 1);
                m_AnchorPosition = m_FocusPosition = pos;
            }
            UpdateLabel();
            SendOnValueChanged();
        }

        bool HasSelection()
        {
            return ClampPos(m_AnchorPosition) != ClampPos(m_FocusPosition);
        }

        int SelectionStart()
        {
            return Math.Min(ClampPos(m_AnchorPosition), ClampPos(m_FocusPosition));
        }

        void DeleteSelection()
        {
            int a = ClampPos(m_AnchorPosition), f = ClampPos(m_FocusPosition);
            if (a == f) { m_AnchorPosition = m_FocusPosition = a; return; }
            int start = Math.Min(a, f), end = Math.Max(a, f);
            m_Text = m_Text.Remove(start, end - start);
            m_AnchorPosition = m_FocusPosition = start;
        }

        char ValidateBuiltIn(string current, int pos, char ch)
        {
            switch (m_CharacterValidation)
            {
                case CharacterValidation.Digit:
                    return (ch >= '0' && ch <= '9') ? ch : '\0';
                case CharacterValidation.Integer:
                    if (ch >= '0' && ch <= '9') return ch;
                    if (ch == '-' && pos == 0 && current.IndexOf('-') < 0) return ch;
                    return '\0';
                case CharacterValidation.Decimal:
                    if (ch >= '0' && ch <= '9') return ch;
                    if (ch == '-' && pos == 0 && current.IndexOf('-') < 0) return ch;
                    if ((ch == '.' || ch == ',') && current.IndexOf('.') < 0 && current.IndexOf(',') < 0) return ch;
                    return '\0';
                case CharacterValidation.Alphanumeric:
                    return char.IsLetterOrDigit(ch) && ch < 128 ? ch : '\0';
                // Name, EmailAddress and Regex validation accept every character here, whereas TMP
                // applies rules to them: it checks characters and capitalisation for names, allows
                // only certain characters in an email address, and matches the field's regular
                // expression for Regex.
                default:
                    return ch;
            }
        }

        void EnforceContentType()
        {
            switch (m_ContentType)
            {
                case ContentType.Standard:
                case ContentType.Autocorrected:
                    m_InputType = m_ContentType == ContentType.Standard ? InputType.Standard : InputType.AutoCorrect;
                    m_CharacterValidation = CharacterValidation.None;
                    break;
                case ContentType.IntegerNumber: SingleLine(InputType.Standard, CharacterValidation.Integer); break;
                case ContentType.DecimalNumber: SingleLine(InputType.Standard, CharacterValidation.Decimal); break;
                case ContentType.Alphanumeric: SingleLine(InputType.Standard, CharacterValidation.Alphanumeric); break;
                case ContentType.Name: SingleLine(InputType.Standard, CharacterValidation.Name); break;
                case ContentType.EmailAddress: SingleLine(InputType.Standard, CharacterValidation.EmailAddress); break;
                case ContentType.Password: SingleLine(InputType.Password, CharacterValidation.None); break;
                case ContentType.Pin: SingleLine(InputType.Password, CharacterValidation.Digit); break;
            }
            UpdateLabel();
        }

        void SingleLine(InputType inputType, CharacterValidation validation)
        {
            m_LineType = LineType.SingleLine;
            m_InputType = inputType;
            m_CharacterValidation = validation;
        }

        // ---- helpers ----

        int ClampPos(int p)
        {
            return Math.Max(0, Math.Min(p, m_Text.Length));
        }

        void ClampPositions()
        {
            m_AnchorPosition = ClampPos(m_AnchorPosition);
            m_FocusPosition = ClampPos(m_FocusPosition);
        }

        protected void UpdateLabel()
        {
            if (m_Text == null) m_Text = string.Empty;
            if (m_TextComponent != null)
            {
                bool hidden = m_InputType == InputType.Password;
                m_TextComponent.text = hidden ? new string(m_AsteriskChar, m_Text.Length) : m_Text;
            }
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
        }

        void SendOnValueChanged()
        {
            m_OnValueChanged.Invoke(m_Text);
        }

        void SendOnFocus()
        {
            m_OnSelectRaised = true;
            m_OnSelect.Invoke(m_Text);
        }

        void SendOnFocusLost()
        {
            m_OnDeselectRaised = true;
            m_OnDeselect.Invoke(m_Text);
        }
    }
}
