/*
 * Shows popup messages one at a time in a single prompt panel. The panel is sized to its text and
 * hidden after a delay that grows with message length. Callers reach it through the static
 * Instance set in Awake. Queued messages are drained by one coroutine, which waits for the panel
 * to go inactive before taking the next message. Overriding messages clear the queue and replace
 * whatever is showing, so the panel's active state is the signal shared by the queue loop and the
 * hide timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class MessagePromptScript : MonoBehaviour
{
    // Make UI effect when a popup message is displayed, uses a queue to ensure they're displayed whether or not overlapped
    #region Prompt Reference
    [Header("References")]
    public TextMeshProUGUI prompt;
    public GameObject MessagePrompt;

    private Queue<PromptData> messageQueue = new Queue<PromptData>();
    /// <summary>
    /// Seconds per character, with a 2.2-second floor: a 40-character message shows for 3.2
    /// seconds, while anything up to 27 characters shows for 2.2.
    /// </summary>
    private float messageDisplayTimePerCharacter = 0.08f; // Adjust this value as needed
    #endregion

    #region Singleton 
    [field: Header("Singleton")]
    public static MessagePromptScript Instance { get; private set; }

    private void Awake()
    {
        // Each Awake overwrites Instance, so the most recently awakened prompt receives static
        // calls.
        Instance = this;
    }
    #endregion

    private Coroutine currentCoroutine;
    private Coroutine queueCoroutine;

    #region Functions
    void Start()
    {
        MessagePrompt.SetActive(false);
    }

    public void SendPrompt(string message, bool overrideCurrent = false, bool isBold = true)
    {
        if (string.IsNullOrWhiteSpace(message)) return;

        // The queue coroutine keeps running; it waits for this message to hide, then exits, or
        // shows anything enqueued in the meantime.
        if (overrideCurrent)
        {
            // Clear any queued messages and cancel current coroutine
            messageQueue.Clear();
            if (currentCoroutine != null)
            {
                StopCoroutine(currentCoroutine);
                currentCoroutine = null;
            }

            // Show the message immediately
            MessagePrompt.SetActive(true);
            prompt.text = isBold ? $"<b>{message}</b>" : message;
            UpdateSize();
            float displayTime = Mathf.Max(2.2f, message.Length * messageDisplayTimePerCharacter);
            currentCoroutine = StartCoroutine(HideMessageAfterDelay(displayTime));
        }
        else
        {
            // Enqueue the message with its bold setting
            messageQueue.Enqueue(new PromptData(message, isBold));

            // Only one drain loop runs at a time; later enqueues are picked up because it
            // re-checks Count on every pass.
            if (queueCoroutine == null)
            {
                queueCoroutine = StartCoroutine(DisplayNextMessage());
            }
        }
    }

    public void ClearPrompt()
    {
        messageQueue.Clear();
        // The queue coroutine is left running; once the panel is hidden and the queue is empty, it
        // exits on its next check.
        if (currentCoroutine != null)
        {
            StopCoroutine(currentCoroutine);
            currentCoroutine = null;
        }
        MessagePrompt.SetActive(false);
        prompt.text = "";
    }

    private void DisplayMessage(string message, bool isBold)
    {
        // Stop existing hide coroutine
        if (currentCoroutine != null)
        {
            StopCoroutine(currentCoroutine);
            currentCoroutine = null;
        }

        MessagePrompt.SetActive(true);
        prompt.text = isBold ? $"<b>{message}</b>" : message;
        UpdateSize();
        float displayTime = Mathf.Max(2.2f, message.Length * messageDisplayTimePerCharacter);
        currentCoroutine = StartCoroutine(HideMessageAfterDelay(displayTime));
    }

    private IEnumerator DisplayNextMessage()
    {
        while (messageQueue.Count > 0)
        {
            // While a message is showing, for example an override, it polls each frame until that
            // message hides.
            if (!MessagePrompt.activeSelf)
            {
                PromptData data = messageQueue.Dequeue();
                DisplayMessage(data.message, data.isBold);
                yield return new WaitUntil(() => !MessagePrompt.activeSelf);
            }
            else
            {
                yield return null;
            }
        }

        queueCoroutine = null;
    }

    private IEnumerator HideMessageAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        MessagePrompt.SetActive(false);
        prompt.text = "";
        currentCoroutine = null;
    }

    private void UpdateSize()
    {
        prompt.ForceMeshUpdate();
        Vector2 textSize = prompt.GetPreferredValues(Mathf.Infinity, Mathf.Infinity);

        float fontSize = prompt.fontSize;
        float newWidth = textSize.x + 30f;
        // The height is one font-size line plus 16 units; for example, two newlines at size 36
        // give 3 × 36 + 16 = 124.
        float newHeight = fontSize + 16f;
        if(prompt.text.Contains("\n"))
        {
            int newLines = prompt.text.Split('\n').Length;
            newHeight = (fontSize + 0) * newLines + 16;
        }
        var rt = MessagePrompt.GetComponent<RectTransform>();
        if (rt != null)
        {
            rt.sizeDelta = new Vector2(newWidth, newHeight);
        }
    }

    private struct PromptData
    {
        public string message;
        public bool isBold;
        public PromptData(string message, bool isBold)
        {
            this.message = message;
            this.isBold = isBold;
        }
    }
    #endregion
}
