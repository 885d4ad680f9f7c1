/*
 * Builds storage paths for shared code through IFileHelper. It gives app-private file paths under
 * the Personal folder, a Pictures folder on external storage that is created when missing, the
 * external storage root, and the fixed URL prefix of the app's bundled assets.
 */
using System;
using System.IO;
using AppClient.Code;
using Xamarin.Forms;

namespace AppClient.Droid
{
    public class FileHelper : IFileHelper
    {
        public string GetLocalFilePath(string filename)
        {
            // In Xamarin.Android, Personal is the app's own files folder, so a filename such as
            // "db.sqlite" is joined under it.
            string path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            return Path.Combine(path, filename);
        }

        public string GetMyPicturesPath()
        {
            string externalStoragePath = Android.OS.Environment.ExternalStorageDirectory.Path;
            string path = Path.Combine(externalStoragePath, "Pictures");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        /// <summary>
        /// 获取外部存储器公共目录
        /// </summary>
        /// <returns></returns>
        public string GetPublicDirectoryPath()
        {
            return Android.OS.Environment.ExternalStorageDirectory.Path;
        }
        /// <summary>
        /// 获取Content目录
        /// </summary>
        /// <returns></returns>
        public string GetContentPath()
        {
            return "file:///android_asset/";
        }
    }
}
