#pragma warning disable 1591, 0169, 0219, 0414

[assembly:global::Android.Runtime.ResourceDesignerAttribute("ElveMex.Droid.Resource", IsApplication=true)]

namespace ElveMex.Droid
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
    public partial class Resource
    {
        static Resource()
        {
            global::Android.Runtime.ResourceIdManager.UpdateIdValues();
        }
    }
}
#pragma warning restore 1591, 0169, 0219, 0414
