using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Diagnostics;

using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using System.Data;
using System.Data.SQLite;
using System.ComponentModel;
using ActiveNet;
using TorviTra;

namespace ActiveNet
{
    public static class UpdateFileBuilder
    {
        public static void Build(FolderBrowserDialog dlg)
        {
            // The previous cursor is restored in the finally block, so it comes back even on
            // cancel or an exception.
            Cursor cursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                string updSrcFolder = @"C:\Users\devuser\Documents\Dev VS2015\QUAVIRA_Programs_1\_QUAVIRA_Folder\Release";
                dlg.SelectedPath = updSrcFolder;

                if (dlg.ShowDialog() == DialogResult.Cancel)
                {
                    return;
                }

                updSrcFolder = dlg.SelectedPath;
                // The chosen folder must contain TorveVel.dll. Its version names the package,
                // picks the archive format and decides the SharpZipLib rule. If it is missing, the
                // outer catch reports the problem and nothing is built.
                Version dllVersion = AssemblyName.GetAssemblyName(updSrcFolder + "\\TorveVel.dll").Version;

                // Generate an empty SQLite database to ensure they're always present in the update, then 
                // subsequently copy over the database from the live folder.
                CreateEmptySQLiteFile(updSrcFolder);

                // Remove an existing update yaml file
                string yamlFile = Path.Combine(updSrcFolder, "Update.yaml");
                // File.Delete does not throw when the file is absent, so a first build in a clean
                // folder works.
                File.Delete(yamlFile);

                // Build up the update file
                var installFiles = Directory.EnumerateFiles(updSrcFolder).Where(x => !x.ToLower().EndsWith(".upd") && !x.ToLower().EndsWith(".yaml"));
                string updatePath = @"\SD Card\QUAVIRA\Update\";
                UpdateFileStructure structure = new UpdateFileStructure();
                structure.UpdateFile.BuildDate = DateTime.Now;

                UpdateFileStructure.FileInfo fileInfo = new UpdateFileStructure.FileInfo();
                // Only the entries each call adds to the structure matter. The returned FileInfo
                // is overwritten by the next call and is not used afterwards.
                fileInfo = ScanFiles(installFiles, updatePath, structure, fileInfo);
                fileInfo = AddFilesToKeep(dllVersion, structure);
                fileInfo = AddFilesToDelete(updatePath, structure);

                // Now write the file out
                string yaml = structure.ToYAML();

                try
                {
                    using (StreamWriter outputFile = new StreamWriter(yamlFile))
                    {
                        outputFile.WriteLine(yaml);
                    }
                }
                catch (Exception ex)
                {
                    // A failed manifest write is reported, and no package is built without it.
                    MessageBox.Show("Error saving YAML file: " + ex.Message, "ActiveNet");
                    return;
                }

                // Create a zip file containing all the install files + the update file
                string updFile = BuildZipFile(dlg, dllVersion);

                try
                {
                    string argument = "/select, \"" + updFile + "\"";

                    // The /select switch opens Explorer with the new package highlighted. The path
                    // is quoted because it may contain spaces.
                    Process.Start("explorer.exe", argument);
                }
                catch (Win32Exception win32Exception)
                {
                    //if the path is invalid
                    Console.WriteLine(win32Exception.Message);
                }

                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Problem building updater: " + ex.Message, "ActiveNet");
                return;
            }
            finally
            {
                Cursor.Current = cursor;
            }
        }

        private static UpdateFileStructure.FileInfo AddFilesToDelete(string updPath, UpdateFileStructure structure)
        {
            UpdateFileStructure.FileInfo fileInfo;
            fileInfo = new UpdateFileStructure.FileInfo();

            // Entries are run in the order they are added, so the manifest itself is deleted
            // before its whole update folder.
            fileInfo.Filename = @"\SD Card\QUAVIRA\Update\Update.yaml";
            fileInfo.Destination = "";
            fileInfo.Action = UpdateFileStructure.FileInfo.FileAction.Delete;
            structure.UpdateDuringStartup.Add(fileInfo);

            // Now add all the files that need to be deleted
            fileInfo = new UpdateFileStructure.FileInfo();
            fileInfo.Filename = updPath;
            fileInfo.Destination = "";
            fileInfo.Action = UpdateFileStructure.FileInfo.FileAction.DeleteFolder;
            structure.UpdateDuringStartup.Add(fileInfo);
            return fileInfo;
        }

