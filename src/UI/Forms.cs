using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DrariDor.UI;

/// <summary>
/// Input fields whose placeholder is drawn as its own text layer over the box, with an optional icon.
/// </summary>
public static class Forms
{
    /// <param name="ltr">
    /// Pins the field left to right, for values such as e-mails and addresses that read that way whatever the
    /// direction of the surrounding page.
    /// </param>
    public static FrameworkElement Field(TextBox box, string placeholder, string? glyph = null, bool ltr = false)
    {
        if (ltr) box.FlowDirection = FlowDirection.LeftToRight;

        // The hint and the icon both overlay the field; without room the text would be typed straight through them.
        if (glyph is not null) box.Padding = new Thickness(44, 0, 14, 0);
        // The hint's 45 and 15 margins roughly follow the 44 and 14 padding, so the hint starts
        // where typed text would.
        return Wrap(box, placeholder, glyph, () => box.Text.Length == 0, h => box.TextChanged += (_, _) => h(), ltr);
    }

    public static FrameworkElement Password(PasswordBox box, string placeholder)
    {
        box.FlowDirection = FlowDirection.LeftToRight;             // a password is never Arabic
        return Wrap(box, placeholder, null, () => box.Password.Length == 0,
            h => box.PasswordChanged += (_, _) => h(), true);
    }

    /// <summary>
    /// The icon's side depends on the grid's flow direction, which is only known once the grid is laid out, so that
    /// part waits for <see cref="FrameworkElement.Loaded"/>.
    /// </summary>
    static FrameworkElement Wrap(Control box, string placeholder, string? glyph, Func<bool> empty,
        Action<Action> onChange, bool ltr)
    {
        var hint = Ui.Text(placeholder, 16, "Muted");
        // Clicks pass through the hint and the icon to the box underneath, so clicking on either
        // still focuses the field.
        hint.IsHitTestVisible = false;
        hint.VerticalAlignment = VerticalAlignment.Center;
        hint.Margin = new Thickness(glyph != null ? 45 : 15, 0, 15, 0);
        hint.HorizontalAlignment = HorizontalAlignment.Left;

        var g = new Grid();
        g.Children.Add(box);
        g.Children.Add(hint);

        if (glyph != null)
        {
            var icon = Ui.Glyph(glyph);
            icon.IsHitTestVisible = false;
            icon.Margin = new Thickness(16, 0, 16, 0);
            // A left-to-right box inside a right-to-left grid keeps its padding on the physical
            // left. The grid mirrors its alignments, so Right is what puts the icon on that side.
            g.Loaded += (_, _) => icon.HorizontalAlignment = ltr && g.FlowDirection == FlowDirection.RightToLeft
                ? HorizontalAlignment.Right : HorizontalAlignment.Left;
            g.Children.Add(icon);
        }

        void Show() => hint.Visibility = empty() ? Visibility.Visible : Visibility.Collapsed;

        onChange(Show);
        // Run once now so a box that already has text starts with its hint hidden.
        Show();
        return g;
    }

    /// <summary>
    /// A field together with the validation line that sits under it. The line stays hidden until given a message,
    /// and the field's border turns red along with it.
    /// </summary>
    public static (FrameworkElement Element, Action<string>) WithError(FrameworkElement field, Control box)
    {
        var error = Ui.Text("", 13, "Sale", wrap: true);
        error.Visibility = Visibility.Collapsed;
        return (Ui.V(4, field, error), message =>
        {
            // A null or empty message clears the line and returns the border to "Line".
            error.Text = message ?? "";
            error.Visibility = string.IsNullOrEmpty(message) ? Visibility.Collapsed : Visibility.Visible;
            box.SetResourceReference(Control.BorderBrushProperty, string.IsNullOrEmpty(message) ? "Line" : "Sale");
        });
    }

    public static void OnEnter(UIElement e, Action action) => e.KeyDown += (_, args) =>
    {
        // Marked handled so the Enter key stops here and does not bubble up to parent handlers.
        if (args.Key == Key.Enter) { action(); args.Handled = true; }
    };
}
