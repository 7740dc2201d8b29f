using System.Reflection;

namespace DetectorTools
{
    /// <summary>
    /// Title and version of an assembly, read from its attributes.
    /// </summary>
    public class ApplicationInfo
    {
        public ApplicationInfo(Assembly assembly)
        {
            AssemblyTitleAttribute title = (AssemblyTitleAttribute)assembly.GetCustomAttribute(typeof(AssemblyTitleAttribute));
            Title = title != null ? title.Title : assembly.GetName().Name;
            Version = assembly.GetName().Version.ToString();
        }

        public string Title { get; private set; }

        public string Version { get; private set; }
    }
}
