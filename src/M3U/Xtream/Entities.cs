/*
 * Data shapes for the portal and subtitle services, filled by System.Text.Json from their answers.
 * The lowercase property names are the JSON keys, because the default deserializer matches names
 * case-sensitively.
 */
using System.Collections.Generic;

namespace belreren.M3U.Xtream.Entities
{
    /// <summary>
    /// A category as the playlist reader matches it: the portal's id together with its name,
    /// cleaned of extra white space.
    /// </summary>
    public class GenreResult
    {
        public string id { get; set; }
        public string title { get; set; }
    }

    /// <summary>A category as the portal gives it.</summary>
    public class Genre
    {
        public string id { get; set; }
        public string name { get; set; }
    }

    public class ItvTotalInfo
    {
        public List<Genre> results { get; set; } = new List<Genre>();
    }

    /// <summary>The portal's answer for a MAC.</summary>
    public class MacInfo
    {
        public AccountInfo UserInfo { get; set; }
        public string BillingLink { get; set; }
    }

    public class AccountInfo
    {
        public int auth { get; set; }
        public string mac { get; set; }
        public string status { get; set; }
        public string exp_date { get; set; }
    }

    public class UpdateInfo
    {
        public string version { get; set; }
        public string link { get; set; }
    }

    public class SubtitleResult
    {
        public string id { get; set; }
        public string title { get; set; }
    }
}
