/*
 * Declares one method that maps a file name to a local file path.
 */
namespace Dortanex.Mobile.Interfaces
{
    public interface IFileHelper
    {
        string GetLocalFilePath(string filename);
    }
}
