/*
 * Shows a modal prompt whose text, buttons, optional hyperlink, option checkbox, do-not-show-again
 * checkbox and radio choices are all driven by an IPromptDialogData object. The constructor copies
 * the data into the controls and hides any part the data leaves out, and once loaded the window
 * grows to fit long body text. Button1 closes with DialogResult true, while Button2 and Escape
 * close with false. The checkboxes write their state back into the same data object as they are
 * toggled, and radio clicks are forwarded to its ChoiceChanged callback.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using MeldeBex.TextResources;
using MeldeBex.ViewModel;

namespace MeldeBex.View
{
    /// <summary>
    /// Interaction logic for PromptDialog.xaml
    /// </summary>
    public partial class PromptDialog : Window
    {
        IPromptDialogData _data;

        public PromptDialog(IPromptDialogData data)
        {
            InitializeComponent();

            _data = data;

            Choices.ItemsSource = data.Choices;
            // Null Choices gives a null count, which compares false, so the list takes focus only
            // when it has at least one entry.
            Choices.Focusable = data.Choices?.Count() > 0;

            Title = data.HeaderText;
            HeaderText.Text = data.HeaderText;
            BodyText.Text = data.BodyText;

            if (data.IsTwoButton)
            {
                // Only a label equal to the localised update text goes into the button's inner
                // text block, where the shield image and margins may apply. Any other label
                // replaces Button1's content.
                if (data.Button1Text == TextResources.TextResources.IDS_UPDATE)
                {
                    DialogButton1Text.Text = data.Button1Text;

                    if (data.ISDialogShieldIconVisibility)
                        DialogButton1Image.Visibility = Visibility.Visible;

                    if (data.IsDialogButton1ImageMargin)
                        DialogButton1Image.Margin = new Thickness(0, 2, 2, 2);

                    if (data.IsDialogButton1TextMargin)
                        DialogButton1Text.Margin = new Thickness(18, 0, 0, 0);
                }
                else
                {
                    Button1.Content = data.Button1Text;
                }

            }
            else
            {
                // A single-button dialog keeps only Button2, which returns false.
                Button1.Visibility = Visibility.Collapsed;
            }

            Button2.Content = data.Button2Text;
            if (!data.IsDoNotShowAgain)
                DoNotShowCheck.Visibility = Visibility.Collapsed;

            // The body is rebuilt as the plain text followed by a link whose visible text and
            // target are both HyperlinkText. That text must be an absolute URI, or the Uri
            // constructor throws.
            if (_data.HyperlinkText != null && _data.HyperlinkText.Length > 0)
            {
                BodyText.Inlines.Clear();
                BodyText.Inlines.Add(new Run(_data.BodyText));

                Hyperlink hyperlink = new Hyperlink();
                hyperlink.Inlines.Add(_data.HyperlinkText);
                hyperlink.NavigateUri = new System.Uri(_data.HyperlinkText);
                hyperlink.RequestNavigate += Hyperlink_RequestNavigate;

                BodyText.Inlines.Add(hyperlink);
            }
            else
            {
                BodyText.Text = data.BodyText;
            }

            if (_data.OptionText == null)
            {
                OptionCheck.Visibility = Visibility.Collapsed;
            }
            else
            {
                OptionCheck.Visibility = Visibility.Visible;
                OptionCheck.Content = _data.OptionText;
                OptionCheck.IsChecked = _data.OptionValue;
            }

            MessageBoxCenterUtility.PrepToCenterMessageBoxOnWindow(Application.Current.MainWindow);
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // ActualHeight is known only after layout: body text 100 px tall gives a window 240 px
            // high, while text up to 60 px leaves the height from markup.
            if (BodyText.ActualHeight > 60)
                Height = BodyText.ActualHeight + 140;

            Keyboard.Focus(BodyText);
        }

        private void OnButton1(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void OnDoNotShowAgain(object sender, RoutedEventArgs e)
        {
            // A three-state checkbox's null is stored as false.
            _data.DoNotShowAgain = DoNotShowCheck.IsChecked.HasValue ? (bool)DoNotShowCheck.IsChecked : false;
        }

        private void OnKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                // Escape is handled like Button2.
                DialogResult = false;
                Close();
            }
        }

        private void OnButton2(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens HyperlinkText through a new process start and marks the routed event handled
            // so it goes no further up the tree.
            Process.Start(new ProcessStartInfo(_data.HyperlinkText));
            e.Handled = true;
        }

        private void OnToggleOption(object sender, RoutedEventArgs e)
        {
            _data.OptionValue = OptionCheck.IsChecked.HasValue ? (bool)OptionCheck.IsChecked : false;
        }


        /// <summary>
        /// The clicked RadioButton is passed on as the sender, not the bound choice item. The
        /// handler can read that item from its DataContext; its Chosen is already written by the
        /// binding.
        /// </summary>
        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            // With a null callback, clicks are simply ignored here.
            if (_data.ChoiceChanged != null)
                _data.ChoiceChanged(sender);
        }
    }

    /// <summary>
    /// A plain settable holder for the dialog's inputs and outputs. The dialog writes
    /// DoNotShowAgain and OptionValue back into it, and the three display flags below default to
    /// false.
    /// </summary>
    public class PromptDialogData : IPromptDialogData
    {
        public bool IsTwoButton { get; set; }
        public string HeaderText { get; set; }
        public string BodyText { get; set; }
        public string Button1Text { get; set; }
        public string Button2Text { get; set; }
        public bool IsDoNotShowAgain { get; set; }
        public bool DoNotShowAgain { get; set; }
        public string? HyperlinkText { get; set; }
        public string? OptionText { get; set; }
        public bool OptionValue { get; set; }

        public System.Collections.Generic.List<IChoice>? Choices { get; set; }

        public Action<object>? ChoiceChanged { get; set; }

        public bool ISDialogShieldIconVisibility { get; set; } = false;

        public bool IsDialogButton1ImageMargin { get; set; } = false;

        public bool IsDialogButton1TextMargin { get; set; } = false;
    }
}
