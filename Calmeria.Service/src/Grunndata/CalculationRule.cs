/*
 * Builds calculation rule text as the user inserts pieces into it, using the caret position and
 * selection to work out the new string. It remembers where the last insertion ended, so that a
 * later insertion can be placed after it when RuleInserted is set.
 */
namespace Calmeria.Service.Grunndata
{
    public class CalculationRule
    {
        public string Rule { get; set; }
        public bool RuleInserted { get; set; }

        /// <summary>
        /// Index just past the most recent insertion; RuleText sets it and reads it back.
        /// </summary>
        private int lastIncsertedPosition;

        /// <summary>
        /// Cases are checked in order: a non-empty selection is replaced, a caret after the start
        /// inserts there, and a caret at 0 in non-empty text appends with a leading space. Only the
        /// first two cases clear RuleInserted.
        /// </summary>
        public string RuleText(string textInserted, int selectionStart, int selectedLenght, string currentText)
        {
            // When the inserted text is empty, the current text is returned unchanged, and the
            // remembered position stays where it was.
            if (StringEmpty(textInserted))
            {
                return currentText;
            }

            if (selectedLenght > 0)
            {
                // Example: "A+B" with selectionStart 2, length 1 and "C" inserted. The removal
                // gives "A+", the insertion gives "A+C" and the remembered position becomes 3.
                string removeText = ReplaceText(currentText, selectionStart, selectedLenght);
                string insertText = InsertText(removeText, selectionStart, textInserted); 
                lastIncsertedPosition = selectionStart + textInserted.Length;
                RuleInserted = false;
                return insertText;
            }
            
            if (selectionStart > 0)
            {
                string insertText = InsertText(currentText, selectionStart, textInserted);
                lastIncsertedPosition = selectionStart + textInserted.Length;
                RuleInserted = false;
                return insertText;
            }
            
            // This point is reached only when selectionStart is 0 or less.
            int lenghtRule = currentText.Length;
            if (lenghtRule > 0)
            {
                if (RuleInserted)
                {
                    // Inserts at one before the remembered position, and the remembered position
                    // then moves forward past the new text and its space.
                    string insertText = InsertText(currentText, lastIncsertedPosition - 1, " " + textInserted);
                    // Added one more because of space
                    lastIncsertedPosition = lastIncsertedPosition + textInserted.Length + 1;
                    return insertText;
                }
                else
                {
                    // Example: "X" with "Y" inserted gives "X Y", and the remembered position
                    // becomes 1 + 1 + 1 = 3.
                    string insertText = InsertText(currentText, lenghtRule, " " + textInserted);
                    lastIncsertedPosition = lenghtRule + textInserted.Length + 1;
                    return insertText;
                }
            }
            else
            {
                // An empty rule gets the text with no leading space.
                string insertText = InsertText(currentText, selectionStart, textInserted);
                lastIncsertedPosition = selectionStart + textInserted.Length;
                return insertText;
            }
        }

        private string InsertText(string currrentText, int selectionStart, string textInserted)
        {
            string text = currrentText.Insert(selectionStart, textInserted);
            return text;
        }

        private string ReplaceText(string currentText, int selectionStart, int selectedLenght)
        {
            string adjustRule = currentText.Remove(selectionStart, selectedLenght);
            return adjustRule;
        }

        private bool StringEmpty(string insertedRule)
        {
            return string.IsNullOrEmpty(insertedRule);
        }
    }
}