        private static string BuildZipFile(FolderBrowserDialog dlg, Version dllVersion)
        {
            string updateFile = dlg.SelectedPath + string.Format(@"\QUAVIRA_Firmware{0}.{1}.upd", dllVersion.Major, dllVersion.Minor);
            File.Delete(updateFile);
            // Unlike the manifest scan, this takes Update.yaml and quavira.sqlite along. Only .upd
            // files are skipped, so an older package is never packed inside a new one.
            var installFiles = Directory.EnumerateFiles(dlg.SelectedPath).Where(x => !x.ToLower().EndsWith(".upd"));

            // If the version is earlier than V4, then just do the simple package otherwise build up the 
            // package using the new package format and add an encryption password
            string password = "";
            // Below major version 4 a plain zip is written. The password is empty, so no AES
            // encryption is applied. From version 4 on, the Tarlike archive is used instead.
            if (dllVersion.Major < 4)
            {
                BuildZipFile(installFiles.ToArray(), updateFile, password);
            }
            else
            {
                byte[] outData = Tarlike.EncryptedCompressedArchive(installFiles.ToArray());
                using (var fs = File.OpenWrite(updateFile))
                {
                    fs.Write(outData, 0, outData.Length);
                }
            }

            return updateFile;
        }

        private static UpdateFileStructure.FileInfo AddFilesToKeep(Version dllVersion, UpdateFileStructure structure)
        {
            // Now add a few files that we don't want over-written

            UpdateFileStructure.FileInfo fileInfo;
            // QUAVIRA_Boot.exe is copied only if newer, while the libraries below are always copied.
            fileInfo = new UpdateFileStructure.FileInfo();
            fileInfo.Filename = @"\FlashDisk\QUAVIRA\QUAVIRA_Boot.exe";
            fileInfo.Destination = @"\FlashDisk\AutoRun\QUAVIRA_Boot.exe";
            fileInfo.Action = UpdateFileStructure.FileInfo.FileAction.CopyIfNewer;
            structure.UpdateDuringStartup.Add(fileInfo);

            // The SharpZipLib copy rule is added only for versions 3.0 to 3.8. Version 3.9 and
            // anything other than major 3 do not get it.
            if (dllVersion.Major == 3 && dllVersion.Minor < 9)
            {
                fileInfo = new UpdateFileStructure.FileInfo();
                fileInfo.Filename = @"\FlashDisk\QUAVIRA\SharpZipLib.dll";
                fileInfo.Destination = @"\FlashDisk\AutoRun\SharpZipLib.dll";
                fileInfo.Action = UpdateFileStructure.FileInfo.FileAction.CopyIfNewer;
                structure.UpdateDuringStartup.Add(fileInfo);
            }

            fileInfo = new UpdateFileStructure.FileInfo();
            fileInfo.Filename = @"\FlashDisk\QUAVIRA\TorveVel.dll";
            fileInfo.Destination = @"\FlashDisk\AutoRun\TorveVel.dll";
            fileInfo.Action = UpdateFileStructure.FileInfo.FileAction.Copy;
            structure.UpdateDuringStartup.Add(fileInfo);

            fileInfo = new UpdateFileStructure.FileInfo();
            fileInfo.Filename = @"\FlashDisk\QUAVIRA\OpenNETCF.Configuration.dll";
            fileInfo.Destination = @"\FlashDisk\AutoRun\OpenNETCF.Configuration.dll";
            fileInfo.Action = UpdateFileStructure.FileInfo.FileAction.Copy;
            structure.UpdateDuringStartup.Add(fileInfo);

            fileInfo = new UpdateFileStructure.FileInfo();
            fileInfo.Filename = @"\FlashDisk\QUAVIRA\OpenNETCF.dll";
            fileInfo.Destination = @"\FlashDisk\AutoRun\OpenNETCF.dll";
            fileInfo.Action = UpdateFileStructure.FileInfo.FileAction.Copy;
            structure.UpdateDuringStartup.Add(fileInfo);

            fileInfo = new UpdateFileStructure.FileInfo();
            fileInfo.Filename = @"\FlashDisk\QUAVIRA\OpenNETCF.Drawing.dll";
            fileInfo.Destination = @"\FlashDisk\AutoRun\OpenNETCF.Drawing.dll";
            fileInfo.Action = UpdateFileStructure.FileInfo.FileAction.Copy;
            structure.UpdateDuringStartup.Add(fileInfo);

            fileInfo = new UpdateFileStructure.FileInfo();
            fileInfo.Filename = @"\FlashDisk\QUAVIRA\SQLite.Interop.110.dll";
            fileInfo.Destination = @"\FlashDisk\AutoRun\SQLite.Interop.110.dll";
            fileInfo.Action = UpdateFileStructure.FileInfo.FileAction.Copy;
            structure.UpdateDuringStartup.Add(fileInfo);

            fileInfo = new UpdateFileStructure.FileInfo();
            fileInfo.Filename = @"\FlashDisk\QUAVIRA\System.Data.SQLite.dll";
            fileInfo.Destination = @"\FlashDisk\AutoRun\System.Data.SQLite.dll";
            fileInfo.Action = UpdateFileStructure.FileInfo.FileAction.Copy;
            structure.UpdateDuringStartup.Add(fileInfo);

            fileInfo = new UpdateFileStructure.FileInfo();
            fileInfo.Filename = @"\FlashDisk\QUAVIRA\System.Data.SQLite.xml";
            fileInfo.Destination = @"\FlashDisk\AutoRun\System.Data.SQLite.xml";
            fileInfo.Action = UpdateFileStructure.FileInfo.FileAction.Copy;
            structure.UpdateDuringStartup.Add(fileInfo);

            return fileInfo;
        }

