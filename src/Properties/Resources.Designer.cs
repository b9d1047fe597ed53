// Written by hand, in the form of a designer file: one property for each resource of Resources.resx.

namespace MelleRen.Properties {
    using System;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("MelleRen.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static System.Drawing.Bitmap Error => (System.Drawing.Bitmap)ResourceManager.GetObject("Error");

        internal static System.Drawing.Bitmap Folder_Open_16 => (System.Drawing.Bitmap)ResourceManager.GetObject("Folder_Open_16");

        internal static System.Drawing.Bitmap Webcontrol_Loginstatus => (System.Drawing.Bitmap)ResourceManager.GetObject("Webcontrol_Loginstatus");

        internal static System.Drawing.Bitmap ram => (System.Drawing.Bitmap)ResourceManager.GetObject("ram");

        internal static System.Drawing.Bitmap QUALAREL_electronic_Logo => (System.Drawing.Bitmap)ResourceManager.GetObject("QUALAREL_electronic_Logo");
    }
}
