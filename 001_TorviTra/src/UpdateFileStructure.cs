/*
 * ParseYAML fills UpdateFile, Files, UpdateDuringStartup and FileHashes from a line-by-line text
 * layout, and ToYAML writes that same layout from them. ProcessActions is then called with one of
 * the two lists and checks its copy and move entries against FileHashes, which is keyed by bare
 * file name. The parser is positional: it expects every line in a fixed order and reads the value
 * after the first colon, checking only the section header lines by name. The lists are only
 * appended to, so parsing twice into one instance keeps the entries from the first pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Microsoft.Win32;
using System.Security.Cryptography;

namespace TorviTra
{
	/// <summary>
	/// The UpdateFileStructure class reads and writes the update file, a YAML listing of the
	/// application files with the action to take for each, an optional registry condition and
	/// the MD5 hash of each file. ProcessActions applies the listed actions after checking
	/// the hashes of the files to be copied or moved.
	/// </summary>
	public class UpdateFileStructure
	{
		public UpdateFileStructure()
		{
			UpdateFile = new UpdateFileInfo();
			Files = new List<FileInfo>();
			UpdateDuringStartup = new List<FileInfo>();
			FileHashes = new Dictionary<string, string>();
		}

		public class UpdateFileInfo
		{
            /// <summary>
            /// Always 2, since only the constructor sets it. ToYAML writes this value, while
            /// ParseYAML stores the number it reads in ReadFileVersion instead.
            /// </summary>
            public int Version
            {
                get;
                private set;
            }

            public int ReadFileVersion
            {
                get;
                internal set;
            }

            public DateTime BuildDate
            {
                get;
                set;
            }

			public UpdateFileInfo()
			{
				Version = 2;
				// new DateTime() is DateTime.MinValue until a parsed or assigned date replaces it.
				BuildDate = new DateTime();
			}
		}

		public class FileInfo
		{
			/// <summary>
			/// Written to and read from the file as its integer, so None is 0 and CopyIfNewer is 5.
			/// Reordering the members would change what existing files mean.
			/// </summary>
			public enum FileAction
			{
				None,
				Copy,
                Move,
				Delete,
				DeleteFolder,
				CopyIfNewer,
			}

			public string Filename
			{
				get;
				set;
			}

            public string Destination
            {
                get;
                set;
            }

			public FileAction Action
			{
				get;
				set;
			}

			/// <summary>
			/// A default pair has a null Key, which ToYAML writes as Always and ProcessActions
			/// treats as no condition.
			/// </summary>
			public KeyValuePair<string, string> Condition
			{
				get;
				set;
			}

			public FileInfo()
			{
				Filename = "";
                Destination = "";
				Action = FileAction.None;
				Condition = new KeyValuePair<string, string>();
			}
		}

		public UpdateFileInfo UpdateFile
		{
			get;
			private set;
		}

		public List<FileInfo> Files
		{
			get;
			private set;
		}

        public List<FileInfo> UpdateDuringStartup
        {
            get;
            private set;
        }

        public Dictionary<string, string> FileHashes
        {
            get;
            private set;
        }

		public string ToYAML()
		{
			StringBuilder sb = new StringBuilder();

			sb.AppendLine("UpdateFile:");
			sb.AppendFormat("  Version: {0}\r\n", UpdateFile.Version);
			// Written as a two-digit year plus a time containing colons, so ParseYAML must rejoin
			// the colon-split tokens to read it back.
			sb.AppendFormat("  BuildDate: {0}\r\n", UpdateFile.BuildDate.ToString("dd/MM/yy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
			sb.AppendFormat("  FileCount: {0}\r\n", Files.Count);
            sb.AppendFormat("  UpdateDuringStartupCount: {0}\r\n", UpdateDuringStartup.Count);
			sb.AppendLine("Files:");

			foreach (FileInfo fi in Files)
			{
				sb.AppendFormat("- Filename: '{0}'\r\n", fi.Filename);
				sb.AppendFormat("  Destination: '{0}'\r\n", fi.Destination);
				// The action goes out as its integer value, which ParseYAML casts back.
				sb.AppendFormat("  Action: {0}\r\n", (Int32)(fi.Action));
				if (fi.Condition.Key == null)
					sb.AppendFormat("  Condition: Always\r\n");
				else
					sb.AppendFormat("  Condition: {0}={1}\r\n", fi.Condition.Key, fi.Condition.Value);
			}

            sb.AppendLine("UpdateDuringStartup:");

            foreach (FileInfo fi in UpdateDuringStartup)
            {
                sb.AppendFormat("- Filename: '{0}'\r\n", fi.Filename);
                sb.AppendFormat("  Destination: '{0}'\r\n", fi.Destination);
                sb.AppendFormat("  Action: {0}\r\n", (Int32)(fi.Action));
                if (fi.Condition.Key == null)
                    sb.AppendFormat("  Condition: Always\r\n");
                else
                    sb.AppendFormat("  Condition: {0}={1}\r\n", fi.Condition.Key, fi.Condition.Value);
            }

            // The count is written before the entries so the parser knows how many pairs to read.
            sb.AppendFormat("FileHashCount: {0}\r\n", FileHashes.Count);
            sb.AppendLine("FileHashes:");

            foreach(KeyValuePair<string, string> fh in FileHashes)
            {
                sb.AppendFormat("- Filename: '{0}'\r\n", fh.Key);
                sb.AppendFormat("  MD5: '{0}'\r\n", fh.Value);
            }

			return sb.ToString();
		}

		/// <summary>
		/// Returns true when parsing completes. Every failure is reported by an exception instead,
		/// so false is never returned.
		/// </summary>
		public bool ParseYAML(string yaml)
		{
            // Keeps everything after the first colon only and trims spaces and single quotes from
            // both ends, so the line - Filename: 'C:\App\a.exe' yields C:\App\a.exe with its drive
            // colon intact.
            Func<string, string> GetValue = (string s) => 
            {
                return s.Split(new char[]{':'}, 2)[1].Trim(new char[] { ' ', '\'' });                
            };

			try
			{
				// A null argument is read as an empty string. Every ReadLine then returns null,
				// the header checks pass, the counts stay 0, and parsing stops with the missing
				// file hash count exception.
				using (MemoryStream ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(yaml ?? ""))) // test for null
				{
					StreamReader sr = new StreamReader(ms);
					try
					{
						string curLine;						
						// Each header check below throws only when a line is present and differs
						// from the expected text. End of input passes, and counts left at 0 skip
						// their loops.
						int fileCount = 0, updateDuringStartupCount = 0;

						// UpdateFile:
						if ((curLine = sr.ReadLine()) != null && curLine != "UpdateFile:")
							throw new Exception("Bad file format - missing UpdateFile");

                        // The key text before the colon is never checked, so these header lines
                        // must appear in exactly the order ToYAML writes them.
                        if((curLine = sr.ReadLine()) != null)                       
						    UpdateFile.ReadFileVersion = Int32.Parse(GetValue(curLine));
                        
                        if((curLine = sr.ReadLine()) != null)
                        {
                            // The value holds two colons of its own, so the line splits into four
                            // tokens, and tokens 1 to 3 are rejoined before ParseExact, which
                            // needs the exact dd/MM/yy HH:mm:ss pattern.
                            string[] toks = curLine.Split(new char[] { ':' });
                            string dtString = (toks[1] + ":" + toks[2] + ":" + toks[3]).Trim();
                            UpdateFile.BuildDate = DateTime.ParseExact(dtString, "dd/MM/yy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                        }

                        if ((curLine = sr.ReadLine()) != null)
                            fileCount = Int32.Parse(GetValue(curLine));

                        if ((curLine = sr.ReadLine()) != null)
                            updateDuringStartupCount = Int32.Parse(GetValue(curLine));

						// Files:
						if ((curLine = sr.ReadLine()) != null && curLine != "Files:")
							throw new Exception("Bad file format - missing Files.");

						// Each entry takes exactly four lines: filename, destination, action
						// number and condition.
						for (int i = 0; i < fileCount; i++)
						{
							FileInfo fi = new FileInfo();

                            if ((curLine = sr.ReadLine()) != null)
							    fi.Filename = GetValue(curLine);

                            if ((curLine = sr.ReadLine()) != null)
							    fi.Destination = GetValue(curLine);

                            if ((curLine = sr.ReadLine()) != null)
							    fi.Action = (FileInfo.FileAction)(Int32.Parse(GetValue(curLine)));

                            if ((curLine = sr.ReadLine()) != null)
                            {
                                string cond = GetValue(curLine);

                                // A Key=Value condition is split at each '=', and only the first
                                // two parts are kept, so in A=B=C the value is B. Any other text
                                // except Always throws.
                                if (cond.Contains("="))
                                {
                                    string[] toks = cond.Split(new char[] { '=' });
                                    fi.Condition = new KeyValuePair<string, string>(toks[0], toks[1]);
                                }
                                else
                                    if (cond != "Always")
                                        throw new Exception("Bad file format - malformed condition.");
                            }

							Files.Add(fi);
						}

                        // UpdateDuringStartup:
                        if ((curLine = sr.ReadLine()) != null && curLine != "UpdateDuringStartup:")
                            throw new Exception("Bad file format - missing UpdateDuringStartup");

                        for (int i = 0; i < updateDuringStartupCount; i++)
                        {
                            FileInfo fi = new FileInfo();

                            if ((curLine = sr.ReadLine()) != null)
                                fi.Filename = GetValue(curLine);

                            if ((curLine = sr.ReadLine()) != null)
                                fi.Destination = GetValue(curLine);

                            if ((curLine = sr.ReadLine()) != null)
                                fi.Action = (FileInfo.FileAction)(Int32.Parse(GetValue(curLine)));
                            
                            if ((curLine = sr.ReadLine()) != null)
                            {
                                string cond = GetValue(curLine);

                                if (cond.Contains("="))
                                {
                                    string[] toks = cond.Split(new char[] { '=' });
                                    fi.Condition = new KeyValuePair<string, string>(toks[0], toks[1]);
                                }
                                else
                                    if (cond != "Always")
                                        throw new Exception("Bad file format - malformed condition.");
                            }

                            UpdateDuringStartup.Add(fi);
                        }

                        // Unlike the earlier counts, a missing hash count line throws rather than
                        // leaving the count at 0.
                        int fileHashCount;                        

                        if ((curLine = sr.ReadLine()) != null)
                            fileHashCount = Int32.Parse(GetValue(curLine));
                        else
                            throw new Exception("Bad file format - missing file hash count.");

                        if ((curLine = sr.ReadLine()) != null && curLine != "FileHashes:")
                            throw new Exception("Bad file format - missing file hashes.");

                        for(int i = 0; i < fileHashCount; i++)
                        {
                            string filename = "";
                            string md5 = "";

                            if ((curLine = sr.ReadLine()) != null)
                                filename = GetValue(curLine);

                            if ((curLine = sr.ReadLine()) != null)
                                md5 = GetValue(curLine);

                            // A later pair with the same file name overwrites the earlier hash. An
                            // empty name or hash throws.
                            if (filename != "" && md5 != "")
                                FileHashes[filename] = md5;
                            else
                                throw new Exception("Bad file format - malformed filename/md5 pair.");
                        }
					}
					catch (Exception)
					{						
						throw;
					}
				}
			}
			catch (Exception)
			{				
				throw;
			}

			return true;
		}

        /// <summary>
        /// Applies the actions in list order, so if one throws, the actions already done stay done.
        /// The hash check comes before the condition check, so a copy or move entry needs a
        /// matching hash even when its condition would skip it.
        /// </summary>
        public void ProcessActions(List<FileInfo> files)
        {
            try
            {
                // Load in the Ident subkey of HKEY_LOCAL_MACHINE
                // Conditions in the update file refer to values of this key
                // to determine program behavior
                RegistryKey identKey = Registry.LocalMachine;
                identKey = identKey.OpenSubKey("Ident");

                foreach(FileInfo file in files)
                {
                    // Check for correct MD5 before applying any actions
                    if(file.Action == FileInfo.FileAction.Copy || 
                        file.Action == FileInfo.FileAction.Move)
                    {
                        // Hashes are looked up by file name without its folder, so two entries
                        // with the same name in different folders share one hash.
                        if(!FileHashes.ContainsKey(Path.GetFileName(file.Filename)))
                        {
                            throw new Exception("Missing file hash key: " + file.Filename);
                        }

                        // The comparison is exact and CalculateMD5 returns lower-case hex, so
                        // hashes in the file must be lower case to match.
                        if (FileHashes[Path.GetFileName(file.Filename)] != 
                            CalculateMD5(file.Filename))
                        {
                            throw new Exception("MD5 mismatch for " + 
                                file.Filename + 
                                "; stopping update process.");
                        }
                    }

                    // Skip the file if the key isn't present in the registry
                    // or it does not match the expected value, per the yaml file
                    if (file.Condition.Key != null)
                    {
                        // A missing registry value yields null, which differs from any parsed
                        // expected value, so the entry is skipped.
                        string val = (string)(identKey.GetValue(file.Condition.Key));
                        if (file.Condition.Value != val) continue;
                    }

                    switch(file.Action)
                    {
                        case FileInfo.FileAction.Copy:
                            System.IO.File.Copy(file.Filename, file.Destination, true);
                            break;

                        case FileInfo.FileAction.Move:
                            // Move copies with overwrite and then deletes the source, so a failure
                            // between the two steps leaves both files in place.
                            System.IO.File.Copy(file.Filename, file.Destination, true);
                            System.IO.File.Delete(file.Filename);
                            break;

                        case FileInfo.FileAction.Delete:
                            System.IO.File.Delete(file.Filename);
                            break;

                        case FileInfo.FileAction.DeleteFolder:
                            // Directory.Delete without the recursive flag throws if the folder is
                            // not empty.
                            System.IO.Directory.Delete(file.Filename);
                            break;

                        case FileInfo.FileAction.None:
                            break;
                    }
                }
            }
            catch(Exception)
            {
                throw;
            }
        }
        
        /// <summary>
        /// Returns the 32 lower-case hex digits of the file's MD5 with BitConverter's dashes
        /// removed, so AB-CD-… becomes abcd…. The file must exist and be readable.
        /// </summary>
        public string CalculateMD5(string filename)
        {
            using (var md5 = MD5.Create())
            {
                using (var stream = System.IO.File.OpenRead(filename))
                {
                    return BitConverter
                        .ToString(md5.ComputeHash(stream))
                        .Replace("-", "")
                        .ToLower
                        (System.Globalization.CultureInfo.InvariantCulture);
                }
            }
        }

	}
}
