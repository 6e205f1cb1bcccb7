// Stand-in for the Loupedeck host's SDK (not served by any registry): images, the plug-in log
// file and the small helpers that the plug-in calls, plain.
namespace Loupedeck
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text.RegularExpressions;

    public enum PluginImageSize
    {
        Width90,
    }

    /// <summary>
    /// An image read from an embedded resource. It keeps the resource name, so the host can show
    /// which image a button has.
    /// </summary>
    public class BitmapImage
    {
        private BitmapImage(String name, Byte[] data)
        {
            this.Name = name;
            this.Data = data;
        }

        public String Name { get; }

        public Byte[] Data { get; }

        public static BitmapImage FromResource(Assembly assembly, String resourceName) =>
            new BitmapImage(resourceName, assembly.ReadBinaryFile(resourceName));
    }

    public class PluginLogFile
    {
        public void Verbose(String text) => this.Write("VERBOSE", null, text);

        public void Verbose(Exception ex, String text) => this.Write("VERBOSE", ex, text);

        public void Info(String text) => this.Write("INFO", null, text);

        public void Info(Exception ex, String text) => this.Write("INFO", ex, text);

        public void Warning(String text) => this.Write("WARNING", null, text);

        public void Warning(Exception ex, String text) => this.Write("WARNING", ex, text);

        public void Error(String text) => this.Write("ERROR", null, text);

        public void Error(Exception ex, String text) => this.Write("ERROR", ex, text);

        /// <summary>
        /// Every level goes to the console as one line, with the exception appended, unlike the
        /// Loupedeck SDK, which writes to the plug-in's log file.
        /// </summary>
        private void Write(String level, Exception ex, String text) =>
            Console.WriteLine(level + ": " + text + (ex == null ? "" : " " + ex));
    }

    public static class IoHelpers
    {
        public static void EnsureDirectoryExists(String path) => Directory.CreateDirectory(path);
    }

    public static class Extensions
    {
        public static void CheckNullArgument(this Object argument, String name)
        {
            if (argument == null)
            {
                throw new ArgumentNullException(name);
            }
        }

        public static Boolean ContainsNoCase(this String text, String value) =>
            text.Contains(value, StringComparison.OrdinalIgnoreCase);

        public static String[] GetFilesInFolder(this Assembly assembly, String folderName) =>
            assembly.GetManifestResourceNames().Where(name => name.StartsWith(folderName + ".")).ToArray();

        public static String FindFileOrThrow(this Assembly assembly, String fileName) =>
            assembly.GetManifestResourceNames().FirstOrDefault(name => name.EndsWith(fileName))
                ?? throw new FileNotFoundException("No embedded resource " + fileName);

        public static String[] FindFiles(this Assembly assembly, String regexPattern) =>
            assembly.GetManifestResourceNames().Where(name => Regex.IsMatch(name, regexPattern)).ToArray();

        public static Stream GetStream(this Assembly assembly, String resourceName) =>
            assembly.GetManifestResourceStream(resourceName)
                ?? throw new FileNotFoundException("No embedded resource " + resourceName);

        public static String ReadTextFile(this Assembly assembly, String resourceName)
        {
            using (var reader = new StreamReader(assembly.GetStream(resourceName)))
            {
                return reader.ReadToEnd();
            }
        }

        public static Byte[] ReadBinaryFile(this Assembly assembly, String resourceName)
        {
            using (var stream = assembly.GetStream(resourceName))
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        public static BitmapImage ReadImage(this Assembly assembly, String resourceName) =>
            BitmapImage.FromResource(assembly, resourceName);

        public static void ExtractFile(this Assembly assembly, String resourceName, String filePathName) =>
            File.WriteAllBytes(filePathName, assembly.ReadBinaryFile(resourceName));
    }
}
