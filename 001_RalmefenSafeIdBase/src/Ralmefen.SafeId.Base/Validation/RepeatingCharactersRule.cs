/*
 * Fails a string in which any single character occurs more than the allowed number of times
 * anywhere in it, whether or not the occurrences are adjacent. Null or empty input, an allowed
 * count of 0 and strings shorter than two characters all pass. Check stores the outcome in
 * IsValid.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ralmefen.SafeId.Base.Validation
{
    public class RepeatingCharactersRule : IValidationRule<string>
    {
        private int _length;

        public string ValidationMessage { get; set; }

        public RepeatingCharactersRule(int length = 1)
        {
            _length = length;
        }

        public bool Check(string value)
        {
            IsValid = InternalCheck(value);
            return IsValid;
        }

        private bool InternalCheck(string value)
        {
            // Unlike the counting rules, empty input passes here, and a limit of 0 switches the
            // rule off.
            if (string.IsNullOrEmpty(value) ||  _length == 0)
            {
                return true;
            }

            if (value.Length < 2)
            {
                return true;
            }

            

            // Totals per character, not runs: "abca" with a limit of 1 fails because 'a' occurs
            // twice. Counting is case-sensitive, so 'A' and 'a' are tallied apart.
            var repeats = new Dictionary<char,int>();

            for (int i = 0; i < value.Length; i++)
            {
                if (repeats.ContainsKey(value[i]))
                {
                    repeats[value[i]]++;
                }
                else
                {
                    repeats.Add(value[i], 1);
                }
            }

            if (repeats.Values.Any(i => i > _length))
            {
                return false;
            }

            return true;
        }
        public bool IsValid { get; private set; }
    }
}
