/// <summary>
/// Interface for all classes implementing a View in the View-ViewModel model (MVVM).
/// </summary>
public interface IView
{
    /// <remarks>
    /// TypeTag is used as the 'ContentPresenter.Tag' property in XAML, so that the ViewModel
    /// may know which View it was instantiated to display.
    /// This property MUST be implemented as a constant.
    /// <MyView>
    ///     public string TypeTag { get { return "MyView"; } }
    /// </MyView>
    /// </remarks>
    string TypeTag { get; }

    /// <remarks>
    /// WPF provides a DataContext property. In most cases a view will use
    /// the DataContext property built into WPF. This property is useful when the View should be used
    /// on multiple platforms (i.e. part of a library rather than being an actual user interface). Such
    /// a View should define this property and use it wherever DataContext is needed. This property should
    /// be implemented as a simple auto-property:
    /// <MyView>
    ///     public object DataContext { get; set; }
    /// </MyView>
    /// </remarks>
    object DataContext { get; set; }

    /// <remarks>
    /// Called after the view has been instantiated and bound to a ViewModel.
    /// Use this for any necessary manipulations that reference the ViewModel, such as
    /// setting up handlers for ViewModel events.
    /// <MyView>
    ///     public void SetViewModel(MyVM vm)
    ///     {
    ///         _myVM = vm;
    ///         _myVM.Clicked += OnMyVM_Clicked;
    ///     }
    /// </MyView>
    /// </remarks>
    void SetViewModel(IViewModel vm);

    /// <remarks>
    /// Called by the ViewModel to determine if the current view is expanded or not
    /// </remarks>
    bool IsExpandedView();

    /// <summary>
    /// Restores the view to its default size; pairs with IsExpandedView, which reports whether the
    /// view is currently expanded. No sizes are set by this contract, so each view decides what its
    /// default size is.
    /// </summary>
    void ResetViewSize();
}
