// Stand-in for the DevExpress WinForms controls, which NuGet does not serve:
// the called members only, on the WinForms Form, ProgressBar and Label.
using System.ComponentModel;
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
    public class XtraForm : Form
    {
    }

    public class ProgressBarControl : ProgressBar, ISupportInitialize
    {
        public object Properties
        {
            get { return this; }
        }

        // The value of the bar, in percent
        public object EditValue
        {
            set { Value = (int)value; }
        }

        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
        }
    }

    public class LabelControl : Label
    {
        public LabelControl()
        {
            AutoSize = true;
        }
    }
}
