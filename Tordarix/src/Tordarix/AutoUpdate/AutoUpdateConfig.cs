using System;

namespace Tordarix.AutoUpdate
{
    /// <summary>
    /// Provides meta data for automatic application updates.
    /// </summary>
    public class AutoUpdateConfig
    {

        /// <summary>
        /// Gets or sets the URL for a background image.
        /// </summary>
        public string Background { get; set; }

        /// <summary>
        /// Gets or sets the URL for a change log file.
        /// </summary>
        public string ChangeLog { get; set; }

        /// <summary>
        /// Gets or sets the title for the upgradable package.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the version of the upgradable package.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the URL to a setup file.
        /// </summary>
        /// <remarks>
        /// If this property is set to a non-null value, a setup file
        /// is downloaded to run for an automatic setup.
        /// </remarks>
        public string Setup { get; set; }

        /// <summary>
        /// Gets or sets a list of URLs to fetch for the package.
        /// </summary>
        public string[] Files { get; set; }

        /// <summary>
        /// Gets or sets whether the update is silent,
        /// (not displaying a user interface to the user) or not.
        /// </summary>
        public bool Silent { get; set; }
    }

}
