/*
 * Holds the texts and two button visibilities for a wizard view as bindable properties; each
 * setter stores a new value and raises PropertyChanged with the property's name, so WPF bindings
 * refresh only the field that changed.
 */
using System.ComponentModel;
using System.Windows;

namespace MeldeBex.Model
{
    public class WizardViewData : INotifyPropertyChanged
    {
        public string HeaderText
        {
            get { return _headerText; }
            set
            {
                // String inequality compares contents, so assigning equal text raises no event;
                // because fields start as "", setting "" first raises nothing, while setting null
                // does.
                if (_headerText != value)
                {
                    _headerText = value;
                    OnPropertyChanged(nameof(HeaderText));
                }
            }
        }

        public string BodyText
        {
            get { return _bodyText; }
            set
            {
                if (_bodyText != value)
                {
                    _bodyText = value;
                    OnPropertyChanged(nameof(BodyText));
                }
            }
        }

        public Visibility MoreInfoButtonVisibility
        {
            get { return _moreInfoButtonVisibility; }
            set
            {
                // Visibility is a value enum compared by value, so re-setting the same state (e.g.
                // Collapsed twice) notifies listeners only once.
                if (_moreInfoButtonVisibility != value)
                {
                    _moreInfoButtonVisibility = value;
                    OnPropertyChanged(nameof(MoreInfoButtonVisibility));
                }
            }
        }

        public string RecommendedButtonText
        {
            get { return _recommendedButtonText; }
            set
            {
                if (_recommendedButtonText != value)
                {
                    _recommendedButtonText = value;
                    OnPropertyChanged(nameof(RecommendedButtonText));
                }
            }
        }

        public string ChangedValueButtonText
        {
            get { return changedValueButtonText; }
            set
            {
                if (changedValueButtonText != value)
                {
                    changedValueButtonText = value;
                    OnPropertyChanged(nameof(ChangedValueButtonText));
                }
            }
        }

        public Visibility ChangedButtonVisibility
        {
            get { return changedButtonVisibility; }
            set
            {
                if (changedButtonVisibility != value)
                {
                    changedButtonVisibility = value;
                    OnPropertyChanged(nameof(ChangedButtonVisibility));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every setter calls this only after storing the new value, so a handler reading the
        /// property sees the updated value; being virtual, a subclass can add behaviour per
        /// property name.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate first means an unsubscribe between the null check and the call
            // cannot leave a null to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                PropertyChangedEventArgs args = new PropertyChangedEventArgs(propertyName);
                handler(this, args);
            }
        }

        private string _headerText = "";
        private string _bodyText = "";
        /// <summary>
        /// Left at the enum default, Visibility.Visible, so both buttons start shown until a caller
        /// hides them.
        /// </summary>
        private Visibility _moreInfoButtonVisibility;
        private string _recommendedButtonText = "";
        private string changedValueButtonText = "";
        private Visibility changedButtonVisibility;
    }
}