        private static UpdateFileStructure.FileInfo ScanFiles(IEnumerable<string> installFiles, string updatePath, UpdateFileStructure structure, UpdateFileStructure.FileInfo fileInfo)
        {
            // Now scan through the firmware files
            foreach (string x in installFiles)
            {
                fileInfo = new UpdateFileStructure.FileInfo();
                // Filename is the device-side path in the update folder, made from updatePath plus
                // the bare file name.
                string filename = updatePath + Path.GetFileName(x);
                fileInfo.Filename = filename;

                // Set the destination
                if (filename.ToLower().EndsWith("calibrate.dat") || filename.ToLower().EndsWith("quavira.sqlite"))
                {
                    fileInfo.Destination = Path.Combine(@"\SD Card\QUAVIRA", Path.GetFileName(x));
                }
                else
                {
                    fileInfo.Destination = Path.Combine(@"\FlashDisk\QUAVIRA", Path.GetFileName(x));
                }

                // Check based on radio type
                if (filename.ToLower().EndsWith("radio.exe"))
                {
                    // radio.exe is installed only on MK9600 aerials and radio2.exe only on nRF52.
                    // The name radio2.exe does not end with radio.exe, so the two checks never
                    // both apply.
                    fileInfo.Condition = new KeyValuePair<string, string>("Aerial", "MK9600");
                }
                if (filename.ToLower().EndsWith("radio2.exe"))
                {
                    fileInfo.Condition = new KeyValuePair<string, string>("Aerial", "nRF52");
                }

                fileInfo.Action = UpdateFileStructure.FileInfo.FileAction.CopyIfNewer;

                // Used to check the files after the update is complete, this will ensure a file that should be there can't
                // accidentally be overwritten.
                structure.FileHashes[Path.GetFileName(fileInfo.Filename)] = structure.CalculateMD5(x);

                structure.Files.Add(fileInfo);

                // Now repeat the process for another radio type 
                if (filename.ToLower().EndsWith("radio.exe"))
                {
                    UpdateFileStructure.FileInfo newFile = new UpdateFileStructure.FileInfo();
                    newFile.Filename = fileInfo.Filename;
                    newFile.Destination = "";
                    newFile.Condition = new KeyValuePair<string, string>("Aerial", "nRF52");
                    newFile.Action = UpdateFileStructure.FileInfo.FileAction.Delete;
                    structure.Files.Add(newFile);
                }
                if (filename.ToLower().EndsWith("radio2.exe"))
                {
                    UpdateFileStructure.FileInfo newFile = new UpdateFileStructure.FileInfo();
                    newFile.Filename = fileInfo.Filename;
                    newFile.Destination = "";
                    newFile.Condition = new KeyValuePair<string, string>("Aerial", "MK9600");
                    newFile.Action = UpdateFileStructure.FileInfo.FileAction.Delete;
                    structure.Files.Add(newFile);
                }
            }

            return fileInfo;
        }

        private static void CreateEmptySQLiteFile(string updSrcFolder)
        {
            string fn = Path.Combine(updSrcFolder, "quavira.sqlite");
            File.Delete(fn);
            var cs = new TorviTra.SQLiteConnectionStringBuilder { DataSource = fn }.ConnectionString;
            var con = new SQLiteConnection(cs);
            con.Open();
            SQLiteSetup.AddTables(con);  // connection goes in here
            con.Close();
        }

