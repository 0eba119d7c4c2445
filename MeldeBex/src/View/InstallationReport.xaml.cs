using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MeldeBex.View
{
    /// <summary>
    /// Interaction logic for InstallationReport.xaml
    /// </summary>
    public partial class InstallationReport : UserControl, INotifyPropertyChanged
    {
        public InstallationReport()
        {
            InitializeComponent();
            // The XAML binds to this control's own Glyph, GlyphBrush and LabeledText.
            DataContext = this;
            // Status starts at INSTALLATION_NOT_NECESSARY and the callback only fires on a change,
            // so the collapsed state must be set here.
            Visibility = Visibility.Collapsed;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private string _Label;
        public string Label
        {
            get => _Label;
            set
            {
                if (_Label != value)
                {
                    _Label = value;
                    OnPropertyChanged();
                }
            }
        }

        public InstallationStatus Status
        {
            get { return (InstallationStatus)GetValue(StatusProperty); }
            set { SetValue(StatusProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Status.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty StatusProperty =
            DependencyProperty.Register("Status", typeof(InstallationStatus), typeof(InstallationReport), new PropertyMetadata(InstallationStatus.INSTALLATION_NOT_NECESSARY, new PropertyChangedCallback(StatusChanged)));

        /// <summary>
        /// Glyph and GlyphBrush are computed from Status and have no notification of their own, so
        /// a Status change has to raise them here.
        /// </summary>
        private static void StatusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            InstallationReport installationReport = d as InstallationReport;
            if (e.Property == StatusProperty)
            {
                installationReport.OnPropertyChanged("Glyph");
                installationReport.OnPropertyChanged("GlyphBrush");
                Visibility controlVisibility = ControlVisibility((InstallationStatus)e.NewValue);

                // Visibility is only written and announced when the new status actually changes
                // it.
                if (installationReport.Visibility != controlVisibility)
                {
                    installationReport.Visibility = controlVisibility;
                    installationReport.OnPropertyChanged("Visibility");
                }
            }
        }

        /// <summary>
        /// Only FAILURE and SUCCESS show the control; INSTALLATION_NOT_NECESSARY and any other status
        /// collapse it.
        /// </summary>
        private static Visibility ControlVisibility(InstallationStatus status)
        {
            switch (status)
            {
                case InstallationStatus.FAILURE:
                case InstallationStatus.SUCCESS:
                    {
                        return Visibility.Visible;
                    }
                default:
                    {
                        return Visibility.Collapsed;
                    }
               
            }
        }

        public static readonly DependencyProperty LabeledTextProperty =
            DependencyProperty.Register("LabeledText", typeof(string), typeof(InstallationReport));

        public string LabeledText
        {
            get { return (string)GetValue(LabeledTextProperty); }
            set { SetValue(LabeledTextProperty, value); }
        }
        /// <summary>
        /// Every status other than SUCCESS gets the second glyph, though non-final statuses are
        /// collapsed anyway.
        /// </summary>
        public string Glyph
        {
            get => Status == InstallationStatus.SUCCESS ? "\uE0DC" : "\uE018";
        }

        /// <summary>
        /// The `as` cast gives null if the resource is not a SolidColorBrush.
        /// </summary>
        public Brush GlyphBrush => (Status == InstallationStatus.SUCCESS ? Application.Current.Resources["SuccessColor"] : Application.Current.Resources["FailureColor"]) as SolidColorBrush;

        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
