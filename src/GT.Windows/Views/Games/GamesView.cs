/*
 * Builds the games tab: a centered banner with a mascot image, a heading and an intro line, then a
 * grid of clickable game cards, all wrapped by Ui.Scroll. The constructor assembles the layout
 * once, calling Card for each game with a route, a cover key, a title, a description and a tag
 * chip text. Card loads its art through Cover, which maps the key to a pack resource path. Each
 * card's mouse handlers swap its border brush and scale the ScaleTransform set on its cover, and a
 * left-button release passes the card's route to Nav.Go. Text pairs go to L.T as English and Hindi
 * variants.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GT.Windows.Views.Learn;
using static GT.Windows.Views.Learn.P;

namespace GT.Windows.Views.Games
{
    /// <summary>Games tab: cards for Vocab Racer, A to Z, Typing Race, Bubbles and WordTris.</summary>
    public class GamesView : UserControl
    {
        public GamesView()
        {
            StackPanel stack = Ui.Column(1024);

            // A friendly banner up top, with Pingu cheering.
            StackPanel head = new StackPanel { HorizontalAlignment = System.Windows.HorizontalAlignment.Center };
            Image pingu = Ui.Pingu("cheer", 120);
            pingu.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            head.Children.Add(pingu);
            head.Children.Add(P.Center(Ui.H1(L.T("Typing games", "टाइपिंग गेम्स"))).M(top: 12));
            TextBlock intro = P.Center(P.Hi(Ui.Text(L.T("Short, fun rounds that make your fingers faster. Every game has a leaderboard.",
                "छोटे, मज़ेदार राउंड जो आपकी उंगलियाँ तेज़ बनाते हैं। हर गेम का अपना लीडरबोर्ड है।"),
                16, FontWeights.Bold, "Muted", true)));
            // The cap of 576 keeps the intro wrapping as a narrow centered block.
            intro.MaxWidth = 576;
            head.Children.Add(intro.M(top: 8));
            stack.Children.Add(head);

            // Three columns with five cards give a full first row and a second row of two, leaving
            // one empty cell. The -10 side margins cancel the 10 margin each card carries, so the
            // outer card edges line up with the banner above.
            UniformGrid grid = new UniformGrid { Columns = 3, Margin = new Thickness(-10, 30, -10, 0) };
            grid.Children.Add(Card("/games/vocab-racer", "vocab",
                "Vocab Racer", L.T("Type exam words against the clock: one-word substitutions, idioms, synonyms, पर्यायवाची, मुहावरे. Learn while you type.", "घड़ी से रेस लगाकर परीक्षा के शब्द टाइप करें: एक शब्द, मुहावरे, पर्यायवाची, विलोम। टाइप करते-करते सीखें।"),
                L.T("SSC · Railway", "SSC · रेलवे")));
            grid.Children.Add(Card("/games/a-to-z", "atoz",
                "A to Z", L.T("Type the whole alphabet as fast as you can. Hindi: स्वर and व्यंजन on your keyboard.", "पूरी वर्णमाला जितनी तेज़ हो सके टाइप करें। हिंदी में: स्वर और व्यंजन, आपके कीबोर्ड पर।"),
                L.T("Beat your time", "अपना समय हराइए")));
            grid.Children.Add(Card("/games/typing-race", "race",
                "Typing Race", L.T("Race other students car against car on exam words. Pick your car.", "परीक्षा के शब्दों पर दूसरे छात्रों से कार रेस। अपनी कार चुनिए।"),
                L.T("Race", "रेस")));
            grid.Children.Add(Card("/games/bubbles", "bubbles",
                "Bubbles", L.T("Pop floating bubbles by typing their letters, in English or Hindi. Every level is faster. On a phone, just tap.", "बुलबुलों के अक्षर टाइप करके उन्हें फोड़ें। हर लेवल तेज़। फ़ोन पर बस टैप करें।"),
                L.T("New", "नया")));
            grid.Children.Add(Card("/games/wordtris", "wordtris",
                "WordTris", L.T("Words fall and stack like Tetris blocks. Type them away before the pit fills. Exam words too.", "शब्द टेट्रिस ब्लॉक की तरह गिरकर ढेर बनाते हैं। गड्ढा भरने से पहले उन्हें टाइप करें। परीक्षा के शब्द भी।"),
                L.T("New", "नया")));
            stack.Children.Add(grid);

            Content = Ui.Scroll(stack);
        }

        /// <summary>Each game has its own cover image, shipped as a pack resource.</summary>
        public static Image Cover(string game) => new Image
        {
            Source = new BitmapImage(new Uri("pack://application:,,,/Assets/games/" + game + ".png")),
            Stretch = Stretch.Uniform,
        };

        /// <summary>A game is a chunky card: cover art on top, the title and description below, a tag chip
        /// and a play label at the foot; hovering highlights the border and zooms the cover.</summary>
        private static FrameworkElement Card(string href, string game, string title, string text, string tag)
        {
            Image cover = Cover(game);
            // ClipToBounds trims to the rectangular bounds only, which keeps the zoomed cover
            // inside the wrap. The rounded corners come from the clip set on inner further down.
            Border coverWrap = new Border
            {
                ClipToBounds = true,
                Child = cover,
                CornerRadius = new CornerRadius(14, 14, 0, 0),
            };

            DockPanel inner = new DockPanel();
            // A centered origin makes the zoom grow evenly: at 1.03 a 300-pixel-wide cover gains
            // 4.5 pixels on each side.
            cover.RenderTransformOrigin = new Point(0.5, 0.5);
            // The hover handlers cast RenderTransform back to ScaleTransform, so it must stay this
            // type.
            cover.RenderTransform = new ScaleTransform(1, 1);

            DockPanel panel = new DockPanel { Margin = new Thickness(20) };
            // With LastChildFill off, the right-docked play label stays at the right edge and the
            // chip keeps the default left dock.
            DockPanel foot = new DockPanel { LastChildFill = false, Margin = new Thickness(0, 16, 0, 0) };
            // The footer is added before body so that body, as the last child, fills the space
            // between the cover and the footer.
            DockPanel.SetDock(foot, Dock.Bottom);
            foot.Children.Add(Ui.Chip(tag, "PrimaryDark", "PrimarySoft", "Primary"));
            // ToUpperInvariant changes only the English text; Devanagari has no letter case, so
            // the Hindi label passes through as written.
            TextBlock play = Ui.Text(L.T("Play", "खेलें").ToUpperInvariant() + "  →", 14, FontWeights.ExtraBold, "Blue", false);
            play.VerticalAlignment = VerticalAlignment.Center;
            DockPanel.SetDock(play, Dock.Right);
            foot.Children.Add(play);
            panel.Children.Add(foot);

            StackPanel body = new StackPanel();
            body.Children.Add(Ui.Text(title, 20, FontWeights.Black, "InkStrong", true));
            body.Children.Add(P.Hi(Ui.Text(text, 14, FontWeights.SemiBold, "Muted", true)).M(top: 4));
            panel.Children.Add(body);

            // The cover wrap is docked top and added first; panel comes last and fills the rest of
            // the card.
            DockPanel.SetDock(coverWrap, Dock.Top);
            inner.Children.Add(coverWrap);
            inner.Children.Add(panel);
            // The inner box is the only thing that decides where the corners are, so anything that
            // fills a corner below clips a touch inside that rounding.
            inner.SizeChanged += (s, e) => inner.Clip = new RectangleGeometry(new System.Windows.Rect(e.NewSize), 14, 14);

            // An outer radius of 16 minus the 2-pixel side border leaves 14 inside, matching the
            // cover wrap's top corners and the clip on inner. The 4-pixel bottom border draws a
            // thicker lower edge.
            Border card = new Border
            {
                Child = inner,
                Background = Ui.B("Surface"),
                BorderBrush = Ui.B("Line"),
                BorderThickness = new Thickness(2, 2, 2, 4),
                CornerRadius = new CornerRadius(16),
                Margin = new Thickness(10),
                Cursor = Cursors.Hand,
            };
            // Both scale axes are set together so the cover zooms without distortion.
            card.MouseEnter += (s, e) => { card.BorderBrush = Ui.B("Blue"); ((ScaleTransform)cover.RenderTransform).ScaleX = ((ScaleTransform)cover.RenderTransform).ScaleY = 1.03; };
            // Leaving restores the Line brush and scale 1, undoing exactly what MouseEnter set.
            card.MouseLeave += (s, e) => { card.BorderBrush = Ui.B("Line"); ((ScaleTransform)cover.RenderTransform).ScaleX = ((ScaleTransform)cover.RenderTransform).ScaleY = 1; };
            // Navigation happens on button release, passing this card's own route, such as
            // "/games/bubbles".
            card.MouseLeftButtonUp += (s, e) => Nav.Go(href);
            return card;
        }
    }
}
