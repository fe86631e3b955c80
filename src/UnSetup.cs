/*
 * Removes the client in one of two ways: by starting msiexec for a given package, or by cleaning
 * up directly. The constructor fills both argument templates once, and Run picks msiexec or the
 * direct path according to the mode. The direct path reads the install folder from an XML file
 * under common application data. It then deletes the product's subkey under HKCR
 * Installer\Products, empties and removes the install folder while keeping this executable, and
 * finally deletes the XML file. The XML must be read before anything is deleted, because the last
 * step removes it.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Windows.Forms;

namespace UnSetup
{
    /// <summary>
    /// UnSetup方式
    /// </summary>
    public enum UnSetupType { 
        CmdLine,
        FormGuide,
        ConUnInstall
    }


    /// <summary>
    /// 客户端的卸载操作
    /// </summary>
    public class UnSetup
    {
        /// <summary>
        /// Matched exactly against the subkey names under Installer\Products to find the entry to
        /// delete.
        /// </summary>
        private const string GSINSTALLKEY = "077FD3E80D774964FBBED83F230C930C";
        private const string GSPRODUCTKEY = "{8E3DF770-77D0-4694-BFEB-8DF332C039C0}";
        /// <summary>
        /// Compared with lower-cased file names, so it must stay lower case for this executable to
        /// be spared.
        /// </summary>
        private const string ASSEMBLYNAME = "uninstallgs5.0client.exe";

        UnSetupType type;
        /// <summary>
        /// The constructor fills {0}; /quiet and /qn make msiexec run without any user interface.
        /// </summary>
        string msiCmdLine = "/x \"{0}\" /quiet /passive /qn";
        string msiFormGuide = "/x \"{0}\" ";

        /// <summary>
        /// 定义客户端卸载操作类
        /// </summary>
        /// <param name="type">卸载方式：自动模式、向导模式和直接卸载模式</param>
        /// <param name="applicationName">主控客户端的安装包文件名或GUID</param>
        public UnSetup(UnSetupType type, string applicationName)
        {
            this.type = type;
            // Quotes are stripped because both templates already wrap the name in quotes; a null
            // name gives an empty pair of quotes after /x.
            string safeName = applicationName == null ? "" : applicationName.Replace("\"", "");
            // Formatting overwrites the template fields, so each instance formats them only once.
            msiCmdLine = string.Format(msiCmdLine, safeName);
            msiFormGuide = string.Format(msiFormGuide, safeName);
        }
        
        /// <summary>
        /// 执行
        /// </summary>
        public void Run()
        {
            //执行MSIExec
            if (type == UnSetupType.CmdLine)
                System.Diagnostics.Process.Start("Msiexec.exe", msiCmdLine);
            else if (type == UnSetupType.FormGuide)
                System.Diagnostics.Process.Start("Msiexec.exe", msiFormGuide);
            else if (type == UnSetupType.ConUnInstall)
                ConUnInstall();
        }


        /// <summary>
        /// 卸载客户端程序
        /// </summary>
        private void ConUnInstall()
        {
            // 卸载客户端程序
            string productGuid = GSINSTALLKEY;      /*卸载包GUID*/
            // Runs first and throws if the XML file or its attribute is missing, so in that case
            // nothing is removed.
            string installPath = GetInstallPath();  /*从InstallPath.xml获取安装路径*/
           
            //1、清除注册表中的Product信息
            Microsoft.Win32.RegistryKey node = null;
            //首先获取所有有关卸载的GUID，
            //然后查找要卸载GUID，并删除
            try
            {
                // OpenSubKey returns null when the key is absent, which makes GetSubKeyNames
                // throw; that exception leaves ConUnInstall before any file is touched.
                node = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(
                           "Installer\\Products",
                           Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree,
                           System.Security.AccessControl.RegistryRights.FullControl);
                string[] keys = node.GetSubKeyNames();
                List<string> lstGuid = new List<string>();
                lstGuid.AddRange(keys);

                // A missing subkey is not treated as an error; removal simply continues with the
                // files.
                if (lstGuid.Contains(productGuid))
                {
                    node.DeleteSubKeyTree(productGuid);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (node != null)
                    node.Close();
            }

            
            //2、删除系统中的文件
            if (installPath != null)
            {
                try
                {
                    //2.1 清空目录下的子目录
                    string[] dirs = Directory.GetDirectories(installPath);
                    if (dirs != null && dirs.Length > 0)
                    {
                        // Subfolders are deleted recursively, so nested content needs no separate
                        // pass.
                        for (int i = 0; i < dirs.Length; i++)
                            Directory.Delete(dirs[i], true);
                    }

                    //2.2 循环删除当前目录下的文件
                    string[] files = Directory.GetFiles(installPath);
                    if (files != null && files.Length > 0)
                    {
                        for (int i = 0; i < files.Length; i++)
                        {
                            string fileName = Path.GetFileName(files[i]);
                            //当前文件与本程序不一致时，可以删除
                            if (fileName.ToLower() != ASSEMBLYNAME)
                                File.Delete(files[i]);
                        }
                    }

                    //2.3 删除目录
                    // Windows cannot delete the file of a running program, so the folder is kept,
                    // holding only this program, when this program runs from it.
                    string programFolder = Path.GetDirectoryName(Application.ExecutablePath);
                    // The executable's folder has no trailing separator, so installPath is made
                    // absolute and trimmed before the case-insensitive compare. For example,
                    // C:\App\ matches C:\App, and the folder is then kept.
                    if (!string.Equals(Path.GetFullPath(installPath).TrimEnd('\\', '/'), programFolder,
                                       StringComparison.OrdinalIgnoreCase))
                        Directory.Delete(installPath, true);
                }
                catch (Exception ex)
                {
                    // Any error stops the remaining file deletions but not step 3, so the XML file
                    // is still removed.
                    MessageBox.Show("删除文件时发生错误，请手动删除！"
                                            + "错误信息：" + ex.Message);
                }
            }

            // 3、删除安装目录xml
            string configPath = Environment.GetFolderPath(
                                              Environment.SpecialFolder.CommonApplicationData);
            configPath = Path.Combine(configPath, @"Raltafen\InstallPath.xml");
            if (File.Exists(configPath))
                File.Delete(configPath);
        }


        /// <summary>
        /// 获取GS客户端的安装路径
        /// </summary>
        private string GetInstallPath()
        {
            string configPath = Environment.GetFolderPath(
                                                Environment.SpecialFolder.CommonApplicationData);
            // This is the same file that ConUnInstall deletes in its final step.
            configPath = Path.Combine(configPath, @"Raltafen\InstallPath.xml");

            if (!File.Exists(configPath))
                throw new Exception("无法找到系统路径的配置文件！请确认路径：" + configPath);

            XmlDocument doc = new XmlDocument();
            // With a null resolver, external DTDs and entities are not fetched while the file
            // loads.
            doc.XmlResolver = null;
            doc.Load(configPath);

            // Evaluated from the document node, so it matches only a root element named
            // InstallPath; the path comes from that element's name attribute.
            XmlNodeList nodes = doc.SelectNodes(@"InstallPath");
            if (nodes == null || nodes.Count == 0)
                throw new Exception("无法获取配置文件中客户端的按住路径信息！请确认文件：" + configPath);

            XmlAttribute attribute = nodes[0].Attributes["name"];
            if (attribute == null)
                throw new Exception("无法获取配置文件中客户端的按住路径信息！请确认文件：" + configPath);

            return attribute.Value;
        }
    }
}
