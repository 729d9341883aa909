#pragma warning disable 1591

namespace Jaltavan.Plugins.Data.GExtractFilter.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Resources.Generator", "1.5.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        public static Settings Default { get { return defaultInstance; } }
        public Settings() {
        }

        private static Settings defaultInstance = new Settings();
    }
}
