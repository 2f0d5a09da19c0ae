namespace InstallWindowsService.Properties
{
    /// <summary>
    /// Strongly typed access to the button images of Resources.resx.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("InstallWindowsService.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Bitmap browse
        {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("browse"))); }
        }

        internal static global::System.Drawing.Bitmap Install
        {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("Install"))); }
        }

        internal static global::System.Drawing.Bitmap next
        {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("next"))); }
        }

        internal static global::System.Drawing.Bitmap back
        {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("back"))); }
        }

        internal static global::System.Drawing.Bitmap Cancel
        {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("Cancel"))); }
        }

        internal static global::System.Drawing.Bitmap update
        {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("update"))); }
        }

        internal static global::System.Drawing.Bitmap ok
        {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("ok"))); }
        }
    }
}