        public static void BuildZipFile(string[] filenames, string zipFileName, string password)
        {
            try
            {
                using (ZipOutputStream zip = new ZipOutputStream(File.Create(zipFileName)))
                {
                    // Compression Method: BEST_SPEED, BEST_COMPRESSION, DEFAULT_COMPRESSION, NO_COMPRESSION
                    zip.SetLevel(5);

                    // Specify the password used to encrypt the files in the zip archive.
                    if (!string.IsNullOrEmpty(password))
                        zip.Password = password;

                    foreach (string filename in filenames)
                    {
                        // Entry adalah satu entity untuk masing2 file yang akan di compress didalam file *.zip
                        ZipEntry entry = new ZipEntry(Path.GetFileName(filename));
                        if (!String.IsNullOrEmpty(password))
                        {
                            // With a password, entries use 128-bit AES and Zip64 is turned off.
                            entry.AESKeySize = 128;     // Bit length for encryption - choose 128, 192 or 256
                            zip.UseZip64 = UseZip64.Off;
                        }
                        entry.DateTime = DateTime.Now;

                        // Prepare object entry untuk di compress
                        zip.PutNextEntry(entry);

                        // Create linear buffer untuk group of bytes
                        byte[] buffer = new byte[1000 * 1000];

                        // Convert file ke bytes dengan menggunakan FileStream.
                        // Using merupakan statement yang digunakan untuk memastikan bahwa object
                        // akan di destroy walaupun terjadi error atau pengecualian
                        using (FileStream fs = File.OpenRead(filename))
                        {

                            // Baca bytes dari file umtuk dimasukkan ke dalam buffer
                            int sourceBytes;
                            // The last read returns 0, and writing zero bytes adds nothing, so the
                            // do/while loop ends cleanly.
                            do
                            {
                                sourceBytes = fs.Read(buffer, 0, buffer.Length);
                                zip.Write(buffer, 0, sourceBytes);
                            } while (sourceBytes > 0);
                        }

                        // Tulis data dari dalam buffer menjadi archive zip
                        zip.CloseEntry();
                    }
                }
            }
            catch (Exception exc)
            {
                // The exception is shown to the user and rethrown, so the caller does not take an
                // incomplete zip for a package.
                MessageBox.Show(string.Format("Exception during processing {0}", exc.Message));

                throw;
            }
        }

        public static void ExtractZipFile(string archiveFilenameIn, string password, string outFolder)
        {
            ZipFile zf = null;
            try
            {
                FileStream fs = File.OpenRead(archiveFilenameIn);
                zf = new ZipFile(fs);
                if (!String.IsNullOrEmpty(password))
                {
                    zf.Password = password;     // AES encrypted entries are handled automatically
                }
                foreach (ZipEntry zipEntry in zf)
                {
                    if (!zipEntry.IsFile)
                    {
                        continue;           // Ignore directories
                    }
                    String entryFileName = zipEntry.Name;

                    byte[] buffer = new byte[4096];     // 4K is optimum
                    Stream zipStream = zf.GetInputStream(zipEntry);

                    String fullZipToPath = Path.Combine(outFolder, entryFileName);
                    // Entries whose names resolve outside outFolder, for example through "..", are
                    // skipped.
                    if (!IsInsideFolder(outFolder, fullZipToPath))
                    {
                        continue;           // Ignore entries that resolve outside the output folder
                    }
                    string directoryName = Path.GetDirectoryName(fullZipToPath);
                    // For a relative file name this can be empty, and then no directory is
                    // created.
                    if (directoryName.Length > 0)
                        Directory.CreateDirectory(directoryName);

                    // Unzip file in buffered chunks. This is just as fast as unpacking
                    // to a buffer the full size of the file, but does not waste memory.
                    // The "using" will close the stream even if an exception occurs.
                    using (FileStream streamWriter = File.Create(fullZipToPath))
                    {
                        StreamUtils.Copy(zipStream, streamWriter, buffer);
                    }
                }
            }
            finally
            {
                if (zf != null)
                {
                    // Setting IsStreamOwner lets Close also close the FileStream opened above.
                    zf.IsStreamOwner = true;
                    zf.Close();
                }
            }
        }

        private static bool IsInsideFolder(string folder, string path)
        {
            // An empty folder means the current directory. A trailing separator is added so that
            // C:\out does not match C:\output\x, because the base C:\out\ is not a prefix of it.
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(path);
            // Both paths are made absolute first, and the comparison ignores case.
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Measures the time from construction until Dispose. It is meant for a using block.
    /// </summary>
    internal class UsingTimer : IDisposable
    {
        private readonly Stopwatch _stopwatch;
        private readonly string _tag;

        static int _depth = 0;

        internal UsingTimer(string tag)
        {
            _stopwatch = new Stopwatch();
            _stopwatch.Start();
            _tag = tag;
            _depth++;
        }

        void IDisposable.Dispose()
        {
            _stopwatch.Stop();
        }
    }
}
