/*
 * Builds a screen with a back button above a card that centers an image chosen by pose and a bold,
 * wrapped message, all placed in a fixed-width column.
 */
using System.Windows;
using System.Windows.Controls;
using GT.Core.Models;

namespace GT.Windows.Views;

public class MessageView : UserControl
{
    public MessageView(string back, string text, string pose)
    {
        var col = Ui.Column(720);
        // The label is the back text uppercased with invariant culture, so "history" shows as "←
        // HISTORY".
        var b = new Button { Content = "← " + back.ToUpperInvariant(), Style = Ui.S("BtnGhost"),
                             HorizontalAlignment = HorizontalAlignment.Left, Foreground = Ui.B("Blue") };
        // Clicking always opens a new HistoryView, whatever the back label says.
        b.Click += (s, e) => MainWindow.Current.Show(new HistoryView());
        col.Children.Add(b);
        var stack = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
        var img = Ui.Pingu(pose); img.HorizontalAlignment = HorizontalAlignment.Center;
        stack.Children.Add(img);
        var msg = Ui.Text(text, 15, FontWeights.Bold, "InkStrong", wrap: true);
        msg.TextAlignment = TextAlignment.Center;
        msg.Margin = new Thickness(0, 12, 0, 0);
        stack.Children.Add(msg);
        var card = Ui.Card(stack, new Thickness(32));
        card.Margin = new Thickness(0, 16, 0, 0);
        col.Children.Add(card);
        Content = Ui.Scroll(col);
    }
}
