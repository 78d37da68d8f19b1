/*
 * Couples a bindable string Value with a list of string rules. Validate runs every rule against
 * Value, keeps the messages of the failing ones and sets IsValid from whether any remain. Each
 * setter raises property-change notifications so bound views refresh. A new object starts valid
 * with no errors and no rules, and Reset returns it to that state without running the rules.
 */
using System.Collections.Generic;
using System.Linq;
using Ralmefen.SafeId.Base.ViewModels;

namespace Ralmefen.SafeId.Base.Validation
{
    public class ValidatableObject : SimpleBaseViewModel, IValidity
    {
        #region Properties
        private List<string> _errors;
        public string FirstError => Errors?.FirstOrDefault();

        public List<string> Errors
        {
            get { return _errors; }
            set { _errors = value; OnPropertyChanged(nameof(FirstError)); OnPropertyChanged(nameof(Errors)); }
        }


        public List<IValidationRule<string>> Validations { get; private set; }


        private string _value;
        public string Value { get => _value; set { _value = value; OnPropertyChanged(nameof(Value)); } }

        private bool _isValid;
        public bool IsValid { get => _isValid; set { _isValid = value; OnPropertyChanged(nameof(IsValid)); } }
        #endregion

        public ValidatableObject()
        {
            _isValid = true;
            _errors = new List<string>();
            Validations = new List<IValidationRule<string>>();
        }

        public bool Validate()
        {
            Errors.Clear();

            // Every rule is evaluated, with no stop at the first failure, so each rule's own
            // IsValid is refreshed; ToList below runs this once.
            IEnumerable<string> errors = Validations
                .Where(v => !v.Check(Value))
                .Select(v => v.ValidationMessage);

            Errors = errors.ToList();

            IsValid = !Errors.Any();

            return this.IsValid;
        }

        /// <summary>
        /// Errors is cleared in place rather than reassigned, so the notifications its setter would
        /// raise are sent by hand.
        /// </summary>
        public void Reset()
        {
            this.Value = string.Empty;
            this.Errors.Clear();
            this.IsValid = true;
            this.OnPropertyChanged(nameof(this.FirstError));
            this.OnPropertyChanged(nameof(this.Errors));
        }
    }
}
