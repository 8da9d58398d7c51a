/*
 * Plays a one-shot confetti animation over the main window. It lays a click-through canvas across
 * every row of the root grid and fills it with coloured rectangles and circles: some are launched
 * from both bottom corners and others fall from above the top edge. A render-frame callback
 * advances a gravity-and-drag simulation, moves and rotates each shape, and fades the canvas. Once
 * the run time has passed, the callback unhooks itself and removes the canvas.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace GT.Windows.Views
{
    // Confetti. Pieces fall with gravity and air resistance, and
    // fade out over the last 0.8 seconds so they don't just cut off.
    public static class Confetti
    {
        private static readonly string[] Tokens = { "Primary", "Yellow", "Pink", "Orange", "Blue", "Purple", "Teal" };
        private static readonly Random Rng = new Random();

        // --motion plays confetti even when the system has client area animation turned off.
        public static bool Force = Array.IndexOf(Environment.GetCommandLineArgs(), "--motion") > 0;

        /// <summary>
        /// Uniform random value from a up to b.
        /// </summary>
        internal static double Between(double a, double b) => a + Rng.NextDouble() * (b - a);

        private sealed class Piece
        {
            public double X, Y, Vx, Vy, Size, Rot, Vr;
            public Shape Shape;
            public RotateTransform Turn;
        }

        public static void Play(bool big = false)
        {
            var root = MainWindow.Current?.Root;
            // Nothing plays without a window root, or when client-area animation is off and motion
            // is not forced.
            if (root == null || (!SystemParameters.ClientAreaAnimation && !Force)) return;
            var w = root.ActualWidth;
            var h = root.ActualHeight;
            // Before layout the root has no size, so there is no area to launch pieces into.
            if (w <= 0 || h <= 0) return;

            var canvas = new Canvas { IsHitTestVisible = false, ClipToBounds = true };
            // Spanning all rows (at least one) stretches the overlay over the whole root grid, and
            // Z-index 100 keeps it above the window's other children.
            Grid.SetRowSpan(canvas, Math.Max(1, root.RowDefinitions.Count));
            Panel.SetZIndex(canvas, 100);
            root.Children.Add(canvas);

            var pieces = new List<Piece>();
            var spread = big ? 70 : 45;
            var burst = big ? 90 : 40;
            // Each spread step adds one piece from each bottom corner, moving inward and upward. A
            // normal run has 90 corner pieces plus 40 from above the top (130 in all); a big run
            // has 140 plus 90 (230).
            for (var i = 0; i < spread; i++) { Add(0, h, Between(7, 17), -Between(13, 25)); Add(w, h, -Between(7, 17), -Between(13, 25)); }
            for (var i = 0; i < burst; i++) Add(Between(0, w), Between(-h * 0.4, -10), Between(-2, 2), Between(2, 5));

            var start = DateTime.UtcNow;
            var total = big ? 5000 : 3500;
            // Step physics in whole 60 fps frames, however often the renderer fires.
            double done = 0;
            EventHandler tick = null;
            tick = (s, e) =>
            {
                var at = (DateTime.UtcNow - start).TotalMilliseconds;
                // The number of frames due is elapsed milliseconds divided by 1000/60, with
                // elapsed time capped at total. For example, 50 ms gives 3 frames due, so if one
                // was done already, two more run now. This keeps the speed the same whatever the
                // render rate.
                while (done < Math.Min(at, total) / (1000.0 / 60.0))
                {
                    foreach (var p in pieces)
                    {
                        // Each frame, gravity adds 0.38 to vertical speed, drag removes 0.8% of
                        // both speeds, then position and angle advance.
                        p.Vy += 0.38; p.Vx *= 0.992; p.Vy *= 0.992; p.X += p.Vx; p.Y += p.Vy; p.Rot += p.Vr;
                    }
                    done++;
                }
                // Opacity stays 1 until the last 800 ms, then falls linearly to 0; 400 ms before
                // the end it is 0.5.
                var left = Math.Min(1, Math.Max(0, (total - at) / 800));
                canvas.Opacity = left;
                foreach (var p in pieces)
                {
                    Canvas.SetLeft(p.Shape, p.X - p.Shape.Width / 2);
                    Canvas.SetTop(p.Shape, p.Y - p.Shape.Height / 2);
                    // Angles are simulated in radians and converted to degrees for the transform.
                    p.Turn.Angle = p.Rot * 180 / Math.PI;
                }
                if (at >= total) { CompositionTarget.Rendering -= tick; root.Children.Remove(canvas); }
            };
            CompositionTarget.Rendering += tick;

            void Add(double x, double y, double vx, double vy)
            {
                // Sizes run from 6 to 11, the start angle is anywhere in a full turn of about 6.28
                // radians, and spin is up to 0.25 radians per frame either way.
                var p = new Piece { X = x, Y = y, Vx = vx, Vy = vy, Size = Between(6, 11), Rot = Between(0, 6.28), Vr = Between(-0.25, 0.25) };
                var fill = Ui.B(Tokens[Rng.Next(Tokens.Length)]);
                p.Turn = new RotateTransform();
                // About a quarter of pieces are circles; the rest are rectangles half as tall as
                // they are wide.
                p.Shape = Rng.NextDouble() < 0.25 ? (Shape)new Ellipse { Width = p.Size, Height = p.Size, Fill = fill }
                                                  : new Rectangle { Width = p.Size, Height = p.Size / 2, Fill = fill };
                p.Shape.RenderTransformOrigin = new Point(0.5, 0.5);
                p.Shape.RenderTransform = p.Turn;
                canvas.Children.Add(p.Shape);
                pieces.Add(p);
            }
        }
    }
}
