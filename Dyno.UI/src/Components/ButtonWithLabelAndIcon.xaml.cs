/*
 * A WPF user control that exposes Text and Icon strings and a command as dependency properties, so
 * a containing view can bind them. When the inner button is clicked, the Button_Click handler runs
 * whatever command is bound to OnButtonClick and passes null as the command parameter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dyno.UI.Components;

/// <summary>
/// Interaction logic for ButtonWithLabelAndIcon.xaml
/// </summary>
public partial class ButtonWithLabelAndIcon : UserControl
{
    public ButtonWithLabelAndIcon()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Backed by a dependency property so it can be a binding target; it defaults to an empty
    /// string rather than null.
    /// </summary>
    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
        "Text",
        typeof(string),
        typeof(ButtonWithLabelAndIcon),
        new PropertyMetadata(""));

    public string Text
    { 
        get { return (string)GetValue(TextProperty); }
        set { SetValue(TextProperty, value); }
    }

    /// <summary>
    /// Like Text, this defaults to an empty string.
    /// </summary>
    public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
        "Icon",
        typeof(string),
        typeof(ButtonWithLabelAndIcon),
        new PropertyMetadata(""));

    public string Icon
    { 
        get { return (string)GetValue(IconProperty); }
        set { SetValue(IconProperty, value); }
    }

    /// <summary>
    /// Registered as "OnButtonClick", matching the CLR property's name, so XAML bindings to
    /// OnButtonClick find it.
    /// </summary>
    public static readonly DependencyProperty OnButtonClickProperty = DependencyProperty.Register(
        "OnButtonClick",
        typeof(ICommand),
        typeof(ButtonWithLabelAndIcon));

    public ICommand OnButtonClick
    {
        get { return (ICommand)GetValue(OnButtonClickProperty); }
        set { SetValue(OnButtonClickProperty, value); }
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
        // The null-conditional call means a click with no bound command does nothing. The command
        // always receives null as its parameter.
        OnButtonClick?.Execute(null);
    }
}
