/*
 * Holds a title and a detail message that describe a successful outcome for display.
 */
namespace Ralmefen.SafeId.Base.Models
{
    public class SuccessModel
    {
        public string Title { get; set; }
        public string DetailMessage { get; set; }
    }
}
