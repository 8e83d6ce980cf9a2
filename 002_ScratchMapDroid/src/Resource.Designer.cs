#pragma warning disable 1591

namespace ScratchMap.Droid {
    
    
    /// <summary>
    ///  Aapt automatically generated file that contains references to all
    ///  application resources.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
    public partial class Resource {
        
        static Resource() {
            global::Android.Runtime.ResourceIdManager.UpdateIdValues();
        }
    }
}
