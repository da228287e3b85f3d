/*
 * Spaces out a TextBlock's current text by joining its characters with thin spaces.
 */
using System.Windows;
using System.Windows.Controls;
public static class LauncherExtensions {
 public static void LetterSpacing(this TextBlock tb){ tb.Text = string.Join("\u2009", tb.Text.ToCharArray()); }
}
