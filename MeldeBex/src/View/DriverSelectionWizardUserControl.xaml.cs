/*
 * Code-behind for a wizard page whose view model is a DriverAttributeSelectorBaseVM. Mouse clicks
 * and Space presses on the recommended, change and more-info elements go to that view model.
 * Keyboard focus is put on HeaderText when the page loads and again after a Space-driven change.
 * SetViewModel must be called before any of these handlers runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MeldeBex.ViewModel;

namespace MeldeBex.View
{
    public partial class DriverSelectionWizardUserControl : UserControl, IView
    {
        private DriverAttributeSelectorBaseVM _viewModel;

        public string TypeTag
        {
            // Returns the runtime class name, so a subclass would report its own name.
            get { return this.GetType().Name; }
        }

        /// <summary>
        /// Every click and Space handler forwards to the view model that SetViewModel gives, so it
        /// must have run first.
        /// </summary>
        public DriverSelectionWizardUserControl()
        {
            InitializeComponent();

            Loaded += OnLoaded;            
        }

        /// <summary>
        /// The type, PDL and scan pages share this view, so each call rebinds it to its page.
        /// </summary>
        public void SetViewModel(IViewModel vm)
        {
            _viewModel = (DriverAttributeSelectorBaseVM)vm;
            DataContext = _viewModel;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Focus starts on the header text, so keyboard users begin at the top of the page.
            Keyboard.Focus(HeaderText);
        }


        private void OnRecommended(object sender, MouseButtonEventArgs e)
        {
            _viewModel.OnAcceptRecommendedValue();
        }

        private void OnRecommendedKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                _viewModel.OnAcceptRecommendedValue();
                // Marking Space as handled stops other handlers from acting on the same key press.
                e.Handled = true;
            }
        }

        private void OnChange(object sender, MouseButtonEventArgs e)
        {
            _viewModel.OnChangeValue();
        }

        private void OnChangeKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                _viewModel.OnChangeValue();
                e.Handled = true;
                // Focus goes back to HeaderText, as it does on load.
                Keyboard.Focus(HeaderText);
            }
        }

        public bool IsExpandedView()
        {
            // This view has no expanded state, so this is always false.
            return false;
        }

        public void ResetViewSize()
        {           
        }

        private void OnMoreInfo(object sender, MouseButtonEventArgs e)
        {
            // Only the type page's view model has a more-info action, so the other pages ignore
            // this click.
            if (_viewModel is MeldeBex.ViewModel.TypeSelectorVM)
            {
                (_viewModel as MeldeBex.ViewModel.TypeSelectorVM).OnMoreInfo();
            }
        }

        private void OnMoreInfoKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                // The cast yields null, which is fine because OnMoreInfo never reads its event
                // args.
                OnMoreInfo(sender, EventArgs.Empty as MouseButtonEventArgs);
                e.Handled = true;
            }
        }
    }
}
