/*
 * Wraps the ColorPicker library's DualPickerControlBase in a control built from its XAML. It adds
 * dependency properties for the slider step, alpha editing, the initial picker type, fractional
 * RGBA display and the hex format, each with a CLR wrapper over GetValue and SetValue. After the
 * template is applied, mouse-down events inside the named popup are marked handled so they stop
 * bubbling past it.
 */
using ColorPicker.Models;
using System.Linq;
using System.Windows;

namespace Dyno.UI.Components
{
    /// <summary>
    /// Interaction logic for CustomColorPicker.xaml
    /// </summary>
    public partial class CustomColorPicker : ColorPicker.DualPickerControlBase
    {
        /// <summary>
        /// Registered with a default of 1. SmallChange, ShowAlpha and ShowFractionalPart have
        /// explicit defaults, while PickerType and HexRepresentation start at the default value of
        /// their enum.
        /// </summary>
        public static readonly DependencyProperty SmallChangeProperty =
            DependencyProperty.Register(nameof(SmallChange), typeof(double), typeof(CustomColorPicker),
                new PropertyMetadata(1d));

        public static readonly DependencyProperty ShowAlphaProperty =
            DependencyProperty.Register(nameof(ShowAlpha), typeof(bool), typeof(CustomColorPicker),
                new PropertyMetadata(true));

        public static readonly DependencyProperty PickerTypeProperty =
            DependencyProperty.Register(nameof(PickerType), typeof(PickerType), typeof(CustomColorPicker),
                new PropertyMetadata(default(PickerType)));

        public static readonly DependencyProperty ShowFractionalPartProperty =
            DependencyProperty.Register(nameof(ShowFractionalPart), typeof(bool), typeof(CustomColorPicker),
                new PropertyMetadata(true));

        public static readonly DependencyProperty HexRepresentationProperty =
            DependencyProperty.Register(nameof(HexRepresentation), typeof(HexRepresentationType), typeof(CustomColorPicker),
                new PropertyMetadata(default(HexRepresentationType)));

        public CustomColorPicker()
        {
            // Builds the content from CustomColorPicker.xaml, which supplies the named popup field
            // used in OnApplyTemplate.
            InitializeComponent();
        }

        /// <summary>
        /// The step value of the slider range
        /// </summary>
        public double SmallChange
        {
            get => (double)GetValue(SmallChangeProperty);
            set => SetValue(SmallChangeProperty, value);
        }

        /// <summary>
        /// Enables the alpha editor
        /// </summary>
        public bool ShowAlpha
        {
            get => (bool)GetValue(ShowAlphaProperty);
            set => SetValue(ShowAlphaProperty, value);
        }

        /// <summary>
        /// The initial picker type
        /// </summary>
        public PickerType PickerType
        {
            get => (PickerType)GetValue(PickerTypeProperty);
            set => SetValue(PickerTypeProperty, value);
        }

        /// <summary>
        /// Shows the fractional part of an rgba value
        /// </summary>
        public bool ShowFractionalPart
        {
            get => (bool)GetValue(ShowFractionalPartProperty);
            set => SetValue(ShowFractionalPartProperty, value);
        }

        public HexRepresentationType HexRepresentation
        {
            get => (HexRepresentationType)GetValue(HexRepresentationProperty);
            set => SetValue(HexRepresentationProperty, value);
        }

        /// <summary>
        /// Keeps mouse clicks inside the popup from reaching the parent
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Marking the routed MouseDown as handled stops it from bubbling to ancestors, so only
            // handlers registered to receive handled events still get it.
            popup.MouseDown += (sender, args) => args.Handled = true;
        }
    }
}
