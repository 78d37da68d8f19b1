/*
 * Rejects strings that contain a run of length+1 characters whose codes rise or fall by exactly
 * one at each step, such as "abc" or "321" with length 2. Null or empty input, a length of 0 and
 * strings shorter than length+1 pass. Only Check records the outcome in IsValid; calling the
 * public InternalCheck directly leaves IsValid untouched.
 */
namespace Ralmefen.SafeId.Base.Validation
{
    public class SequenceCharactersRule : IValidationRule<string>
    {
        private int _length;

        public string ValidationMessage { get; set; }

        public SequenceCharactersRule(int length = 1)
        {
            _length = length;
        }

        public bool Check(string value)
        {
            IsValid = InternalCheck(value);
            return IsValid;
        }

        public bool InternalCheck(string value)
        {
            if (string.IsNullOrEmpty(value) || _length == 0)
            {
                return true;
            }

            if (value.Length < _length+1)
            {
                return true;
            }

            //check for _length + 1 in sequence

            for (int i = _length; i < value.Length; i++)
            {
                // For each end position i, the length characters before it must equal
                // value[i]-length through value[i]-1; with length 2 and "abc", i = 2 expects 'a'
                // and 'b' and finds them.
                bool allequal = true;
                for (int j = 0; j < _length; j++)
                {
                    if (value[(i - _length) + j] != value[i] - _length + j)
                    {
                        allequal = false;
                        break;
                    }
                }

                if (allequal)
                {
                    return false;
                }
            }

            //check for _length + 1 in reverse
            for (int i = _length; i < value.Length; i++)
            {
                // Descending form: the preceding characters must equal value[i]+length down to
                // value[i]+1; with length 2 and "cba", i = 2 expects 'c' then 'b'. With the
                // default length 1, "ab" or "ba" already fails.
                bool allequal = true;
                for (int j = 0; j < _length; j++)
                {
                    if (value[(i - _length) + j] != value[i] + _length - j)
                    {
                        allequal = false;
                        break;
                    }
                }

                if (allequal)
                {
                    return false;
                }
            }

            return true;
        }
        public bool IsValid { get; private set; }
    }
}
