/*
 * Shows a notice that too little typing has been done to tell which keys need work, with a single
 * button back to the course map; all text is passed as English and Hindi pairs to t.
 */
using System.Windows;
using System.Windows.Controls;
using GT.Core.Learn;

namespace GT.Windows.Views.Learn
{
    public class NotEnoughView : UserControl
    {
        public NotEnoughView(Course c)
        {
            var t = LearnWidgets.TFor(c);
            var col = new StackPanel
            {
                MaxWidth = 576, Margin = new Thickness(16, 48, 16, 48),
                HorizontalAlignment = HorizontalAlignment.Center,
            };
            col.Children.Add(Ui.Pingu("camera", 110));
            col.Children.Add(
                P.M(P.Center(Ui.Text(t("Not enough typing yet", "अभी काफ़ी टाइपिंग नहीं हुई"), 24, FontWeights.Black, "InkStrong", true)), 0, 12, 0, 0));
            col.Children.Add(
                P.M(P.Center(Ui.Text(t("Finish a few lessons first. Then we can tell which keys need work.",
                    "पहले कुछ लेसन पूरे करें। फिर हम बता पाएंगे कि किन बटनों पर काम करना है।"),
                    15, FontWeights.SemiBold, "Muted", true)), 0, 4, 0, 20));
            // Same course map route that the intro's close button uses.
            var back = P.Btn(t("Course map", "कोर्स मैप"), "BtnPrimary", () => Nav.Go("/learn/" + c.Id), true);
            back.HorizontalAlignment = HorizontalAlignment.Center;
            col.Children.Add(back);
            Content = Ui.Scroll(col);
        }
    }
}
