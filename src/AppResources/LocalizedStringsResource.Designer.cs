namespace HandsfreeSms.AppResources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class LocalizedStringsResource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal LocalizedStringsResource() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("HandsfreeSms.AppResources.LocalizedStringsResource", typeof(LocalizedStringsResource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string about {
            get {
                return ResourceManager.GetString("about", resourceCulture);
            }
        }
        
        public static string aboutText {
            get {
                return ResourceManager.GetString("aboutText", resourceCulture);
            }
        }
        
        public static string ApplicationName {
            get {
                return ResourceManager.GetString("ApplicationName", resourceCulture);
            }
        }
        
        public static string ClickToRecord {
            get {
                return ResourceManager.GetString("ClickToRecord", resourceCulture);
            }
        }
        
        public static string ClickToRecordInfo {
            get {
                return ResourceManager.GetString("ClickToRecordInfo", resourceCulture);
            }
        }
        
        public static string CreateSMS {
            get {
                return ResourceManager.GetString("CreateSMS", resourceCulture);
            }
        }
        
        public static string handsfree_sms {
            get {
                return ResourceManager.GetString("handsfree_sms", resourceCulture);
            }
        }
        
        public static string Listening {
            get {
                return ResourceManager.GetString("Listening", resourceCulture);
            }
        }
        
        public static string ListeningInfo {
            get {
                return ResourceManager.GetString("ListeningInfo", resourceCulture);
            }
        }
        
        public static string more {
            get {
                return ResourceManager.GetString("more", resourceCulture);
            }
        }
        
        public static string rate {
            get {
                return ResourceManager.GetString("rate", resourceCulture);
            }
        }
        
        public static string Ready {
            get {
                return ResourceManager.GetString("Ready", resourceCulture);
            }
        }
        
        public static string SELECT_TEXT {
            get {
                return ResourceManager.GetString("SELECT_TEXT", resourceCulture);
            }
        }
        
        public static string settings {
            get {
                return ResourceManager.GetString("settings", resourceCulture);
            }
        }
        
        public static string some_error {
            get {
                return ResourceManager.GetString("some_error", resourceCulture);
            }
        }
        
        public static string StartRecord {
            get {
                return ResourceManager.GetString("StartRecord", resourceCulture);
            }
        }
        
        public static string Thinking {
            get {
                return ResourceManager.GetString("Thinking", resourceCulture);
            }
        }
        
        public static string ThinkingInfo {
            get {
                return ResourceManager.GetString("ThinkingInfo", resourceCulture);
            }
        }
        
        public static string wallpaper {
            get {
                return ResourceManager.GetString("wallpaper", resourceCulture);
            }
        }
    }
}
