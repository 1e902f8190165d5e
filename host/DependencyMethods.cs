/*
 * Writes, finds and deletes image files in one folder under local application data, and reports
 * the build number from the App assembly's version. SaveImage creates the folder before writing,
 * so it works even when nothing has been saved yet; DeleteOrderImages removes the folder together
 * with every file in it.
 */
using System;
using System.IO;
using FusionClientApp.DependencyServices_Portable;

namespace FusionClientApp.Host
{
    /// <summary>
    /// The platform's file work for the app, under the user's local app-data folder.
    /// </summary>
    public class DependencyMethods : IDependencyMethods
    {
        private static string ImageFolder
        {
            get
            {
                // SpecialFolderOption.Create makes the base folder exist if it is missing; the
                // OrderImages subfolder itself is created only by SaveImage.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                    Environment.SpecialFolderOption.Create), "FusionClientApp", "OrderImages");
            }
        }

        public string GetBuildNumber()
        {
            return typeof(App).Assembly.GetName().Version.ToString();
        }

        public string SaveImage(string name, MemoryStream stream)
        {
            Directory.CreateDirectory(ImageFolder);
            var path = Path.Combine(ImageFolder, name);
            // A file with the same name is overwritten. ToArray copies the whole stream content,
            // whatever the stream's current position.
            File.WriteAllBytes(path, stream.ToArray());
            return path;
        }

        public string GetImagePath(string name)
        {
            var path = Path.Combine(ImageFolder, name);
            // Returns an empty string rather than null when the file is absent, as the interface
            // promises.
            return File.Exists(path) ? path : "";
        }

        public void DeleteOrderImages()
        {
            if (Directory.Exists(ImageFolder))
                Directory.Delete(ImageFolder, true);
        }
    }
}
