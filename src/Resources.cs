using System.Text;
using System.Windows.Forms;
using System.Diagnostics;

namespace Log_DataNet2
{
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class Resources
    {

        private static System.Resources.ResourceManager resourceMan;

        private static System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp =
                        new global::System.Resources.ResourceManager("Log_DataNet2.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string CardDenied
        {
            get
            {
                return ResourceManager.GetString("CardDenied", resourceCulture);
            }
        }

        internal static string CardGranted
        {
            get
            {
                return ResourceManager.GetString("CardGranted", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap img_Close
        {
            get
            {
                object obj = ResourceManager.GetObject("img_Close", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
