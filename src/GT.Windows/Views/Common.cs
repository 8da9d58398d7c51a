/*
 * Static helpers build WPF elements in code. They look up brushes, styles and font families by key
 * in the current application's resources, so each call needs a running Application whose resources
 * define those keys. Text is the base element: the heading helpers call it with fixed sizes,
 * weights and brush keys, and Chip uses it for its label. ComingSoonView combines Column, Pingu,
 * H1, Lead and Scroll into a centred placeholder page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GT.Windows.Views;

/// <summary>Reusable markup helpers.</summary>
public static class Ui
{
    /// <summary>
    /// FindResource throws when the key is not found, and the cast throws when the resource has
    /// another type, so a mistyped key fails at element creation rather than rendering blank.
    /// </summary>
    public static Brush B(string key) => (Brush)Application.Current.FindResource(key);
    public static Style S(string key) => (Style)Application.Current.FindResource(key);
    public static FontFamily F(string key) => (FontFamily)Application.Current.FindResource(key);

    /// <summary>
    /// The brush is passed as a resource key, not a Brush. A null weight falls back to SemiBold, so
    /// callers only pass a weight to change it.
    /// </summary>
    public static TextBlock Text(string text, double size = 14, FontWeight? weight = null,
        string brush = "Ink", bool wrap = true) => new()
    {
        Text = text,
        FontSize = size,
        FontWeight = weight ?? FontWeights.SemiBold,
        Foreground = B(brush),
        TextWrapping = wrap ? TextWrapping.Wrap : TextWrapping.NoWrap,
    };

    public static TextBlock H1(string text) => Text(text, 32, FontWeights.Black, "InkStrong");
    public static TextBlock H2(string text) => Text(text, 22, FontWeights.Black, "InkStrong");
    public static TextBlock Eyebrow(string text) => Text(text.ToUpperInvariant(), 11, FontWeights.Black, "Muted");
    public static TextBlock Lead(string text) => Text(text, 17, FontWeights.SemiBold, "Muted");

    public static Border Card(UIElement child, Thickness? padding = null)
    {
        var border = new Border { Style = S("Card"), Child = child };
        // The padding is applied only when given, so without it the "Card" style keeps control of
        // the padding.
        if (padding is { } p) border.Padding = p;
        return border;
    }

    public static Button Button(string text, string style, RoutedEventHandler? click)
    {
        var b = new Button { Content = text.ToUpperInvariant(), Style = S(style) };
        if (click != null) b.Click += click;
        return b;
    }

    public static Image Pingu(string pose, double size = 110)
    {
        var image = new Image
        {
            Width = size,
            Height = size,
            Stretch = Stretch.Uniform,
        };
        // Any exception while creating the bitmap is caught, so the image is still returned at the
        // requested size, just with no Source.
        try
        {
            image.Source = new BitmapImage(new Uri($"pack://application:,,,/Assets/pingu/{pose}.png"));
        }
        catch (Exception)
        {
        }
        RenderOptions.SetBitmapScalingMode(image, BitmapScalingMode.HighQuality);
        return image;
    }

    /// <summary>
    /// A corner radius of 999 is larger than any chip height, so both ends are fully round. A null
    /// background gives plain white instead of a resource lookup. The label does not wrap.
    /// </summary>
    public static Border Chip(string text, string fg = "Muted", string? bg = null, string line = "Line") => new()
    {
        CornerRadius = new CornerRadius(999),
        BorderThickness = new Thickness(2),
        BorderBrush = B(line),
        Background = bg == null ? Brushes.White : B(bg),
        Padding = new Thickness(10, 2, 10, 3),
        Margin = new Thickness(0, 0, 6, 6),
        Child = Text(text, 12, FontWeights.ExtraBold, fg, false),
    };

    public static ScrollViewer Scroll(UIElement content) => new()
    {
        Content = content,
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
        Focusable = false,
    };

    /// <summary>Minimal **bold** rendering for static copy.</summary>
    public static TextBlock Rich(string text, double size, Brush? fg = null)
    {
        var block = new TextBlock { FontSize = size, TextWrapping = TextWrapping.Wrap, Foreground = fg ?? B("ExText") };
        // Splitting on "**" makes every odd-indexed part the text between a pair of markers. For
        // example, "a **b** c" gives ["a ", "b", " c"], and only "b" at index 1 is bold. With an
        // unmatched marker, everything after it is bold.
        var parts = text.Split(new[] { "**" }, StringSplitOptions.None);
        for (var i = 0; i < parts.Length; i++)
        {
            // Empty parts, such as those from a leading "**" or from "****", are skipped but still
            // counted, so the odd and even pattern of the later parts holds.
            if (parts[i].Length == 0) continue;
            Inline run = new Run(parts[i]);
            block.Inlines.Add(i % 2 == 1 ? new Bold(run) : run);
        }
        return block;
    }

    /// <summary>
    /// The default max width is 1152. Callers can narrow it, as the placeholder does with 720.
    /// </summary>
    public static StackPanel Column(double maxWidth = 1152) => new()
    {
        MaxWidth = maxWidth,
        Margin = new Thickness(24, 28, 24, 48),
    };
}

/// <summary>A calm placeholder for screens that are not built for this app yet.</summary>
public class ComingSoonView : System.Windows.Controls.UserControl
{
    public ComingSoonView(string title, string what)
    {
        var panel = Ui.Column(720);
        panel.HorizontalAlignment = HorizontalAlignment.Center;
        panel.Children.Add(Ui.Pingu("cozy", 160));
        var t = Ui.H1(title);
        t.TextAlignment = TextAlignment.Center;
        t.Margin = new Thickness(0, 12, 0, 8);
        panel.Children.Add(t);
        // The caller's text is followed directly by a fixed sentence, so "what" should end with
        // its own punctuation.
        var p = Ui.Lead(what + " Coming soon in the Windows app: it is on the website today.");
        p.TextAlignment = TextAlignment.Center;
        panel.Children.Add(p);
        Content = Ui.Scroll(panel);
    }
}
