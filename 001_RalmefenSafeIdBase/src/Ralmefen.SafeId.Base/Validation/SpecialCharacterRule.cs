/*
 * Passes when a string holds at least the configured number of characters from the fixed
 * special-character list; null or empty always fails, even with a minimum of zero.
 */
using System;
using System.Linq;

namespace Ralmefen.SafeId.Base.Validation
{
    public class SpecialCharactorRule : IValidationRule<string>
    {
        private int _min;
        public string ValidationMessage { get; set; }

        public SpecialCharactorRule(int min)
        {
            _min = min;
        }

        public bool Check(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                IsValid = false;
                return false;
            }
            var count = value.Count(i => SpecailChars.Any(j => j == i));

            IsValid = count >= _min;


            return IsValid;
        }
        public bool IsValid { get; private set; }


        /// <summary>
        /// Every ASCII punctuation character plus '£'; space, letters, digits and other symbols
        /// such as '€' do not count.
        /// </summary>
        static readonly char[] SpecailChars = new char[]
        {
            '!', '@', '"', '#', '$', '%', '£', '&','\'', '(',')','*','+',',','-','.','/',':',';','<','>','=','?','[','\\',
            ']','^','_','`','{','|','}','~'
        };
    }
}
