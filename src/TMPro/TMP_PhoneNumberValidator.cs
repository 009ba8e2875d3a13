/*
 * Accepts only digits and builds the text into the shape "(123) 456-7890", adding the brackets,
 * space and dash itself as digits arrive. Each call appends at the end of the text, chosen by the
 * current text length, whatever the caret position was. It then sets pos to the new length.
 */
using UnityEngine;

namespace TMPro
{
    /// <summary>
    /// Custom validator to validate input using a phone number format.
    /// </summary>
    [System.Serializable]
    public class TMP_PhoneNumberValidator : TMP_InputValidator
    {
        /// <summary>
        /// Function to validate the character to be added.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="pos"></param>
        /// <param name="ch"></param>
        /// <returns></returns>
        public override char Validate(ref string text, ref int pos, char ch)
        {
            Debug.Log("Trying to validate...");
            // A non-digit is rejected by returning the null character, leaving text and pos
            // unchanged.
            if (ch < '0' || ch > '9') return (char)0;

            int length = text.Length;
            // Every case from 0 up to the current length sets pos, but only the case equal to the
            // length appends. The last case reached therefore decides pos, which ends at the new
            // length; from length 14 on nothing is appended and pos stays 14.
            for (int i = 0; i < length + 1; i++)
            {
                switch (i)
                {
                    case 0:
                        if (i == length)
                            text = "(" + ch.ToString();
                        pos = 2;
                        break;
                    case 1:
                        if (i == length)
                            text = text + ch.ToString();
                        pos = 2;
                        break;
                    case 2:
                        if (i == length)
                            text = text + ch.ToString();
                        pos = 3;
                        break;
                    case 3:
                        // Example: "(123" plus '4' gives "(1234) " when typed third; typing 1, 2,
                        // 3 gives "(123) " with pos 6, matching its length.
                        if (i == length)
                            text = text + ch.ToString() + ") ";
                        pos = 6;
                        break;
                    case 4:
                        // Reached when the text holds four characters without the closing bracket,
                        // so ") " is put before the digit.
                        if (i == length)
                            text = text + ") " + ch.ToString();
                        pos = 7;
                        break;
                    case 5:
                        if (i == length)
                            text = text + " " + ch.ToString();
                        pos = 7;
                        break;
                    case 6:
                        if (i == length)
                            text = text + ch.ToString();
                        pos = 7;
                        break;
                    case 7:
                        if (i == length)
                            text = text + ch.ToString();
                        pos = 8;
                        break;
                    case 8:
                        // "(123) 45" plus '6' gives "(123) 456-" and pos 10.
                        if (i == length)
                            text = text + ch.ToString() + "-";
                        pos = 10;
                        break;
                    case 9:
                        if (i == length)
                            text = text + "-" + ch.ToString();
                        pos = 11;
                        break;
                    case 10:
                        if (i == length)
                            text = text + ch.ToString();
                        pos = 11;
                        break;
                    case 11:
                        if (i == length)
                            text = text + ch.ToString();
                        pos = 12;
                        break;
                    case 12:
                        if (i == length)
                            text = text + ch.ToString();
                        pos = 13;
                        break;
                    case 13:
                        if (i == length)
                            text = text + ch.ToString();
                        pos = 14;
                        break;
                }
            }
            // The digit is returned even at length 14 or more, when the text is left as it was.
            return ch;
        }
    }
}
