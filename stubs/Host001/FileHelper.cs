// Stands in for the phone's storage folders (001's IFileHelper): the app's private files, external
// storage (the same "media" folder the Xamarians.Media stand-in uses) with its Pictures, and the
// packaged assets, all under APPCLIENT_HOME.
using System;
using System.IO;
using AppClient.Code;

namespace Host001
{
    public class FileHelper : IFileHelper
    {
        static string Folder(params string[] parts) => Directory.CreateDirectory(Path.Combine(FormsHost.Platform.HomeFolder, Path.Combine(parts))).FullName;

        public string GetLocalFilePath(string filename) => Path.Combine(Folder("files"), filename);
        public string GetMyPicturesPath() => Folder("media", "Pictures");
        public string GetPublicDirectoryPath() => Folder("media");
        public string GetContentPath() => new Uri(Folder("assets") + "/").AbsoluteUri;
    }
}
