/*
 * Checks that starting the program with no argument removes three things: a product's registration
 * in a folder-backed Mono registry, the install folder that the settings file names, and the
 * settings file itself. Another product's entry stays. The constructor builds that registry tree
 * in a fresh temporary folder, and Dispose deletes the tree and the settings file after each test.
 * Run points MONO_REGISTRY_PATH at the tree. A missing settings file, or one without the name
 * attribute, must give a nonzero exit before the registration is touched.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace UnSetup.Tests
{
    /// <summary>
    /// The program started with no argument. The settings file lies at the code's fixed path, so the
    /// tests of this class, which run one after another, write it only for their run.
    /// </summary>
    public class DirectRemovalTests : IDisposable
    {
        const string ProductKey = "077FD3E80D774964FBBED83F230C930C";
        /// <summary>
        /// A new random folder per instance keeps each test's registry tree apart, while the
        /// settings path below is the same for every test.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        readonly string products;
        readonly string productFolder;
        readonly string settings = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Raltafen", "InstallPath.xml");

        public DirectRemovalTests()
        {
            // Mono keeps each key as a folder named in lower case; the upper-case link is the name
            // Windows lists the product under.
            products = Path.Combine(root, "registry", "ClassesRoot", "installer", "products");
            productFolder = Path.Combine(products, ProductKey.ToLower());
            Directory.CreateDirectory(productFolder);
            Directory.CreateDirectory(Path.Combine(products, "otherproduct"));
            Process.Start("ln", "-s " + ProductKey.ToLower() + " " + Path.Combine(products, ProductKey)).WaitForExit();
            Directory.CreateDirectory(Path.GetDirectoryName(settings));
        }

        public void Dispose()
        {
            // File.Delete does not throw when the file is absent, which is the case after the
            // second test's first run.
            File.Delete(settings);
            Directory.Delete(root, true);
        }

        int Run(out string errors)
        {
            return ProgramRun.Run("", new Dictionary<string, string> {
                { "MONO_REGISTRY_PATH", Path.Combine(root, "registry") } }, out errors);
        }

        [Fact]
        public void NoArgumentRemovesRegistrationFolderAndSettings()
        {
            // The ampersand in the path checks that the program reads the XML-escaped attribute
            // back as the real path.
            string folder = Path.Combine(root, "R&D", "client");
            // A subfolder and several files mean only a recursive removal passes the check below.
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "sub", "data.txt"), "x");
            File.WriteAllText(Path.Combine(folder, "client.dll"), "x");
            File.WriteAllText(Path.Combine(folder, "uninstallgs5.0client.exe"), "x");
            File.WriteAllText(settings, "<InstallPath name=\"" + folder.Replace("&", "&amp;") + "\"/>");

            string errors;
            Assert.Equal(0, Run(out errors));

            Assert.False(Directory.Exists(productFolder));
            // The sibling product must survive, which shows that the removal is limited to this
            // product's key.
            Assert.True(Directory.Exists(Path.Combine(products, "otherproduct")));
            Assert.False(Directory.Exists(folder));
            Assert.False(File.Exists(settings));
        }

        [Fact]
        public void MissingOrIncompleteSettingsStopBeforeTheRegistration()
        {
            string errors;
            Assert.NotEqual(0, Run(out errors));
            Assert.Contains("无法找到系统路径的配置文件", errors);
            Assert.True(Directory.Exists(productFolder));

            // This file has an attribute, but not the name attribute the first test writes, so the
            // second run must fail on the install path.
            File.WriteAllText(settings, "<InstallPath path=\"/tmp\"/>");
            Assert.NotEqual(0, Run(out errors));
            Assert.Contains("无法获取配置文件中客户端的按住路径信息", errors);
            Assert.True(Directory.Exists(productFolder));
        }
    }
}
