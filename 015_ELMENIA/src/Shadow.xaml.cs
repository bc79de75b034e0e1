/*
 * Only loads the control's markup-defined content; it holds no logic or state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ELMENIA
{
    public partial class Shadow : UserControl
    {
        public Shadow()
        {
            InitializeComponent();
        }
    }
}
