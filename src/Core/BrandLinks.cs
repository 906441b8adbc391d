using System;

namespace EvroLin.Core
{
    /// <summary>The product's web addresses: the update file, the website and the social links About shows.</summary>
    public static class BrandLinks
    {
        public const string Website = "https://toolsite.example";
        public const string GitHub = Website + "/github";
        public const string LinkedIn = Website + "/linkedin";
        public const string YouTube = Website + "/youtube";

        /// <summary>
        /// The version file UpdateChecker reads. EVROLIN_UPDATE_URL, when set, points it elsewhere,
        /// the way EVROLIN_HOME moves the install folder.
        /// </summary>
        public static string UpdateUrl
        {
            get
            {
                string url = Environment.GetEnvironmentVariable("EVROLIN_UPDATE_URL");
                return string.IsNullOrWhiteSpace(url) ? Website + "/catools/version.json" : url.Trim();
            }
        }
    }
}
