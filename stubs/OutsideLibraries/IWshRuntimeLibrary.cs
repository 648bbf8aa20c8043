// Stand-in for the IWshRuntimeLibrary COM interop (Windows Script Host): a shortcut is written on
// Save() through the WScript.Shell COM object, late bound (fails where there is no Windows Script Host).
using System;
using System.Reflection;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string Arguments { get; set; }
        string TargetPath { get; set; }
        string IconLocation { get; set; }
        string WorkingDirectory { get; set; }
        string Description { get; set; }
        int WindowStyle { get; set; }
        void Save();
    }

    public class WshShell
    {
        /// <summary>
        /// Unlike the library, whose shortcut object reads an existing shortcut at pathLink, this
        /// one starts empty and reaches COM only in Save.
        /// </summary>
        public object CreateShortcut(string pathLink) { return new WshShortcut(pathLink); }

        private class WshShortcut : IWshShortcut
        {
            private readonly string pathLink;

            public WshShortcut(string pathLink) { this.pathLink = pathLink; }

            public string Arguments { get; set; }
            public string TargetPath { get; set; }
            public string IconLocation { get; set; }
            public string WorkingDirectory { get; set; }
            public string Description { get; set; }
            public int WindowStyle { get; set; }

            public void Save()
            {
                object shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell", true));
                object link = shell.GetType().InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, shell, new object[] { pathLink });
                Type type = link.GetType();
                foreach (var property in new[] { Tuple.Create("Arguments", (object)Arguments), Tuple.Create("TargetPath", (object)TargetPath),
                    Tuple.Create("IconLocation", (object)IconLocation), Tuple.Create("WorkingDirectory", (object)WorkingDirectory),
                    Tuple.Create("Description", (object)Description), Tuple.Create("WindowStyle", (object)WindowStyle) })
                    if (property.Item2 != null)
                        type.InvokeMember(property.Item1, BindingFlags.SetProperty, null, link, new[] { property.Item2 });
                type.InvokeMember("Save", BindingFlags.InvokeMethod, null, link, null);
            }
        }
    }
}
