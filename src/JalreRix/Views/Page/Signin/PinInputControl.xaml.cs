/*
 * Renders a row of single-digit boxes for a numeric PIN and runs a bound command with the
 * assembled PIN once every box holds a digit. The box count follows PinLength, and each box is a
 * DigitBox item in BoxesCollection that the Boxes items control displays as a TextBox. Typing,
 * pasting and key handlers find the sending box's index through its DataContext. They move focus
 * between boxes through the item container generator and a visual-tree search, and check for
 * completion after each change.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace JalreRix.Views.Page.Signin;

public partial class PinInputControl : UserControl
{
    /// <summary>
    /// Defaults to 6; every change rebuilds the boxes, discarding digits already entered.
    /// </summary>
    public static readonly DependencyProperty PinLengthProperty =
        DependencyProperty.Register(nameof(PinLength), typeof(int), typeof(PinInputControl),
            new PropertyMetadata(6, OnPinLengthChanged));

    public static readonly DependencyProperty PinCompletedCommandProperty =
        DependencyProperty.Register(nameof(PinCompletedCommand), typeof(ICommand), typeof(PinInputControl),
            new PropertyMetadata(null));

    public ObservableCollection<DigitBox> BoxesCollection { get; } = new ObservableCollection<DigitBox>();
    private static readonly Regex _digitsOnly = new Regex("^[0-9]$");

    public PinInputControl()
    {
        InitializeComponent();
        // Focus can only move once item containers exist, so it waits for Loaded.
        Loaded += PinInputControl_Loaded;
        CreateBoxes();
    }

    private void PinInputControl_Loaded(object sender, RoutedEventArgs e)
    {
        FocusFirstEmpty();
    }

    public int PinLength
    {
        get => (int)GetValue(PinLengthProperty);
        set => SetValue(PinLengthProperty, value);
    }

    private static void OnPinLengthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is PinInputControl c) c.CreateBoxes();
    }

    public ICommand PinCompletedCommand
    {
        get => (ICommand)GetValue(PinCompletedCommandProperty);
        set => SetValue(PinCompletedCommandProperty, value);
    }

    private void CreateBoxes()
    {
        BoxesCollection.Clear();
        // Math.Max keeps at least one box even when PinLength is zero or negative, so MoveFocusTo
        // always has an element to clamp to.
        for (int i = 0; i < Math.Max(1, PinLength); i++)
        {
            BoxesCollection.Add(new DigitBox());
        }
    }

    /// <summary>
    /// Composed text that is not exactly one digit is blocked before it reaches the box; accepted
    /// digits are processed in TextChanged.
    /// </summary>
    private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        if (!_digitsOnly.IsMatch(e.Text))
        {
            e.Handled = true;
            return;
        }
        // handled later in TextChanged to manage focus and paste
        e.Handled = false;
    }

    private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (!(sender is TextBox tb)) return;

        int idx = GetIndexOfTextBox(tb);
        if (idx < 0) return;

        // Remove any non-digit characters silently (e.g., paste)
        if (!string.IsNullOrEmpty(tb.Text) && !tb.Text.All(char.IsDigit))
        {
            tb.Text = string.Empty;
            return;
        }

        // More than one character means several arrived at once; "123" landing in index 1 of six
        // boxes fills indices 1 to 3 and moves focus to index 4.
        if (tb.Text?.Length > 1)
        {
            // handle pasting multiple characters
            HandlePaste(tb.Text, idx);
            return;
        }

        // move to next box when full (length==1)
        if (!string.IsNullOrEmpty(tb.Text))
        {
            MoveFocusTo(idx + 1);
        }

        TryRaiseCompletedIfFull();
    }

    private void HandlePaste(string text, int startIndex)
    {
        // Non-digits are dropped, so "12-34" becomes "1234"; digits beyond the last box are
        // discarded by the break below.
        var digits = new string(text.Where(char.IsDigit).ToArray());
        if (string.IsNullOrEmpty(digits)) return;

        int i = startIndex;
        foreach (char ch in digits)
        {
            if (i >= BoxesCollection.Count) break;
            BoxesCollection[i].Digit = ch.ToString();
            i++;
        }

        // i ends one past the last filled box and is clamped by MoveFocusTo.
        MoveFocusTo(i);
        TryRaiseCompletedIfFull();
    }

    private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (!(sender is TextBox tb)) return;
        int idx = GetIndexOfTextBox(tb);
        if (idx < 0) return;

        // Backspace on an empty box clears the previous box and focuses it; on index 0 the clamp
        // keeps focus on the first box.
        if (e.Key == Key.Back)
        {
            // If current box has content, clear it, otherwise move back
            if (!string.IsNullOrEmpty(tb.Text))
            {
                tb.Clear();
                e.Handled = true;
                return;
            }
            MoveFocusTo(idx - 1, clear: true);
            e.Handled = true;
            return;
        }

        if (e.Key == Key.Left)
        {
            MoveFocusTo(idx - 1);
            e.Handled = true;
            return;
        }
        if (e.Key == Key.Right)
        {
            MoveFocusTo(idx + 1);
            e.Handled = true;
            return;
        }

        // The clipboard is read directly; the key is marked handled only when text was found,
        // otherwise the default paste continues into TextChanged.
        if (e.Key == Key.V && Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
        {
            var txt = Clipboard.GetText();
            if (!string.IsNullOrEmpty(txt))
            {
                HandlePaste(txt, idx);
                e.Handled = true;
            }
        }
    }

    private void TextBox_GotFocus(object sender, RoutedEventArgs e)
    {
        // Selecting the contents makes the next typed digit replace the existing one instead of
        // appending, keeping each box to one character.
        if (sender is TextBox tb) tb.SelectAll();
    }

    private int GetIndexOfTextBox(TextBox tb)
    {
        // find DigitBox by binding context
        var box = tb.DataContext as DigitBox;
        // IndexOf yields -1 when the item is no longer in the collection, and callers then ignore
        // the event.
        if (box != null) return BoxesCollection.IndexOf(box);
        return -1;
    }

    private void MoveFocusTo(int index, bool clear = false)
    {
        // Clamping keeps focus in place when moving left from the first box or right from the
        // last.
        if (index < 0) index = 0;
        if (index >= BoxesCollection.Count) index = BoxesCollection.Count - 1;

        var container = Boxes.ItemContainerGenerator.ContainerFromItem(BoxesCollection[index]) as FrameworkElement;
        // If container not realized yet, try finding by searching visual tree
        if (container == null)
        {
            // The fallback walks every item's container and takes the TextBox at position index;
            // unlike the main path it does not select its text.
            var cps = Boxes.Items.OfType<object>().Select(it => Boxes.ItemContainerGenerator.ContainerFromItem(it)).OfType<ContentPresenter>()
                .Select(cp => FindVisualChild<TextBox>(cp)).ElementAtOrDefault(index);
            cps?.Focus();
            if (clear) cps?.Clear();
            return;
        }

        var tb = FindVisualChild<TextBox>(container);
        tb?.Focus();
        if (clear) tb?.Clear();
        tb?.SelectAll();
    }

    // Helper to find first child of given type
    private T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
    {
        // Searches depth-first and returns the first match in child order, or null when none
        // exists.
        int count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
        for (int i = 0; i < count; i++)
        {
            var child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
            if (child is T matched) return matched;
            var descendant = FindVisualChild<T>(child);
            if (descendant != null) return descendant;
        }
        return null;
    }

    private void FocusFirstEmpty()
    {
        // Focuses the first empty box, or the last box when all are filled.
        var first = BoxesCollection.Select((b, i) => new { b.Digit, i }).FirstOrDefault(x => string.IsNullOrEmpty(x.Digit));
        if (first != null)
            MoveFocusTo(first.i);
        else
            MoveFocusTo(BoxesCollection.Count - 1);
    }

    private void TryRaiseCompletedIfFull()
    {
        // Only a fully filled row proceeds; digits 4, 0, 7 concatenate to "407", and the command
        // runs only if it exists and CanExecute accepts that string.
        if (BoxesCollection.All(b => !string.IsNullOrEmpty(b.Digit)))
        {
            // assemble pin string
            var pin = string.Concat(BoxesCollection.Select(b => b.Digit));
            if (PinCompletedCommand?.CanExecute(pin) == true)
                PinCompletedCommand.Execute(pin);
        }
    }
}

/// <summary>
/// Holds one box's digit as a dependency property; its empty-string default counts as unfilled in
/// the completion and focus checks.
/// </summary>
public class DigitBox : DependencyObject
{
    public static readonly DependencyProperty DigitProperty =
        DependencyProperty.Register(nameof(Digit), typeof(string), typeof(DigitBox), new PropertyMetadata(string.Empty));

    public string Digit
    {
        get => (string)GetValue(DigitProperty);
        set => SetValue(DigitProperty, value);
    }
}
