/*
 * Reads the resource names WPF compiled into the program's assembly and checks that each page URI
 * the code refers to, including SelectMode's view in both modes, matches a compiled .baml entry.
 */
using System.Collections;
using System.Linq;
using System.Resources;
using Raylib.Multidrop.ViewModels.fieldcalibration;
using Xunit;

namespace Multidrop.Tests
{
    // The pages the code knows only by URI are compiled into the program under those URIs.
    public class ViewTests
    {
        [Fact]
        public void PagesNamedByUriAreCompiledIn()
        {
            var assembly = typeof(SelectMode).Assembly;
            string[] pages;
            // WPF keeps compiled pages in the assembly's ".g.resources" stream, keyed by
            // lower-case relative path.
            using (var reader = new ResourceReader(assembly.GetManifestResourceStream(assembly.GetName().Name + ".g.resources")))
                pages = reader.Cast<DictionaryEntry>().Select(e => (string)e.Key).ToArray();
            // As WPF resolves them: relative to the assembly, case-insensitive, compiled .xaml as .baml.
            bool compiled(string uri) => pages.Contains(uri.TrimStart('/').Replace('\\', '/').ToLowerInvariant().Replace(".xaml", ".baml"));

            // View is read before and after setting TwoColorMode, so the URI for each mode is
            // checked.
            var selectMode = new SelectMode(null);
            Assert.True(compiled(selectMode.View.OriginalString));
            selectMode.TwoColorMode = true;
            Assert.True(compiled(selectMode.View.OriginalString));
            // Both backslash-relative and rooted URIs appear; compiled normalises each, e.g.
            // views\SelectDeviceType.xaml becomes views/selectdevicetype.baml.
            foreach (string uri in new[] { @"views\SelectDeviceType.xaml", @"views\SelectDevicePage.xaml", @"views\SelectMultidropDevices.xaml",
                @"views\ConfigureUSBConnection.xaml", @"views\ConfigureEthernetConnection.xaml", "/Views/FieldCalibrationPoint.xaml",
                "/Views/FieldCalibrationOnePointFinalize.xaml", "/Views/FieldCalibrationTwoPointFinalize.xaml", "/Views/FieldCalibrationValidation.xaml" })
                Assert.True(compiled(uri), uri);
        }
    }
}
