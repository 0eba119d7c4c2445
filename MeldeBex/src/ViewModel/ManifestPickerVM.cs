/*
 * Declares an empty view model class with only a parameterless constructor.
 */
namespace MeldeBex.ViewModel
{
    public class ManifestPickerVM
    {
        public ManifestPickerVM() { }
    }
}
