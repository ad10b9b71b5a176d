/*
 * A user control with two bindable column widths that the host can set, presumably to line up this
 * control's two-column layout with its surroundings. Both are plain dependency properties with no
 * change logic in this class.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dyno.UI.Components
{

    public partial class SensorSelection : UserControl
    {

        /// <summary>
        /// default(GridLength) has the value 0 in GridUnitType.Auto, the enum's zero member, so an
        /// unset width behaves like GridLength.Auto.
        /// </summary>
        public static readonly DependencyProperty LeftColumnWidthProperty =
                DependencyProperty.Register(
                nameof(LeftColumnWidth),
                typeof(GridLength),
                typeof(SensorSelection),
                new PropertyMetadata(default(GridLength)));

        /// <summary>
        /// Has the same Auto default as LeftColumnWidth and is set independently of it.
        /// </summary>
        public static readonly DependencyProperty RightColumnWidthProperty =
                        DependencyProperty.Register(
                        nameof(RightColumnWidth),
                        typeof(GridLength),
                        typeof(SensorSelection),
                        new PropertyMetadata(default(GridLength)));

        public SensorSelection()
        {
            InitializeComponent();
        }

        public GridLength LeftColumnWidth
        {
            get => (GridLength)GetValue(LeftColumnWidthProperty);
            set => SetValue(LeftColumnWidthProperty, value);
        }

        public GridLength RightColumnWidth
        {
            get => (GridLength)GetValue(RightColumnWidthProperty);
            set => SetValue(RightColumnWidthProperty, value);
        }
    }
}
