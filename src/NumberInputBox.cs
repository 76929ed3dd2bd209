/*
 * Numeric text entry built around a templated TextBox part. The box displays the Text property
 * through a one-way binding that applies DisplayTextConverter. When the box loses keyboard focus,
 * its content is validated and written back to Text, through ConvertBack when a converter is set.
 * Typed characters, dropped text and pasted clipboard text are filtered to parse as an integer, or
 * as a double when SupportsDecimal is true. The template must be applied before UpdateTextProperty
 * runs, because it reads the part without a null check.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using BelneLia.TorroRex.GridControls.Properties;
using System.Globalization;
using System.Threading;

namespace BelneLia.TorroRex.GridControls
{
    /// <summary>
    /// Templates should supply a TextBox named PART_TextBox; without it, none of the filtering,
    /// binding or write-back is wired up.
    /// </summary>
    [TemplatePart(Name = PART_TextBox, Type = typeof(TextBox))]
    public class NumberInputBox : Control
    {
        private const string PART_TextBox = "PART_TextBox";
        /// <summary>
        /// Computed once in the static constructor, from the culture current on the thread at that
        /// time.
        /// </summary>
        private static readonly string SystemDecimalSymbol;

        #region Dependency Property System

        /// <summary>
        /// Backing store for Text dependency property.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(NumberInputBox));

        /// <summary>
        /// Backing store for Text property.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Backing store for SupportsDecimal dependency property.
        /// </summary>
        public static readonly DependencyProperty SupportsDecimalProperty =
            DependencyProperty.Register("SupportsDecimal", typeof(bool), typeof(NumberInputBox), new UIPropertyMetadata(false));

        /// <summary>
        /// Backing store for SupportsDecimal property.
        /// </summary>
        public bool SupportsDecimal
        {
            // Switches every check in this class between Int32 and Double parsing; false by
            // default.
            get { return (bool)GetValue(SupportsDecimalProperty); }
            set { SetValue(SupportsDecimalProperty, value); }
        }

        /// <summary>
        /// Backing store for DisplayTextConverter dependency property.
        /// </summary>
        public static readonly DependencyProperty DisplayTextConverterProperty =
            DependencyProperty.Register("DisplayTextConverter", typeof(IValueConverter), typeof(NumberInputBox),
            new UIPropertyMetadata(null, new PropertyChangedCallback(OnDisplayTextConverterPropertyChanged)));

        /// <summary>
        /// Backing store for DisplayTextConverter property.
        /// </summary>
        public IValueConverter DisplayTextConverter
        {
            // Changing it rebinds the box through the property-changed callback, so the new
            // converter takes effect at once.
            get { return (IValueConverter)GetValue(DisplayTextConverterProperty); }
            set { SetValue(DisplayTextConverterProperty, value); }
        }

        #endregion

        /// <summary>
        /// Null until OnApplyTemplate finds the part.
        /// </summary>
        private TextBox _templatedTextBox;
        
        static NumberInputBox()
        {
            // Makes the control look up its default style by its own type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NumberInputBox),
                new FrameworkPropertyMetadata(typeof(NumberInputBox)));
            SystemDecimalSymbol = GetSystemDecimalSymbol();
        }

        public override void OnApplyTemplate()
        {
            // Handlers are attached to the part found in this template. The binding is set last so
            // the box shows Text right away.
            _templatedTextBox = GetTemplateChild(PART_TextBox) as TextBox;
            if (_templatedTextBox != null)
            {
                _templatedTextBox.LostKeyboardFocus += _templatedTextBox_LostKeyboardFocus;
                _templatedTextBox.PreviewTextInput += _templatedTextBox_PreviewTextInput;
                _templatedTextBox.PreviewDragOver += _templatedTextBox_PreviewDragOver;
                _templatedTextBox.PreviewDrop += _templatedTextBox_PreviewDrop;
                _templatedTextBox.Loaded += _templatedTextBox_Loaded;
                _templatedTextBox.Unloaded += _templatedTextBox_Unloaded;
                UpdateDisplayTextBinding();
            }

            base.OnApplyTemplate();
        }      

        /// <summary>
        /// Empty or whitespace input is accepted and passed to Text as it is, or through
        /// ConvertBack. Non-numeric input shows a message box and restores the display from Text.
        /// </summary>
        public void UpdateTextProperty()
        {
            bool isNumber = true;
            if (!String.IsNullOrWhiteSpace(_templatedTextBox.Text))
            {
                if (!IsNumber(_templatedTextBox.Text, SupportsDecimal))
                {
                    MessageBox.Show(Properties.Resources.NumberInputBox_InvalidDialogMessage, Properties.Resources.NumberInputBox_InvalidDialogTitle);
                    isNumber = false;
                }
            }

            if (isNumber)
            {
                if (DisplayTextConverter == null)
                {
                    Text = _templatedTextBox.Text;
                }
                else
                {
                    CultureInfo culture = null;
                    // Language is the element's XmlLanguage. Its equivalent culture is passed to
                    // ConvertBack, with the thread culture as the fallback.
                    if (Language != null)
                    {
                        culture = Language.GetEquivalentCulture();
                    }
                    else
                    {
                        culture = Thread.CurrentThread.CurrentCulture;
                    }
                    object convertedValue = DisplayTextConverter.ConvertBack(_templatedTextBox.Text, typeof(string), null, culture);
                    // A null result clears Text, a string is used directly, and any other value is
                    // stored through ToString.
                    if (convertedValue == null)
                    {
                        Text = null;
                    }
                    else
                    {
                        if (convertedValue is string)
                        {
                            Text = convertedValue as string;
                        }
                        else
                        {
                            Text = convertedValue.ToString();
                        }
                    }
                }
            }
            else
            {
                // Binding again puts Text back through the display converter and keeps the box
                // bound, where setting its Text would replace the binding.
                UpdateDisplayTextBinding();
            }
        }

        void _templatedTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            UpdateTextProperty();
        }

        /// <summary>
        /// Each piece of typed text is checked on its own, so E, + and - are accepted in any
        /// position; the whole entry is validated only when focus leaves.
        /// </summary>
        private void _templatedTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Allow e and E for scientific notation
            if (string.Equals(e.Text, "E", StringComparison.InvariantCultureIgnoreCase)) { return; }
            // Allow + and - for sign prefix
            if (string.Equals(e.Text, "+", StringComparison.InvariantCultureIgnoreCase)) { return; }
            if (string.Equals(e.Text, "-", StringComparison.InvariantCultureIgnoreCase)) { return; }

            // Example: with SupportsDecimal false, typing a fails int.TryParse, and marking the
            // event handled keeps it out of the box. The decimal symbol is rejected too.
            if (SupportsDecimal)
            {
                // The culture's decimal separator is let through even though it does not parse as
                // a number on its own.
                if (e.Text != SystemDecimalSymbol)
                {
                    double x = 0.0;
                    if (!double.TryParse(e.Text, out x))
                    {
                        e.Handled = true;
                        return;
                    }
                }
            }
            else
            {
                int x = 0;
                if (!int.TryParse(e.Text, out x))
                {
                    e.Handled = true;
                    return;
                }
            }
        }

        private void _templatedTextBox_PreviewDragOver(object sender, DragEventArgs e)
        {
            // Shows the copy effect only when the first cell of the dragged text is numeric. The
            // event is marked handled so the TextBox's own drag handling does not replace the
            // effect.
            string str = GetDraggingString(e.Data);
            if (!string.IsNullOrEmpty(str) && IsNumber(str, SupportsDecimal))
            {
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;
        }

        private void _templatedTextBox_PreviewDrop(object sender, DragEventArgs e)
        {
            string str = GetDraggingString(e.Data);
            // A numeric drop is left unhandled so the TextBox performs it; anything else is
            // swallowed.
            if (!string.IsNullOrEmpty(str) && IsNumber(str, SupportsDecimal))
            {
                return;
            }
            e.Handled = true;
        }

        private void _templatedTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            // The paste filter is added while the box is loaded and removed again in the Unloaded
            // handler, pairing each add with a remove.
            CommandManager.AddPreviewCanExecuteHandler(_templatedTextBox, _templatedTextBox_CanExecute);
        }

        private void _templatedTextBox_Unloaded(object sender, RoutedEventArgs e)
        {
            CommandManager.RemovePreviewCanExecuteHandler(_templatedTextBox, _templatedTextBox_CanExecute);
        }

        private void _templatedTextBox_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Only Paste is filtered; other commands keep their normal CanExecute result.
            if (e.Command != ApplicationCommands.Paste)
            {
                return;
            }

            string clipboardText = GetClipboardText();
            // Paste is disabled for empty, whitespace or non-numeric clipboard text. Marking the
            // event handled stops later CanExecute handlers from re-enabling it.
            e.CanExecute = !string.IsNullOrWhiteSpace(clipboardText) && IsNumber(clipboardText, SupportsDecimal);
            e.Handled = true;
        }

        private void UpdateDisplayTextBinding()
        {
            if (_templatedTextBox != null)
            {
                Binding bind = new Binding();
                bind.Source = this;
                bind.Path = new PropertyPath(TextProperty);
                bind.Converter = DisplayTextConverter;
                bind.Mode = BindingMode.OneWay;
                _templatedTextBox.SetBinding(TextBox.TextProperty, bind);
            }
        }

        private static bool IsNumber(string text, bool supportsDecimal)
        {
            if (supportsDecimal)
            {
                double val = 0.0;
                return Double.TryParse(text, out val);
            }
            else
            {
                int val = 0;
                return Int32.TryParse(text, out val);
            }
        }

        private static string GetClipboardText()
        {
            string clipboardText = null;
            const int MaxRetryAttempts = 2;
            // Makes two attempts, because Clipboard.GetText can throw while another process holds
            // the clipboard. A failure yields the thread once and retries; if both attempts fail,
            // the result is null.
            for (int retryAttempts = 1; retryAttempts <= MaxRetryAttempts; retryAttempts++)
            {
                try
                {
                    clipboardText = Clipboard.GetText();
                }
                catch
                {
                    if (retryAttempts < MaxRetryAttempts)
                    {
                        // Sleep(0) gives up the rest of the time slice before the second try;
                        // after the last failure no wait is needed.
                        System.Threading.Thread.Sleep(0);
                    }
                    continue;
                }
                break;
            }
            return clipboardText;
        }

        private static string GetDraggingString(IDataObject dataObject)
        {
            if (dataObject != null)
            {
                string str = null;
                // Unicode text is preferred, with plain text as the fallback.
                if (dataObject.GetDataPresent(DataFormats.UnicodeText))
                {
                    str = dataObject.GetData(DataFormats.UnicodeText) as string;
                }
                if (str == null && dataObject.GetDataPresent(DataFormats.Text))
                {
                    str = dataObject.GetData(DataFormats.Text) as string;
                }
                if (!string.IsNullOrWhiteSpace(str))
                {
                    // Keeps only the first cell of tabular text: 12, tab, 34 becomes 12, and 5
                    // followed by a line break becomes 5. A separator at position 0 is not cut, so
                    // that string is kept whole.
                    int tabPosition = str.IndexOf('\t');
                    if (tabPosition > 0)
                    {
                        str = str.Substring(0, tabPosition);
                    }
                    int newLinePosition = str.IndexOf(Environment.NewLine);
                    if (newLinePosition > 0)
                    {
                        str = str.Substring(0, newLinePosition);
                    }
                    if (!string.IsNullOrWhiteSpace(str))
                    {
                        return str;
                    }
                }
            }
            // Also returned for a null data object, missing text formats, or text that is blank
            // after trimming.
            return null;
        }

        private static string GetSystemDecimalSymbol()
        {
            // Formats 0.1 in the current culture and removes the digits, leaving the separator:
            // 0.1 gives . and 0,1 gives a comma.
            return (0.1).ToString().Replace("0", string.Empty).Replace("1", string.Empty);
        }

        /// <summary>
        /// Before the template is applied, the part is null and nothing is rebound; OnApplyTemplate
        /// sets the binding later with the current converter.
        /// </summary>
        private static void OnDisplayTextConverterPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as NumberInputBox).UpdateDisplayTextBinding();
        }
    }
}
