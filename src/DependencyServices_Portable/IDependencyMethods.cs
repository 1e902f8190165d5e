using System.IO;

namespace FusionClientApp.DependencyServices_Portable
{
    /// <summary>
    /// What each platform project implements and registers with DependencyService.
    /// </summary>
    public interface IDependencyMethods
    {
        string GetBuildNumber();

        /// <summary>
        /// Saves the image under the name and returns its path.
        /// </summary>
        string SaveImage(string name, MemoryStream stream);

        /// <summary>
        /// The path of the image saved under the name, or "" when there is none.
        /// </summary>
        string GetImagePath(string name);

        void DeleteOrderImages();
    }
}
