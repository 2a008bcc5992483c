/*
 * Declares three string-returning file operations, each keyed by a folder and file name.
 */
namespace zalteno.Services
{
    public interface IAccessFile
    {
        string CreateFile(string FileName, string Folder, string SourcePath);
        string CreateTxt(string FileName, string Folder, string Text);
        string GetAbsPath(string fold, string file);
    }
}
