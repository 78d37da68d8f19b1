/*
 * Describes one outgoing message: ContactType chooses email or phone, and To names the recipient.
 */
namespace Ralmefen.SafeID.Common.Models
{
    using System.Collections.Generic;

    public class MessageQueueRequest
    {
        public ContactType ContactType { get; set; }

        public string Subject { get; set; }

        public string TemplateId { get; set; }

        /// <summary>
        /// A list of pairs, unlike a dictionary, allows duplicate keys and keeps their order.
        /// </summary>
        public List<KeyValuePair<string, string>> Message { get; set; }

        public string To { get; set; }
    }
}
