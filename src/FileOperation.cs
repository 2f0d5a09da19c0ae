/*
 * Copies installation files into a target folder and writes a settings XML file that describes an
 * LDAP directory object. CopyFiles does a flat, overwriting copy and lets exceptions reach the
 * caller. CopyDirectory recurses through subfolders under a Constants.WindowsServiceFiles folder
 * and reports failure by returning false. CreateXML binds to the LDAP path, reads the object's
 * GUID and change time, and saves them as attributes. The methods share no state, need no call
 * order, and each traces its entry and exit through Tracer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.DirectoryServices;
using UserPasswordSelfServiceCommon;
using Constants = UserPasswordSelfServiceCommon.Constants;
using ElreVan.Utilities;

namespace InstallWindowsService
{
    public class FileOperation
    {
        /// <summary>
        /// Copies only the top-level files of sourcePath, not subfolders. destinationpath must
        /// already exist, and any I/O error reaches the caller because nothing here catches it.
        /// </summary>
        public static void CopyFiles(string sourcePath, string destinationpath)
        {
            Tracer.LogEntrace(sourcePath, destinationpath);            

            //Copy Files
            string[] files = Directory.GetFiles(sourcePath);

            // Copy the files and overwrite destination files if they already exist.
            foreach (string s in files)
            {
                // Use static Path methods to extract only the file name from the path. 
                if (File.Exists(Path.Combine(destinationpath, Path.GetFileName(s))))
                {
                    // An existing file is deleted first because File.Copy without an overwrite
                    // flag throws when the target already exists.
                    File.Delete(Path.Combine(destinationpath, Path.GetFileName(s)));
                    File.Copy(s, Path.Combine(destinationpath, Path.GetFileName(s)));
                }
                else
                    File.Copy(s, Path.Combine(destinationpath, Path.GetFileName(s)));
            }

            Tracer.LogExit();
        }

        /// <summary>
        /// This function is used to copy directory-Copies the specified parameters 
        /// </summary>
        /// <param name="sourcePath">Source path.</param>
        /// <param name="destinationPath">Destination path.</param>
        /// <param name="overwriteexisting">if set to <c>true</c> [overwriteexisting].</param>
        /// <param name="subFolder">set by the recursion, whose destination already lies inside the Constants.WindowsServiceFiles folder.</param>
        public static bool CopyDirectory(String sourcePath, String destinationPath, bool overwriteexisting, bool subFolder = false)
        {
            Tracer.LogEntrace(sourcePath, destinationPath);            

            // A missing source folder copies nothing and still returns true.
            bool ret = true;
            try
            {
                // Only the outermost call appends the folder, and recursion passes true so it is
                // not appended again. For example, destination D:\app with a source subfolder bin
                // becomes D:\app\<WindowsServiceFiles>\bin\.
                if (!subFolder)
                    destinationPath = Path.Combine(destinationPath, Constants.WindowsServiceFiles);
            
                // Trailing separators let later lines build paths by plain concatenation, such as
                // destinationPath + flinfo.Name.
                string sep = Path.DirectorySeparatorChar.ToString();
                sourcePath = sourcePath.EndsWith(sep) ? sourcePath : sourcePath + sep;
                destinationPath = destinationPath.EndsWith(sep) ? destinationPath : destinationPath + sep;

                if (Directory.Exists(sourcePath))
                {
                    if (Directory.Exists(destinationPath) == false)
                        Directory.CreateDirectory(destinationPath);

                    foreach (string fls in Directory.GetFiles(sourcePath))
                    {
                        FileInfo flinfo = new FileInfo(fls);
                            // With overwriteexisting false, an existing target throws IOException.
                            // The catch turns that into false and skips the remaining files and
                            // subfolders at this level.
                            flinfo.CopyTo(destinationPath + flinfo.Name, overwriteexisting);
                    }
                    foreach (string drs in Directory.GetDirectories(sourcePath))
                    {
                        DirectoryInfo drinfo = new DirectoryInfo(drs);
                        // A failed subfolder sets the result to false, but the loop keeps copying
                        // the remaining sibling folders.
                        if (CopyDirectory(drs, destinationPath + drinfo.Name, overwriteexisting, true) == false)
                            ret = false;
                    }
                }
            }

            catch (Exception ex)
            {
                Tracer.LogException(ex);
                ret = false;
            }

            Tracer.LogExit(ret);

            return ret;
        }

        /// <summary>
        /// Writes ServerSettings.xml; false when it could not be written.
        /// </summary>
        public static bool CreateXML(string pathToSave, string scopeLdap, string value)
        {
            Tracer.LogEntrace(pathToSave, scopeLdap, value);            
          
            bool created = false;
            try
            {
                XElement serverSettings = new XElement("ServerSettings");
                using (DirectoryEntry entry = new DirectoryEntry(scopeLdap))
                {
                    // objectGUID comes back as a byte array. If it is absent, the Guid constructor
                    // throws and the catch returns false.
                    var objectGUID = entry.Properties["objectGUID"].Value as byte[];
                    var guid = new Guid(objectGUID);
                    // whenChanged is written in its ToString form. A missing value throws and
                    // likewise yields false.
                    serverSettings.Add(new XAttribute(Constants.Scope, value), new XAttribute("id", guid.ToString()), new XAttribute("Timestamp", entry.Properties["whenChanged"].Value.ToString()));
                }
                // The file is saved after the entry is disposed, so a failure while saving still
                // leaves created false.
                serverSettings.Save(Path.Combine(pathToSave, Constants.ServerSettingsXml));
                created = true;
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
                Tracer.Log(ex.Message);
                Tracer.Log(ex.Message);
            }

            Tracer.LogExit(created);
            return created;
        }
    }
}
