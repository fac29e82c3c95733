using System;
using System.IO;

namespace WeOnlineApp.CommonManager
{
    /// <summary>The host's data folder (AppDomain data "DataDirectory"), where managers keep files.</summary>
    public static class DataFolder
    {
        public static string Combine(params string[] parts)
        {
            var root = AppDomain.CurrentDomain.GetData("DataDirectory") as string ?? AppContext.BaseDirectory;
            var path = Path.Combine(root, Path.Combine(parts));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }
    }
}
