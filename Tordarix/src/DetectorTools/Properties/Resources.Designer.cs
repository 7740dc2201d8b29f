namespace DetectorTools.Properties
{
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DetectorTools.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up the password of the web service account.
        /// </summary>
        internal static string ServicePass {
            get {
                return ResourceManager.GetString("ServicePass", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up the user name of the web service account.
        /// </summary>
        internal static string ServiceUser {
            get {
                return ResourceManager.GetString("ServiceUser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up the web service's page, joined to WS_URL.
        /// </summary>
        internal static string WS_Tool {
            get {
                return ResourceManager.GetString("WS_Tool", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up the web service's base address, ending in '/'.
        /// </summary>
        internal static string WS_URL {
            get {
                return ResourceManager.GetString("WS_URL", resourceCulture);
            }
        }
    }
}
