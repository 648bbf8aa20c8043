// Stand-in for Microsoft.WindowsAPICodePack (Windows shell services): the common open/folder dialog,
// shown with the Windows Forms dialogs, and reading a file's shell property through the Windows
// Shell.Application COM object (late bound; fails where there is no Windows shell).
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult { None, Ok, Cancel }

    public abstract class CommonFileDialog
    {
        public static bool IsPlatformSupported { get { return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6; } }

        public string InitialDirectory { get; set; }
        public string FileName { get; protected set; }

        public abstract CommonFileDialogResult ShowDialog();
    }

    public class CommonOpenFileDialog : CommonFileDialog
    {
        public bool IsFolderPicker { get; set; }

        public override CommonFileDialogResult ShowDialog()
        {
            if (IsFolderPicker)
                using (var dialog = new FolderBrowserDialog { SelectedPath = InitialDirectory ?? string.Empty })
                    return result(dialog.ShowDialog(), dialog.SelectedPath);
            using (var dialog = new OpenFileDialog { InitialDirectory = InitialDirectory ?? string.Empty })
                return result(dialog.ShowDialog(), dialog.FileName);
        }

        private CommonFileDialogResult result(DialogResult dialogResult, string name)
        {
            if (dialogResult != DialogResult.OK) return CommonFileDialogResult.Cancel;
            FileName = name;
            return CommonFileDialogResult.Ok;
        }
    }
}

namespace Microsoft.WindowsAPICodePack.Shell.PropertySystem
{
    public struct PropertyKey
    {
        public PropertyKey(Guid formatId, int propertyId) { FormatId = formatId; PropertyId = propertyId; }
        public Guid FormatId { get; }
        public int PropertyId { get; }
    }

    public interface IShellProperty
    {
        object ValueAsObject { get; }
    }

    public static class SystemProperties
    {
        public static class System
        {
            public static PropertyKey Comment { get { return new PropertyKey(new global::System.Guid("F29F85E0-4FF9-1068-AB91-08002B27B3D9"), 6); } }
        }
    }
}

namespace Microsoft.WindowsAPICodePack.Shell
{
    using Microsoft.WindowsAPICodePack.Shell.PropertySystem;

    public class ShellObject
    {
        private ShellObject(string path) { Properties = new ShellProperties(path); }

        /// <summary>
        /// This only makes the path absolute, so a file that does not exist surfaces later as
        /// FileNotFoundException from GetProperty; the library's FromParsingName instead throws a
        /// ShellException at once when the shell cannot create the item.
        /// </summary>
        public static ShellObject FromParsingName(string parsingName) { return new ShellObject(Path.GetFullPath(parsingName)); }

        public ShellProperties Properties { get; }
    }

    public class ShellProperties
    {
        private readonly string path;

        internal ShellProperties(string path) { this.path = path; }

        /// <summary>Reads the property with FolderItem2.ExtendedProperty("{fmtid} pid").</summary>
        public IShellProperty GetProperty(PropertyKey key)
        {
            object shell = Activator.CreateInstance(Type.GetTypeFromProgID("Shell.Application", true));
            object folder = call(shell, "NameSpace", Path.GetDirectoryName(path));
            object item = call(folder, "ParseName", Path.GetFileName(path));
            if (item == null) throw new FileNotFoundException(path);
            return new ShellProperty(call(item, "ExtendedProperty", "{" + key.FormatId.ToString().ToUpperInvariant() + "} " + key.PropertyId));
        }

        private static object call(object target, string method, params object[] args)
        {
            return target.GetType().InvokeMember(method, BindingFlags.InvokeMethod, null, target, args);
        }

        private class ShellProperty : IShellProperty
        {
            public ShellProperty(object value) { ValueAsObject = value; }
            public object ValueAsObject { get; }
        }
    }
}
