namespace TMPro
{
    /// <summary>
    /// Custom validator to only validate integers.
    /// </summary>
    [System.Serializable]
    public class TMP_DigitValidator : TMP_InputValidator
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
            // Appends the digit itself and moves the caret past it. Any other character returns 0
            // and is rejected.
            if (ch >= '0' && ch <= '9')
            {
                text += ch.ToString();
                pos += 1;
                return ch;
            }

            return (char)0;
        }
    }
}
