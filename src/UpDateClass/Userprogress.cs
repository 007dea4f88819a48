/*
 * User control whose progress bar and label are built by InitializeComponent.
 */
using System.Windows.Forms;

namespace UpDateClass
{
    public partial class Userprogress : UserControl
    {
        public Userprogress()
        {
            InitializeComponent();
        }
    }
}
