using System.IO;

namespace DradeLix.Tests
{
    /// <summary>
    /// The program keeps its database under CommonApplicationData/Company/Product/AppData, a folder
    /// its installer makes; the tests make it themselves.
    /// </summary>
    internal static class ProgramFolders
    {
        public static string AppData { get; } = Create();

        private static string Create()
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                System.Windows.Forms.Application.CompanyName, System.Windows.Forms.Application.ProductName, "AppData");
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
