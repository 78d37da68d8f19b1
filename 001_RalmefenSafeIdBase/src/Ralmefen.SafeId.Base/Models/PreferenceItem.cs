/*
 * Links an account identifier to a string of default values.
 */
using System;

namespace Ralmefen.SafeId.Base.Models
{
    public class PreferenceItem
    {
        public Guid AccountId { get; set; }
        public string DefaultValues { get; set; }
    }
}
