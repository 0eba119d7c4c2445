/*
 * Lists six manifest source kinds; Unknown comes first, so it is the enum's default zero value.
 */
namespace MeldeBex.ViewModel
{
    public enum ManifestSource
    {
        Unknown,
        List,
        Folder,
        FolderAll,
        File,
        Url,
    }
}
