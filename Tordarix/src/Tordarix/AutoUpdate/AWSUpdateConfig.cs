/*
 * Holds the same seven update settings as AutoUpdateConfig (background, change log, title,
 * version, setup file, file list and silent flag) as plain settable properties.
 */
using System;

namespace Tordarix.AutoUpdate
{
    public class AWSUpdateConfig
    {
        public string Background { get; set; }

        public string ChangeLog { get; set; }

        public string Title { get; set; }

        public string Version { get; set; }

        public string Setup { get; set; }

        public string[] Files { get; set; }

        public bool Silent { get; set; }
    }
}
