/*
 * Choices of token data parts, plus two cross-account modes.
 */
namespace Ralmefen.SafeID.Common.Models
{
    public enum TokenGetMode
    {
        Name = 1,

        General = 2,

        Runtime = 5,

        /// <summary>
        /// Combined values are sums of parts: Name 1 plus General 2 gives 3, and 1, 2 and 5 give 8.
        /// </summary>
        NameNGen = 3,

        NameNRuntime = 6,

        GenNRuntime = 7,

        NameNGenNRuntime = 8,

        All = 11,

        UploadFromAnotherAccount = 12,

        DownloadFromAnotherAccount = 13
    }
}
