/*
 * Where a file resides: isolated storage or a file system path.
 */
namespace Telrino.TBF.WinClientWPF.Models
{
    public enum FileLocation
    {
        IsolatedStorage,
        Path
    }
}
