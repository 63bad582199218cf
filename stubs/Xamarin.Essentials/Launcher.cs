// Stand-in for Xamarin.Essentials' Launcher: the phone opens a file in another app. Here the full
// path of each opened file is recorded in Opened, for the screen and tests to see.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class ReadOnlyFile
    {
        public ReadOnlyFile(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }

    public class OpenFileRequest
    {
        public ReadOnlyFile File { get; set; }
    }

    public static class Launcher
    {
        public static List<string> Opened { get; } = new List<string>();

        public static Task OpenAsync(OpenFileRequest request)
        {
            lock (Opened)
            {
                Opened.Add(request.File.FullPath);
            }
            return Task.CompletedTask;
        }
    }
}
