/*
 * Keeps the race game's list of real cars and turns skin strings into pictures. A real-car skin is
 * the text "car:<id>:<hex>", which CarSkin builds and ParseCarSkin reads back; any other string is
 * treated as a cartoon skin id from Skins. The car list comes from the bundled JSON catalog until
 * Load's server request returns a list. After that, Now gives the server's cars that the catalog
 * also has, sorted by Order. Pic turns a skin into a frozen image: either catalog art tinted
 * through a grey mask, or a cartoon built from geometry. Each result goes into the shared Pics
 * cache, and DrivingSkin and Image are the entry points that tie these together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GT.Core.Games;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GT.Windows.Views.Games
{
    /// <summary>
    /// The race game's cars. Reads the bundled catalog Assets/cars/cars.json. Once the
    /// server's car list has loaded, only the cars that are both on it and in the catalog
    /// are offered. Also draws the cars: real art tinted in a chosen paint, or a cartoon
    /// skin.
    /// </summary>
    public static class RaceCars
    {
        // Skin key for a real car in one paint colour: "car:<id>:<hex without #>".
        public static string CarSkin(string id, string hex) => "car:" + id + ":" + hex.Replace("#", "").ToLowerInvariant();

        /// <summary>
        /// The pattern accepts an id of 2 to 41 lowercase letters, digits and hyphens that does not
        /// start with a hyphen, then exactly six lowercase hex digits. CarSkin lowercases only the
        /// colour, so an id with capitals, or a colour not in #rrggbb form, makes a key this
        /// rejects. Example: CarSkin("gt-86", "#B3121B") gives "car:gt-86:b3121b", which parses
        /// back to ("gt-86", "#b3121b").
        /// </summary>
        static readonly Regex SkinRe = new Regex("^car:([a-z0-9][a-z0-9-]{1,40}):([0-9a-f]{6})$");
        public static (string Id, string Hex)? ParseCarSkin(string skin)
        {
            // A null skin gives no match object, so the result is null rather than an exception.
            // The colour comes back with its "#" restored so it can go straight to the colour
            // converter.
            var m = skin == null ? null : SkinRe.Match(skin);
            return m != null && m.Success ? (m.Groups[1].Value, "#" + m.Groups[2].Value) : ((string Id, string Hex)?)null;
        }

        /// <summary>
        /// Set on the first read of Bundled and never reloaded.
        /// </summary>
        static List<RealCar> _bundled;
        static List<RealCar> Bundled
        {
            get
            {
                if (_bundled != null) return _bundled;
                // Any failure here is caught and leaves an empty list, including a missing
                // resource, bad JSON or a null result from deserialising. That empty list is
                // cached too, so a broken catalog is not retried and every catalog lookup then
                // finds nothing.
                try
                {
                    var uri = new Uri("pack://application:,,,/Assets/cars/cars.json");
                    using (var sr = new StreamReader(Application.GetResourceStream(uri).Stream))
                    {
                        // A catalog without a "cars" field gives an empty list rather than null.
                        _bundled = JsonConvert.DeserializeObject<CarFile>(sr.ReadToEnd()).Cars ?? new List<RealCar>();
                    }
                }
                catch { _bundled = new List<RealCar>(); }
                return _bundled;
            }
        }

        /// <summary>
        /// Stays null until the server answers with a list; until then Now uses the catalog.
        /// </summary>
        static List<RealCar> _listed;
        /// <summary>
        /// Each call sorts into a new list, so callers may change the result without touching
        /// either source. OrderBy is stable, so cars with equal Order keep their source order.
        /// </summary>
        public static List<RealCar> Now => (_listed ?? Bundled).OrderBy(c => c.Order).ToList();

        // Asks the server once for its car list. When the server gives no answer, the
        // bundled catalog stays in use.
        static Task _loading;
        /// <summary>
        /// Every caller gets the same task, so the request runs only once even when Load is called
        /// again before it finishes. A task that ended in an exception is also kept and returned
        /// again.
        /// </summary>
        public static Task Load() { return _loading ?? (_loading = LoadNow()); }
        static async Task LoadNow()
        {
            var got = await Services.Api.Cars();
            // Only entries whose Id is also in the catalog are kept, and the kept objects are the
            // server's, not the catalog's. An empty server list makes Now empty, and DrivingSkin
            // then returns null.
            if (got != null) _listed = got.Where(c => Bundled.Any(b => b.Id == c.Id)).ToList();
        }

        // Only free cars count as owned.
        public static bool OwnsCar(RealCar car)
        {
            return car.Price == 0;
        }

        // The first free car in the list.
        public static RealCar DefaultCar(List<RealCar> list)
        {
            // Returns null when no car in the list has price 0.
            return list.FirstOrDefault(c => c.Price == 0);
        }

        // The skin the game should drive: the chosen one if it is an owned car that is
        // still listed, otherwise the default car in its own colour.
        public static string DrivingSkin(string chosen)
        {
            var cars = Now;
            if (cars.Count == 0) return null;
            // A string that is not a real-car key gives null here, so a cartoon id such as "red"
            // never matches a car.
            var picked = ParseCarSkin(chosen);
            var chosenCar = picked != null ? cars.FirstOrDefault(c => c.Id == picked.Value.Id): null;
            // The chosen string comes back unchanged, colour included. Example: "car:x:0e7490"
            // with car x listed at price 0 returns as is. A null, a cartoon id, a priced car or
            // one missing from Now all fall through to the default.
            if (chosenCar != null && OwnsCar(chosenCar)) return chosen;
            var car = DefaultCar(cars);
            // The default car is painted in its own Color field through CarSkin, so that field
            // must be a #rrggbb string for the key to parse later.
            return car == null ? null : CarSkin(car.Id, car.Color);
        }

        /// <summary>
        /// Body and TopC are token names passed to B, and Pattern picks the drawing branch in
        /// CartoonSide and CartoonTop. The first entry is the fallback SkinById returns for an
        /// unknown id.
        /// </summary>
        public static readonly Skin[] Skins = new[]
        {
            new Skin { Id = "red",      En = "Red",                 Hi = "लाल",                          Body = "Red",        TopC = "RedDark",  Pattern = "plain",    Price = 0 },
            new Skin { Id = "blue",     En = "Blue",                Hi = "नीली",                         Body = "Blue",       TopC = "BlueDark", Pattern = "plain",    Price = 0 },
            new Skin { Id = "green",    En = "Green",               Hi = "हरी",                          Body = "Green",      TopC = "GreenDark",Pattern = "plain",    Price = 0 },
            new Skin { Id = "purple",   En = "Purple",              Hi = "बैंगनी",                       Body = "Purple",     TopC = "Ink",      Pattern = "plain",    Price = 0 },
            new Skin { Id = "taxi",     En = "Kaali-Peeli Taxi",    Hi = "काली-पीली टैक्सी",             Body = "Yellow",     TopC = "InkStrong",Pattern = "taxi",     Price = 1900 },
            new Skin { Id = "rickshaw", En = "Auto Rickshaw",       Hi = "ऑटो रिक्शा",                   Body = "Green",      TopC = "Yellow",   Pattern = "rickshaw", Price = 1900 },
            new Skin { Id = "flame",    En = "Flames",              Hi = "आग",                           Body = "RedDark",    TopC = "InkStrong",Pattern = "flame",    Price = 1900 },
            new Skin { Id = "neon",     En = "Neon",                Hi = "नियॉन",                        Body = "InkStrong",  TopC = "Ink",      Pattern = "neon",     Price = 1900 },
            new Skin { Id = "galaxy",   En = "Galaxy",              Hi = "गैलेक्सी",                     Body = "Purple",     TopC = "InkStrong",Pattern = "galaxy",   Price = 1900 },
            new Skin { Id = "pingu",    En = "Pingu Kart",          Hi = "पिंगू कार्ट",                  Body = "BlueDark",   TopC = "InkStrong",Pattern = "pingu",    Price = 2900 },
            new Skin { Id = "gold",     En = "Gold",                Hi = "गोल्ड",                        Body = "YellowDark", TopC = "Yellow",   Pattern = "gold",     Price = 4900 },
        };

        /// <summary>
        /// Pic uses this when a real-car skin can't be drawn; it is the id of Skins[0].
        /// </summary>
        public const string DefaultSkin = "red";

        public const bool SkinShopOpen = false;

        // Paint colours with English and Hindi names.
        public static readonly (string Hex, string En, string Hi)[] Paints = new[]
        {
            ("#b3121b","Racing red","रेसिंग लाल"),("#1d4ed8","Royal blue","रॉयल नीला"),
            ("#0f172a","Midnight black","काला"),("#f1f5f9","Pearl white","सफ़ेद"),
            ("#9ca3af","Silver","सिल्वर"),("#facc15","Sunshine yellow","पीला"),
            ("#ea580c","Sunset orange","नारंगी"),("#15803d","British green","हरा"),
            ("#7c3aed","Purple","बैंगनी"),("#0e7490","Ocean teal","टील"),
        };

        static readonly Random Rnd = new Random();
        /// <summary>
        /// Picks one of the Paints hex strings at random, each equally likely, in the form CarSkin
        /// takes.
        /// </summary>
        public static string RandomPaint() { return Paints[Rnd.Next(Paints.Length)].Hex; }

        /// <summary>
        /// Real-car entries are keyed "id:#hex:True" or "id:#hex:False" and may hold null for art
        /// that failed. Cartoon entries are keyed "top:" or "side:" plus the skin string.
        /// </summary>
        static readonly Dictionary<string, ImageSource> Pics = new Dictionary<string, ImageSource>();

        static BitmapSource LoadArt(string name, System.Windows.Media.PixelFormat f)
        {
            var bmp = new BitmapImage();
            bmp.BeginInit();
            bmp.UriSource = new Uri("pack://application:,,,/Assets/cars/" + name + ".png");
            // OnLoad decodes the file during EndInit, so a missing or unreadable file throws here,
            // inside RealPic's try.
            bmp.CacheOption = BitmapCacheOption.OnLoad;
            bmp.EndInit();
            // Converting to the requested format fixes the byte layout RealPic reads: four bytes
            // per pixel for Bgra32, one for Gray8.
            return new FormatConvertedBitmap(bmp, f, null, 0);
        }

        /// <summary>
        /// Throws for a string the converter can't read; RealPic catches that as a failed picture.
        /// </summary>
        static Color Hex(string hex) { return (Color)ColorConverter.ConvertFromString(hex); }

        // One car's art tinted in the given colour wherever its mask allows; the result is
        // cached, and null (also cached) when the art can't be loaded.
        static ImageSource RealPic(RealCar car, string color, bool top)
        {
            // The colour text is part of the key, so each car, paint and view is baked once.
            var key = car.Id + ":" + color + ":" + top;
            ImageSource cached;
            if (Pics.TryGetValue(key, out cached)) return cached;
            // Any exception while loading, converting or painting stores null under the key. The
            // failing art is then not retried, and Pic falls back to the cartoon.
            try
            {
                var view = top ? "top" : "card";
                var art = LoadArt(car.Id + "-" + view, PixelFormats.Bgra32);
                // Each view needs two files, such as "<id>-top" and "<id>-topMask". The mask's
                // grey level sets how strongly each pixel takes the paint.
                var mask = LoadArt(car.Id + "-" + view + "Mask", PixelFormats.Gray8);
                var w = art.PixelWidth; var h = art.PixelHeight;
                var px = new byte[w * h * 4];
                art.CopyPixels(px, w * 4, 0);
                var m = new byte[mask.PixelWidth * mask.PixelHeight];
                mask.CopyPixels(m, mask.PixelWidth, 0);
                var rgb = Hex(color);
                // Each mask byte matches one four-byte art pixel. The loop stops at whichever
                // buffer ends first, so the mask lines up with the art only when both have the
                // same size.
                for (int i = 0, p = 0; i < px.Length && p < m.Length; i += 4, p++)
                {
                    double t = m[p] / 255.0;
                    // Where the mask is black the pixel is left as it is.
                    if (t == 0) continue;
                    // Each channel is scaled by 1 - t + t*c/255, a blend between leaving it as is
                    // (t = 0) and multiplying by the paint (t = 1), which keeps the art's shading.
                    // Example: blue byte 200 under a full mask with paint #b3121b (blue 27)
                    // becomes 21. Under mask 128 (t about 0.502) the factor is about 0.551, so it
                    // becomes 110. Bytes run B, G, R and alpha is left alone.
                    px[i]     = (byte)(px[i]     * (1 - t + t * rgb.B / 255.0));
                    px[i + 1] = (byte)(px[i + 1] * (1 - t + t * rgb.G / 255.0));
                    px[i + 2] = (byte)(px[i + 2] * (1 - t + t * rgb.R / 255.0));
                }
                var baked = BitmapSource.Create(w, h, 96, 96, PixelFormats.Bgra32, null, px, w * 4);
                // Frozen so the cached bitmap can be shared and read from any thread.
                baked.Freeze();
                return Pics[key] = baked;
            }
            catch { return Pics[key] = null; }
        }

        public static ImageSource Top(string skin) { return Pic(skin, true); }
        public static ImageSource Side(string skin) { return Pic(skin, false); }
        static ImageSource Pic(string skin, bool top)
        {
            // A real-car skin draws that car's art in its colour; when the car isn't in the
            // catalog or its art can't be drawn, the default cartoon skin is used instead.
            var sel = ParseCarSkin(skin);
            if (sel != null)
            {
                // The car is looked up in the whole catalog, not in Now, so a saved skin for a car
                // the server no longer lists still draws.
                var picked = Bundled.FirstOrDefault(c => c.Id == sel.Value.Id);
                var real = picked != null ? RealPic(picked, sel.Value.Hex, top) : null;
                if (real != null) return real;
                // Replacing the skin sends a failed real car down the cartoon path, under the
                // default's cache key.
                skin = DefaultSkin;
            }
            var key = (top ? "top:" : "side:") + skin;
            ImageSource cached;
            if (Pics.TryGetValue(key, out cached) && cached != null) return cached;
            // An unknown skin id still gets its own cache key, but SkinById draws it as Skins[0].
            var d = new DrawingImage(top ? CartoonTop(SkinById(skin)) : CartoonSide(SkinById(skin)));
            d.Freeze();
            return Pics[key] = d;
        }

        public static Skin SkinById(string id)
        {
            // Any id without a match, null included, gives the first skin.
            return Skins.FirstOrDefault(s => s.Id == id) ?? Skins[0];
        }

        /// <summary>
        /// Forwards to Ui.B; both cartoon builders cast some of its results to SolidColorBrush.
        /// </summary>
        static Brush B(string token) { return Ui.B(token); }
        static Geometry G(string path) { return Geometry.Parse(path); }
        /// <summary>
        /// A rounded rectangle with the same corner radius on both axes.
        /// </summary>
        static Geometry R(double x, double y, double w, double h, double r) { return new RectangleGeometry(new Rect(x, y, w, h), r, r); }
        static Geometry Circle(double x, double y, double r) { return new EllipseGeometry(new Point(x, y), r, r); }

        /// <summary>
        /// Children draw in the order they are added, so later ones cover earlier ones: shadow,
        /// body, clipped pattern, outline, windows, extras, lamps, wheels.
        /// </summary>
        static Drawing CartoonSide(Skin s)
        {
            var body = G("M44 10 L68 10 L78 21 L92 22 A4 4 0 0 1 92 30 L84 30 A9 9 0 0 0 66 30 L34 30 A9 9 0 0 0 16 30 L8 30 A4 4 0 0 1 8 22 L22 21 L32 10 Z");
            var ink = B("InkStrong");
            var glass = B("BlueSoft");
            var g = new DrawingGroup();
            // A transparent rectangle over the whole canvas fixes the drawing's bounds at 96x42,
            // so the image keeps one size whatever the pattern covers.
            g.Children.Add(new GeometryDrawing(Brushes.Transparent, null, new RectangleGeometry(new Rect(0, 0, 96, 42))));
            // The shadow gets a new brush in the ink colour, so its 0.15 opacity is not set on the
            // brush B returned. The cast needs that brush to be a SolidColorBrush.
            g.Children.Add(new GeometryDrawing(new SolidColorBrush(((SolidColorBrush)ink).Color) { Opacity = 0.15 }, null, new EllipseGeometry(new Point(49, 39), 42, 2.5)));
            g.Children.Add(new GeometryDrawing(B(s.Body), null, body));
            // Pattern shapes go into a group clipped to the body outline, so stripes drawn across
            // the full width show only on the body.
            var inner = new DrawingGroup { ClipGeometry = body };
            // A pattern with no case here, such as "pingu", adds nothing to the clipped group;
            // pingu is drawn after the windows instead.
            switch (s.Pattern)
            {
                case "plain": inner.Children.Add(new GeometryDrawing(B(s.TopC), null, R(0, 24, 96, 3, 0))); break;
                case "taxi": inner.Children.Add(new GeometryDrawing(B(s.TopC), null, R(0, 25, 96, 8, 0))); break;
                case "rickshaw": inner.Children.Add(new GeometryDrawing(B(s.TopC), null, G("M10 30 L16 15 L44 15 L44 30 Z"))); break;
                case "flame":
                    inner.Children.Add(new GeometryDrawing(B("Orange"), null, G("M28 30 Q46 15 64 30 Q62 35 58 35 Q54 16 34 35 Q30 35 28 30 Z")));
                    inner.Children.Add(new GeometryDrawing(B("Yellow"), null, G("M40 18 Q44 25 42 29 Q46 24 49 23 Q45 30 46 34 Q42 33 41 30 Z")));
                    break;
                case "neon":
                    inner.Children.Add(new GeometryDrawing(B("Teal"), null, R(0, 23, 96, 2, 0)));
                    inner.Children.Add(new GeometryDrawing(B("Pink"), null, R(0, 28, 96, 1.5, 0)));
                    break;
                case "galaxy":
                {
                    var stars = new[] { (16.0, 24.0), (30.0, 27.0), (47.0, 22.0), (60.0, 28.0), (74.0, 23.0), (85.0, 27.0), (52.0, 14.0) };
                    for (int i = 0; i < stars.Length; i++)
                        inner.Children.Add(new GeometryDrawing(B("Yellow"), null, Circle(stars[i].Item1, stars[i].Item2, i % 2 == 1 ? 1.0 : 1.5)));
                    break;
                }
                case "gold":
                    inner.Children.Add(new GeometryDrawing(new SolidColorBrush(((SolidColorBrush)B(s.TopC)).Color) { Opacity = 0.9 }, null, G("M14 32 L24 20 L35 30 L46 16 L58 30 L70 20 L80 32 Z")));
                    break;
            }
            g.Children.Add(inner);
            // Outlines are added after the clipped group so they sit on top of the pattern.
            if (s.Pattern == "neon") g.Children.Add(new GeometryDrawing(null, new Pen(B("Teal"), 1.2), body));
            if (s.Pattern == "gold") g.Children.Add(new GeometryDrawing(null, new Pen(B("Yellow"), 1), body));
            g.Children.Add(new GeometryDrawing(glass, null, G("M35 12 L44 12 L44 17 L28 17 L35 12 Z")));
            g.Children.Add(new GeometryDrawing(glass, null, G("M50 12 L61 12 L67 17 L50 17 Z")));
            if (s.Pattern == "pingu")
            {
                g.Children.Add(new GeometryDrawing(ink, null, Circle(64, 14, 5.5)));
                g.Children.Add(new GeometryDrawing(B("Surface"), null, new EllipseGeometry(new Point(65.5, 15), 3.6, 3.4)));
                g.Children.Add(new GeometryDrawing(ink, null, Circle(66.5, 13.6, 0.9)));
                g.Children.Add(new GeometryDrawing(B("Orange"), null, G("M69 15 L73.2 12.6 L69 11.2 Z M69 18.8 L73.2 21.2 L69 22.6 Z")));
            }
            if (s.Pattern == "taxi")
                g.Children.Add(new GeometryDrawing(B(s.Body), new Pen(ink, 0.8), R(44, 4, 10, 3, 1)));
            // Yellow lamp at the right end and red at the left, the same sides as in the top view.
            g.Children.Add(new GeometryDrawing(B("Yellow"), null, R(88, 22, 3.5, 2.5, 1)));
            g.Children.Add(new GeometryDrawing(B("Red"), null, R(6, 22, 2.5, 2.5, 1)));
            // Wheels are added last so they sit over the arcs cut into the body's lower edge.
            foreach (var x in new[] { 24, 74 })
            {
                g.Children.Add(new GeometryDrawing(ink, null, Circle(x, 32, 7)));
                g.Children.Add(new GeometryDrawing(B("LineStrong"), null, Circle(x, 32, 3)));
            }
            return g;
        }

        /// <summary>
        /// Builds the 100x50 view from above in the same back-to-front way: shadow, tyres, body,
        /// pattern, glass and roof, extras, then lamps.
        /// </summary>
        static Drawing CartoonTop(Skin s)
        {
            var body = R(5, 6, 90, 36, 13);
            var ink = B("Screen");
            var glass = B("BlueSoft");
            // For the taxi the two colours swap, so the body takes TopC and the roof takes Body.
            // Every other pattern paints the body in Body and the roof in TopC.
            var mainBody = s.Pattern == "taxi" ? s.TopC : s.Body;
            var details = s.Pattern == "taxi" ? s.Body : s.TopC;
            var g = new DrawingGroup();
            g.Children.Add(new GeometryDrawing(Brushes.Transparent, null, new RectangleGeometry(new Rect(0, 0, 100, 50))));
            g.Children.Add(new GeometryDrawing(new SolidColorBrush(((SolidColorBrush)ink).Color) { Opacity = 0.18 }, null, new EllipseGeometry(new Point(50, 44), 44, 4)));
            // Tyres go in before the body, so the body covers their inner part and only their
            // outer edges show.
            foreach (var t in new[] { (16, 2), (16, 40), (68, 2), (68, 40) })
                g.Children.Add(new GeometryDrawing(ink, null, R(t.Item1, t.Item2, 15, 8, 2.5)));
            g.Children.Add(new GeometryDrawing(B(mainBody), null, body));
            switch (s.Pattern)
            {
                case "plain":
                    g.Children.Add(new GeometryDrawing(B(s.TopC), null, R(62, 20, 31, 3, 1.5)));
                    g.Children.Add(new GeometryDrawing(B(s.TopC), null, R(62, 25, 31, 3, 1.5)));
                    break;
                case "flame":
                    g.Children.Add(new GeometryDrawing(B("Orange"), new Pen(B("Yellow"), 1.5), G("M8 42 Q37 33 66 42 Q61 48 56 49 Q45 34 24 49 Q19 49 14 48 Z")));
                    break;
                case "neon":
                    g.Children.Add(new GeometryDrawing(null, new Pen(B("Teal"), 2), body));
                    g.Children.Add(new GeometryDrawing(B("Pink"), null, R(8, 23, 84, 2, 0)));
                    break;
                case "gold":
                    g.Children.Add(new GeometryDrawing(B("Yellow"), null, R(8, 22, 84, 4, 0)));
                    break;
                case "galaxy":
                {
                    var stars = new[] { (14, 14), (22, 33), (80, 13), (86, 34), (76, 24) };
                    foreach (var t in stars)
                        g.Children.Add(new GeometryDrawing(B("Yellow"), null, Circle(t.Item1, t.Item2, 1.6)));
                    break;
                }
            }
            g.Children.Add(new GeometryDrawing(glass, null, G("M30 8 L39 8 L75 30 L68 30 L47 20 L30 20 Z")));
            // The rickshaw roof is 36 wide instead of 27.
            g.Children.Add(new GeometryDrawing(B(details), null, R(31, 10, s.Pattern == "rickshaw" ? 36 : 27, 28, 5)));
            g.Children.Add(new GeometryDrawing(glass, null, G("M35 15 L67 15 L67 24 Q56 33 45 35 Q34 33 35 24 Z")));
            if (s.Pattern == "taxi") g.Children.Add(new GeometryDrawing(ink, null, R(40, 19, 9, 10, 1.5)));
            if (s.Pattern == "pingu")
            {
                g.Children.Add(new GeometryDrawing(ink, null, Circle(45, 24, 9)));
                g.Children.Add(new GeometryDrawing(B("Surface"), null, Circle(47, 24, 6)));
                g.Children.Add(new GeometryDrawing(ink, null, Circle(49, 21.5, 1.2)));
                g.Children.Add(new GeometryDrawing(ink, null, Circle(49, 26.5, 1.2)));
                g.Children.Add(new GeometryDrawing(B("Orange"), null, G("M53 23.5 L57 23.7 L53.4 25 Z M53 26.5 L57 26.7 L53.4 25 Z")));
            }
            g.Children.Add(new GeometryDrawing(B("Yellow"), null, R(92, 10, 3, 6, 1.5)));
            g.Children.Add(new GeometryDrawing(B("Yellow"), null, R(92, 32, 3, 6, 1.5)));
            g.Children.Add(new GeometryDrawing(B("Red"), null, R(5, 11, 2.5, 5, 1)));
            g.Children.Add(new GeometryDrawing(B("Red"), null, R(5, 32, 2.5, 5, 1)));
            return g;
        }

        // Top views and real car art are 2:1; the cartoon side view keeps its 96x42 shape.
        public static Image Image(string skin, double width, bool top = false)
        {
            // Example: width 192 gives height 96 for a top view or any real-car skin, and
            // 192*42/96 = 84 for a cartoon side view. The height test only parses the skin, so a
            // real car whose art fell back to the cartoon still gets a 2:1 box. Uniform stretch
            // keeps the picture's own shape inside it.
            return new Image
            {
                Source = top ? Top(skin) : Side(skin),
                Width = width,
                Height = top || ParseCarSkin(skin) != null ? width / 2 : width * 42 / 96,
                Stretch = Stretch.Uniform,
            };
        }

        sealed class CarFile
        {
            /// <summary>
            /// Reads the catalog's top-level "cars" array.
            /// </summary>
            [JsonProperty("cars")] public List<RealCar> Cars;
        }

        public class Skin
        {
            public string Id;
            public string En;
            public string Hi;
            /// <summary>
            /// Body and TopC hold token names for B, not colour values.
            /// </summary>
            public string Body;
            public string TopC;
            public string Pattern;
            public int Price;
        }
    }
}
