// Stand-in for Xamarin.Essentials' FilePicker and MediaPicker: the platform part (the phone's own
// picker) is the function that the host sets in PlatformPick; it answers with a file path, or null
// when the user cancels.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class PickOptions
    {
        public string PickerTitle { get; set; }
    }

    public class FileResult
    {
        public FileResult(string fullPath) { FullPath = fullPath; FileName = Path.GetFileName(fullPath); }
        public string FullPath { get; }
        public string FileName { get; }
    }

    public static class FilePicker
    {
        /// <summary>The phone's picker: gets the picker's title and answers with a path or null.</summary>
        public static Func<string, Task<string>> PlatformPick { get; set; } = title => Task.FromResult<string>(null);

        internal static async Task<FileResult> Pick(string title)
        {
            string path = await PlatformPick(title);
            return string.IsNullOrEmpty(path) ? null : new FileResult(path);
        }

        public static Task<FileResult> PickAsync(PickOptions options = null) => Pick(options?.PickerTitle ?? "Selectati un fisier");
    }

    public static class MediaPicker
    {
        public static Task<FileResult> PickPhotoAsync() => FilePicker.Pick("Selectati o poza");
        public static Task<FileResult> CapturePhotoAsync() => FilePicker.Pick("Fotografiati");
    }
}
