/*
 * Describes one tutorial page: its index, title, description, image string and whether it is the
 * last page.
 */
using System;


namespace Ralmefen.SafeId.Base.Models
{
    public class TutorialItem
    {
        public int Index { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Image { get; set; }
        public bool IsEndItem { get; set; }

    }
}
