/*
 * Factory and extension helpers build on Ui for the learn views. They create buttons and clickable
 * words that run parameterless actions, chain margin, alignment and font changes onto elements,
 * and build an FAQ list whose answers open on click. The chaining helpers change and return the
 * same element, so calls can be nested inline while building a tree.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using GT.Core.Learn;
using GT.Core.Text;

namespace GT.Windows.Views.Learn;

internal static class P
{
    public static string N(double x) => Js.ToJsString(x);

    /// <summary>
    /// The icon font is set by family name, not through a resource key as Hi does.
    /// </summary>
    public static TextBlock Icon(string glyph, double size, string brush) => new()
    {
        Text = glyph,
        FontFamily = new FontFamily("Segoe UI Symbol"),
        FontSize = size,
        Foreground = Ui.B(brush),
        HorizontalAlignment = HorizontalAlignment.Center,
        VerticalAlignment = VerticalAlignment.Center,
    };

    /// <summary>
    /// The click handler drops the sender and event arguments and just runs the action. Set upper
    /// to false to keep the text's casing.
    /// </summary>
    public static Button Btn(string text, string style, Action click, bool upper = true)
    {
        var b = new Button { Content = upper ? text.ToUpperInvariant() : text, Style = Ui.S(style) };
        b.Click += (_, _) => click();
        return b;
    }

    /// <summary>A small bold clickable word.</summary>
    public static TextBlock Link(string text, Action click, double size = 14)
    {
        var t = Ui.Text(text, size, FontWeights.Black, "PrimaryDark", false);
        t.Cursor = Cursors.Hand;
        // The action runs when the left mouse button is released over the text, and the text has
        // no keyboard focus or key handling.
        t.MouseLeftButtonUp += (_, _) => click();
        return t;
    }

    /// <summary>
    /// The font comes from the "Hindi" resource, so Ui.F's lookup rules apply.
    /// </summary>
    public static TextBlock Hi(this TextBlock t)
    {
        t.FontFamily = Ui.F("Hindi");
        return t;
    }

    /// <summary>
    /// The whole margin is replaced, and sides not passed become 0. For example, M(top: 8) also
    /// clears any earlier left margin.
    /// </summary>
    public static T M<T>(this T el, double left = 0, double top = 0, double right = 0, double bottom = 0) where T : FrameworkElement
    {
        el.Margin = new Thickness(left, top, right, bottom);
        return el;
    }

    public static TextBlock Center(this TextBlock t)
    {
        t.TextAlignment = TextAlignment.Center;
        t.HorizontalAlignment = HorizontalAlignment.Center;
        return t;
    }

    /// <summary>
    /// Only the column count is set. The UniformGrid works out the rows, so seven items in three
    /// columns make three rows.
    /// </summary>
    public static System.Windows.Controls.Primitives.UniformGrid Cols(int cols, params UIElement[] items)
    {
        var g = new System.Windows.Controls.Primitives.UniformGrid { Columns = cols };
        foreach (var i in items) g.Children.Add(i);
        return g;
    }

    public static StackPanel Faq(IEnumerable<(string q, string a)> items)
    {
        var stack = new StackPanel();
        foreach (var (q, a) in items)
        {
            var body = Hi(Ui.Text(a, 14, FontWeights.SemiBold, "Muted"));
            body.Margin = new Thickness(0, 8, 0, 0);
            // Each answer starts collapsed, so the list first shows only the questions.
            body.Visibility = Visibility.Collapsed;

            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.Children.Add(Hi(Ui.Text(q, 16, FontWeights.Black, "InkStrong")));
            var plus = Ui.Text("+", 18, FontWeights.Black, "Muted", false);
            plus.RenderTransformOrigin = new Point(0.5, 0.5);
            plus.RenderTransform = new RotateTransform(0);
            Grid.SetColumn(plus, 1);
            grid.Children.Add(plus);

            var card = Ui.Card(new StackPanel { Children = { grid, body } }, new Thickness(16));
            card.Margin = new Thickness(0, 12, 0, 0);
            card.Cursor = Cursors.Hand;
            // Each handler closes over its own body and plus glyph, so a click on one card opens
            // or closes only that card's answer.
            card.MouseLeftButtonUp += (_, _) =>
            {
                // Anything other than Visible counts as closed, so the first click opens the
                // answer and turns the "+" by 45 degrees into a cross. The next click undoes both.
                var opening = (body.Visibility != Visibility.Visible);
                body.Visibility = opening ? Visibility.Visible : Visibility.Collapsed;
                ((RotateTransform)plus.RenderTransform).Angle = opening ? 45 : 0;
            };
            stack.Children.Add(card);
        }
        return stack;
    }

    /// <summary>
    /// Returns null when the learn store has no state under the course's Id, such as a course the
    /// user has not started.
    /// </summary>
    public static CourseState? State(Course c) =>
        Store.Learn.Courses.TryGetValue(c.Id, out var s) ? s : null;
}
