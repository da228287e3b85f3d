/*
 * Builds a borderless, fixed-layout launcher window entirely in code and starts a local overlay
 * executable from it. The constructor sizes the window from the screen work area and wraps the 920
 * by 560 layout from Build in a Viewbox, so everything scales as one picture. Build stores the
 * status, version, news, progress and button elements in fields so later code can rewrite them.
 * Version checks compare the trimmed contents of installed-version.txt with the manifest's version
 * entry. Launch writes a short-lived session token file and then starts the executable with the
 * same token. All file paths are resolved against Root, the application's base directory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Web.Script.Serialization;

public sealed partial class SelleVikLauncher : Window
{
    const string ManifestUrl = "https://updates.example/downloads/overlay/manifest.json";
    /// <summary>
    /// Base directory of the running application; every file read, written or started here is
    /// combined with it.
    /// </summary>
    readonly string Root;
    readonly JavaScriptSerializer Json = new JavaScriptSerializer();
    TextBlock Status, VersionText, NewsTitle, NewsBody;
    Button MainButton;
    ProgressBar Progress;
    /// <summary>
    /// Parsed manifest as a string-keyed map. While it is null, RemoteVersion returns an empty
    /// string and NeedsUpdate returns false.
    /// </summary>
    Dictionary<string, object> Manifest;
    bool Updating;
    /// <summary>
    /// Fallback background image data, decoded only when launcher-background.png is absent from
    /// Root.
    /// </summary>
    static readonly string EmbeddedBackgroundBase64 = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGNg5RQCAAA3ACGlYJ3ZAAAAAElFTkSuQmCC";

    /// <summary>
    /// Parses a color string into a new brush; eight hex digits put alpha first, as in #E9090E19
    /// for the mostly opaque header.
    /// </summary>
    Brush B(string c) { return new SolidColorBrush((Color)ColorConverter.ConvertFromString(c)); }

    /// <summary>
    /// Shared text factory, so every label uses the same font family and wraps instead of
    /// overflowing its column.
    /// </summary>
    TextBlock T(string text, double size, Brush color, FontWeight weight)
    {
        return new TextBlock
        {
            Text = text, FontSize = size, Foreground = color,
            FontWeight = weight, FontFamily = new FontFamily("Segoe UI"), TextWrapping = TextWrapping.Wrap
        };
    }

    public SelleVikLauncher()
    {
        Root = AppDomain.CurrentDomain.BaseDirectory;
        Title = "SelleVik Launcher";
        // This makes it grow on larger displays and shrink on smaller displays,
        // while keeping the original artwork and buttons in place.
        Rect work = SystemParameters.WorkArea;
        // Scale relative to a 1920 by 1080 design, taking the tighter axis. On a 1920 by 1040 work
        // area this gives min(1.0, 0.963)=0.963, which passes the 0.65 to 1.50 clamp unchanged.
        double displayScale = Math.Min(work.Width / 1920.0, work.Height / 1080.0);
        displayScale = Math.Max(0.65, Math.Min(1.50, displayScale));
        // This cap wins over the 0.65 floor on small screens. A 600 by 400 work area is raised to
        // 0.65 by the clamp but fits only min(600*0.92/920, 400*0.9/560)=min(0.6, 0.643), so the
        // window ends up 552 by 336.
        displayScale = Math.Min(displayScale, Math.Min((work.Width * 0.92) / 920.0, (work.Height * 0.90) / 560.0));

        // Launcher stays the same style/position, scaled as one complete picture.
        Width = 920 * displayScale;
        Height = 560 * displayScale;
        // With no system chrome, the custom top bar supplies dragging, minimize and close;
        // NoResize keeps the computed size.
        WindowStyle = WindowStyle.None; ResizeMode = ResizeMode.NoResize;
        Background = B("#050912"); AllowsTransparency = false;
        WindowStartupLocation = WindowStartupLocation.CenterScreen; ShowInTaskbar = true; Topmost = false;

        // Build lays out at a fixed 920 by 560, and the uniform Viewbox scales that grid to the
        // window size computed above, so margins and font sizes need no per-display adjustment.
        Content = new Viewbox
        {
            Stretch = Stretch.Uniform,
            StretchDirection = StretchDirection.Both,
            Child = Build()
        };
        // Build has already assigned the status and button fields by the time this runs, since it
        // is called inside the constructor.
        Loaded += async (s, e) => await CheckAsync();
    }

    UIElement Build()
    {
        // Two rows: a 58-unit header bar, and the remaining 502 units for the body.
        var shell = new Grid { Width = 920, Height = 560 };
        shell.RowDefinitions.Add(new RowDefinition { Height = new GridLength(58) });
        shell.RowDefinitions.Add(new RowDefinition());

        // Any failure while loading or decoding the picture falls back to a solid dark background
        // instead of stopping window creation.
        try
        {
            var image = new BitmapImage();
            // OnLoad decodes the image during EndInit, so the file or stream is not read
            // afterwards; Freeze then makes the bitmap immutable.
            image.BeginInit(); image.CacheOption = BitmapCacheOption.OnLoad;
            string localPath = Path.Combine(Root, "launcher-background.png");
            // A local launcher-background.png takes precedence over the embedded image.
            if (File.Exists(localPath)) image.UriSource = new Uri(localPath, UriKind.Absolute);
            else image.StreamSource = new MemoryStream(Convert.FromBase64String(EmbeddedBackgroundBase64));
            image.EndInit(); image.Freeze();
            shell.Background = new ImageBrush(image)
            {
                Stretch = Stretch.UniformToFill,
                AlignmentX = AlignmentX.Center,
                AlignmentY = AlignmentY.Center
            };
        }
        catch { shell.Background = B("#06101F"); }

        var shade = new Border
        {
            Background = new LinearGradientBrush
            {
                StartPoint = new System.Windows.Point(0, 0),
                EndPoint = new System.Windows.Point(1, 1),
                GradientStops =
                {
                    new GradientStop((Color)ColorConverter.ConvertFromString("#E6060A13"), 0),
                    new GradientStop((Color)ColorConverter.ConvertFromString("#D20C1323"), .58),
                    new GradientStop((Color)ColorConverter.ConvertFromString("#BF120B24"), 1)
                }
            }
        };
        // The shade spans both rows, so the gradient darkens the header and body alike. It is
        // added before the other children, so it draws beneath them.
        Grid.SetRowSpan(shade, 2); shell.Children.Add(shade);

        var top = new Grid { Background = B("#E9090E19") };
        top.ColumnDefinitions.Add(new ColumnDefinition());
        // 92 units holds the two 44-unit top buttons side by side.
        top.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(92) });
        // The header doubles as the drag handle because the window has no title bar.
        top.MouseLeftButtonDown += (s, e) => DragMove();

        var brand = new StackPanel
        {
            Orientation = Orientation.Horizontal, Margin = new Thickness(22, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        var logo = new Border
        {
            Width = 31, Height = 31, CornerRadius = new CornerRadius(8), Background = B("#6D4AFF"),
            Effect = new DropShadowEffect { Color = (Color)ColorConverter.ConvertFromString("#785DFF"), BlurRadius = 18, ShadowDepth = 0, Opacity = .85 }
        };
        logo.Child = T("D", 18, Brushes.White, FontWeights.Black); ((TextBlock)logo.Child).TextAlignment = TextAlignment.Center; ((TextBlock)logo.Child).VerticalAlignment = VerticalAlignment.Center;
        brand.Children.Add(logo);
        var brandTitle = T("SELLEVIK", 18, Brushes.White, FontWeights.Bold);
        brandTitle.Margin = new Thickness(11, 0, 0, 0); brandTitle.VerticalAlignment = VerticalAlignment.Center; brand.Children.Add(brandTitle);
        top.Children.Add(brand);

        var controls = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
        Button min = TopButton("-"); min.Click += (s, e) => WindowState = WindowState.Minimized;
        Button close = TopButton("X"); close.Click += (s, e) => Close();
        controls.Children.Add(min); controls.Children.Add(close);
        Grid.SetColumn(controls, 1); top.Children.Add(controls);
        shell.Children.Add(top);

        var body = new Grid { Margin = new Thickness(42, 34, 42, 34) };
        // Star widths split the body's 836 inner units roughly 59 to 41, about 493 for the pitch
        // text and 343 for the release card.
        body.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.18, GridUnitType.Star) });
        body.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.82, GridUnitType.Star) });
        Grid.SetRow(body, 1); shell.Children.Add(body);

        var left = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0, 42, 0) };
        // LetterSpacing rewrites text that is already set, so it must run after T assigns it.
        // Calling it a second time would also space out the inserted separators.
        var heroLabel = T("FORTNITE COMPANION", 11, B("#A98BFF"), FontWeights.Bold); heroLabel.LetterSpacing(); left.Children.Add(heroLabel);
        var hero = T("TRACK SMARTER.\nPLAY FASTER.", 39, Brushes.White, FontWeights.Black);
        hero.LineHeight = 42; hero.Margin = new Thickness(0, 11, 0, 14); hero.Effect = new DropShadowEffect { Color = Colors.Black, BlurRadius = 16, ShadowDepth = 3, Opacity = 1 };
        left.Children.Add(hero);
        var sub = T("Your Rebirth progress, team requirements, spawn timers and SelleVik groups-live over Fortnite.", 15, B("#AEBBD0"), FontWeights.Normal);
        sub.LineHeight = 23; left.Children.Add(sub);
        var chips = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 24, 0, 0) };
        chips.Children.Add(Chip("AUTO UPDATE")); chips.Children.Add(Chip("SECURE LOGIN")); chips.Children.Add(Chip("LIVE SYNC"));
        left.Children.Add(chips);
        body.Children.Add(left);

        var card = new Border
        {
            CornerRadius = new CornerRadius(18), Background = B("#D90D1525"), BorderBrush = B("#3C4C6C"), BorderThickness = new Thickness(1),
            Padding = new Thickness(25),
            Effect = new DropShadowEffect { Color = Colors.Black, BlurRadius = 24, ShadowDepth = 8, Opacity = .45 }
        };
        Grid.SetColumn(card, 1); body.Children.Add(card);
        var panel = new Grid();
        // Rows: the news header sized to its content, NewsBody filling the middle, and the actions
        // at the bottom.
        panel.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        panel.RowDefinitions.Add(new RowDefinition());
        panel.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        card.Child = panel;

        var news = new StackPanel();
        var newsLabel = T("LATEST RELEASE", 10, B("#8393AE"), FontWeights.Bold); news.Children.Add(newsLabel);
        // NewsTitle, VersionText, NewsBody and Status start with placeholder text and are kept in
        // fields for later rewrites.
        NewsTitle = T("Checking for updates...", 22, Brushes.White, FontWeights.Bold); NewsTitle.Margin = new Thickness(0, 7, 0, 9); news.Children.Add(NewsTitle);
        VersionText = T("LOCAL BUILD -", 11, B("#8FA3C1"), FontWeights.SemiBold); news.Children.Add(VersionText);
        panel.Children.Add(news);

        NewsBody = T("Connecting to the SelleVik update service.", 13, B("#B5C2D6"), FontWeights.Normal);
        NewsBody.Margin = new Thickness(0, 22, 0, 15); NewsBody.LineHeight = 20; Grid.SetRow(NewsBody, 1); panel.Children.Add(NewsBody);

        var actions = new StackPanel { VerticalAlignment = VerticalAlignment.Bottom };
        Status = T("CHECKING FILES...", 11, B("#91A4C2"), FontWeights.Bold); Status.Margin = new Thickness(0, 0, 0, 8); actions.Children.Add(Status);
        // The range is 0 to 100, so Value is set as a percentage.
        Progress = new ProgressBar { Height = 5, Minimum = 0, Maximum = 100, Value = 0, Background = B("#192237"), Foreground = B("#7457FF"), BorderThickness = new Thickness(0), Margin = new Thickness(0, 0, 0, 15) };
        actions.Children.Add(Progress);
        // The button starts disabled, so clicks cannot reach UpdateAsync until other code enables
        // it.
        MainButton = new Button { Content = "CHECKING...", Height = 48, Background = B("#6D4AFF"), Foreground = Brushes.White, BorderThickness = new Thickness(0), FontSize = 13, FontWeight = FontWeights.Bold, Cursor = Cursors.Hand, IsEnabled = false };
        // The async lambda lets the UI thread keep running while UpdateAsync awaits.
        MainButton.Click += async (s, e) => await UpdateAsync();
        actions.Children.Add(MainButton);
        Grid.SetRow(actions, 2); panel.Children.Add(actions);
        return shell;
    }

    /// <summary>
    /// Header buttons fill the full 58-unit bar height with a transparent background.
    /// </summary>
    Button TopButton(string s)
    {
        return new Button
        {
            Content = s, Width = 44, Height = 58, Background = Brushes.Transparent, Foreground = B("#B7C2D4"), BorderThickness = new Thickness(0), FontSize = 13, Cursor = Cursors.Hand
        };
    }

    /// <summary>
    /// Rounded pill label; its right margin of 8 spaces the chips apart in their horizontal row.
    /// </summary>
    Border Chip(string s)
    {
        var b = new Border { CornerRadius = new CornerRadius(10), Background = B("#161F33"), BorderBrush = B("#34415B"), BorderThickness = new Thickness(1), Padding = new Thickness(10, 6, 10, 6), Margin = new Thickness(0, 0, 8, 0) };
        b.Child = T(s, 9, B("#B6C3D8"), FontWeights.Bold); return b;
    }

    /// <summary>
    /// Any read failure, including a missing file, reports "none". Trim drops a trailing newline so
    /// the value can equal the manifest's version.
    /// </summary>
    string LocalVersion()
    {
        try { return File.ReadAllText(Path.Combine(Root, "installed-version.txt")).Trim(); }
        catch { return "none"; }
    }

    /// <summary>
    /// Returns an empty string when no manifest is loaded or it has no version key;
    /// Convert.ToString turns a numeric JSON version into text.
    /// </summary>
    string RemoteVersion()
    {
        if (Manifest == null || !Manifest.ContainsKey("version")) return "";
        return Convert.ToString(Manifest["version"]);
    }

    /// <summary>
    /// This is plain string inequality, not version ordering: any difference counts as needing an
    /// update, even an older remote or "1.2" against "1.2.0". Without installed-version.txt, the
    /// local "none" differs from any remote value.
    /// </summary>
    bool NeedsUpdate() { return Manifest != null && LocalVersion() != RemoteVersion(); }

    /// <summary>
    /// Mirrors the source tree under target and overwrites existing files; each path is mapped by
    /// replacing the source text with target.
    /// </summary>
    void CopyTree(string source, string target)
    {
        // Creating every subdirectory first also reproduces empty directories, which the file loop
        // alone would skip.
        foreach (string dir in Directory.GetDirectories(source, "*", SearchOption.AllDirectories))
            Directory.CreateDirectory(dir.Replace(source, target));
        foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
        {
            string dest = file.Replace(source, target);
            // Creates the parent even for files directly in source, whose target folder the
            // directory loop never creates.
            Directory.CreateDirectory(Path.GetDirectoryName(dest)); File.Copy(file, dest, true);
        }
    }

    void Launch()
    {
        string exe = Path.Combine(Root, "SelleVik Fortnite Overlay.exe");
        // The window stays open showing this message, and nothing is written or started.
        if (!File.Exists(exe)) { Status.Text = "APP FILE IS MISSING"; return; }
        byte[] bytes = new byte[32];
        using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(bytes);
        // 32 random bytes become 64 lowercase hex characters once BitConverter's dashes are
        // removed.
        string token = BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
        string sessionFile = Path.Combine(Root, ".launcher-session");
        // The file holds token|expiryTicks, with the expiry two minutes after now in UTC. It is
        // written before the process starts, and any earlier session file is overwritten.
        File.WriteAllText(sessionFile, token + "|" + DateTime.UtcNow.AddMinutes(2).Ticks.ToString());
        // With shell execution off, the executable starts directly, with Root as its working
        // directory and the token passed as an argument.
        var info = new ProcessStartInfo(exe)
        {
            WorkingDirectory = Root,
            Arguments = "--launcher-token " + token,
            UseShellExecute = false
        };
        Process.Start(info);
        // The launcher closes right after starting the app and does not wait for the process.
        Close();
    }
}
