#pragma warning disable 1591

[assembly: global::Android.Runtime.ResourceDesignerAttribute("ScratchMap.Droid.Resource", IsApplication=true)]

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
        
        public partial class Drawable {
        
            // aapt resource value: 0x7f080000
            public const int image_placeholder = 2131230720;
        
            // aapt resource value: 0x7f080001
            public const int marker_green = 2131230721;
        
            // aapt resource value: 0x7f080002
            public const int marker_red = 2131230722;
        
            static Drawable() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
        
            private Drawable() {
            }
        }
        
        public partial class Id {
        
            // aapt resource value: 0x7f0a0000
            public const int imageView = 2131361792;
        
            // aapt resource value: 0x7f0a0001
            public const int tvAddress = 2131361793;
        
            // aapt resource value: 0x7f0a0002
            public const int tvTitle = 2131361794;
        
            static Id() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
        
            private Id() {
            }
        }
        
        public partial class Layout {
        
            // aapt resource value: 0x7f0d0000
            public const int custom_info_window_with_image = 2131558400;
        
            static Layout() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
        
            private Layout() {
            }
        }
    }
}
