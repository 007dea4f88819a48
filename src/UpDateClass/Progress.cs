/*
 * Form class whose constructor builds the designer layout.
 */
using System.Windows.Forms;

namespace UpDateClass
{
    public partial class Progress : Form
    {
        public Progress()
        {
            InitializeComponent();
        }
    }
}
