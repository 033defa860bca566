using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace Wellalor.Manager
{
    /// <summary>
    /// A simple class that manages File operations within the game. Operations revolve around
    /// loading and unloading resources.
    /// </summary>
    public class CFileManager
    {
        #region " CPath "

        // CPath helper class, used exclusively for stripping unnecessary data pathways.
        private class CPath
        {
            /// <summary>
            /// These are lowercased path segments with "." removed and ".." already applied against
            /// the earlier ones. A ".." with nothing before it to undo is kept as a segment.
            /// </summary>
            private List<string> _NodeList = new List<string>();

            public CPath(string Path)
            {
                // Case and separators are normalized so the same folder given in different forms
                // compares equal.
                Path = Path.ToLower();
                Path = Path.Replace('/', '\\');
                string tempNode = "";

                for (int i = 0; i < Path.Length; i++)
                {
                    if (Path[i] == '\\')
                    {
                        // Check for up and current directory operators.
                        if (tempNode == ".." && _NodeList.Count > 0 && _NodeList[_NodeList.Count - 1] != "..")
                            _NodeList.RemoveAt(_NodeList.Count - 1);
                        else if (tempNode == ".")
                        { }
                        else
                            _NodeList.Add(tempNode);

                        // An empty segment from a doubled or leading separator is kept as an empty
                        // node. So "\a" rebuilds as "\a".
                        tempNode = "";
                    }
                    else
                    {
                        tempNode += Path[i];
                    }
                }

                // The last segment has no trailing separator, so it is added here. A trailing
                // separator leaves nothing behind.
                if (tempNode != "")
                {
                    _NodeList.Add(tempNode);
                }
            }

            public override string ToString()
            {
                string PathAsString = "";

                if (_NodeList.Count > 0)
                {
                    for (int i = 0; i < _NodeList.Count - 1; i++)
                        PathAsString += _NodeList[i] + "\\";

                    PathAsString += _NodeList[_NodeList.Count - 1];
                }

                return PathAsString;
            }
        }

        #endregion

        /// <summary>
        /// Paths here are lowercased and joined with backslashes, as on Windows. Where the file
        /// system uses another separator and is case-sensitive, this finds the file or folder on
        /// disk whose path matches the given one in any case. A path with no match is returned as
        /// it is, so File.Exists on it stays false.
        /// </summary>
        private static string FindOnDisk(string WindowsPath)
        {
            if (Path.DirectorySeparatorChar == '\\')
                return WindowsPath;

            string Found = WindowsPath.StartsWith("\\") || WindowsPath.StartsWith("/") ? "/" : ".";
            foreach (string Part in WindowsPath.Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string Exact = Path.Combine(Found, Part);
                if (!Path.Exists(Exact) && Directory.Exists(Found))
                {
                    foreach (string Entry in Directory.EnumerateFileSystemEntries(Found))
                    {
                        if (string.Equals(Path.GetFileName(Entry), Part, StringComparison.OrdinalIgnoreCase))
                        {
                            Exact = Entry;
                            break;
                        }
                    }
                }

                Found = Exact;
            }

            return Found;
        }

        #region " Member Variables "

        List<string> _DataFolderList = new List<string>();

        #endregion

        #region " Share Methods "

        /// <summary>
        /// Adds a path to a data folder that will be searched when retrieving files.
        /// </summary>
        /// <param name="FolderPath">The new data folder.</param>
        public void AddDataFolder(string FolderPath)
        {
            // This stores a lowercased, backslash-only form with no trailing separator.
            // TransformPathFromAbsoluteToRelative relies on that when it strips the prefix plus
            // one separator.
            CPath Path = new CPath(FolderPath);
            FolderPath = Path.ToString();
            Globals.Console.Print("FileManager: AddDataFolder(\"" + FolderPath.Replace('\\', '/') + "\")", Microsoft.Xna.Framework.Color.Yellow);
            _DataFolderList.Add(FolderPath);
        }

        public string ResolveFullPath(string FileName)
        {
            // Folders added later are searched first, so they override files of the same name in
            // earlier folders.
            for (int i = _DataFolderList.Count - 1; i >= 0; i--)
            {
                string DataFolder = _DataFolderList[i].Replace('/', '\\');
                string FullPath = FindOnDisk(Path.Combine(DataFolder, FileName));

                if (File.Exists(FullPath))
                {
                    return FullPath;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a version of a url which safe to use in URI objects. This only
        /// escapes spaces since that is the most common bad character and we don't
        /// want to escape things a user specified.
        /// </summary>
        /// <param name="FilePath">The url which is to be escaped.</param>
        /// <returns>An escaped version of the input string.</returns>
        public string EscapeSpacesForURI(string FilePath)
        {
            StringBuilder EscapedPath = new StringBuilder();

            // Look for spaces and use escaped codes instead. We don't care about slashes.
            for (int i = 0; i < FilePath.Length; i++)
            {
                char CurrentCharacter = FilePath[i];

                if (CurrentCharacter == ' ')
                {
                    EscapedPath.Append("%20");
                }
                else
                {
                    EscapedPath.Append(CurrentCharacter);
                }
            }

            return EscapedPath.ToString();
        }

        /// <summary>
        /// Opens a stream to a file.
        /// </summary>
        /// <param name="FileName">The name of the file to open.</param>
        /// <returns>A Stream.</returns>
        public Stream OpenFile(string FileName)
        {
            // The name is lowercased before joining; FindOnDisk finds it on disk in any case.
            FileName = FileName.ToLower().Replace('/', '\\');

            for (int i = _DataFolderList.Count - 1; i >= 0; i--)
            {
                string DataFolder = _DataFolderList[i].Replace('/', '\\');
                string FullPath = FindOnDisk(Path.Combine(DataFolder, FileName));

                if (File.Exists(FullPath))
                {
                    return File.Open(FullPath, FileMode.Open, FileAccess.Read, FileShare.Read);
                }
            }

            // A missing file gives null, not an exception. The caller owns the returned stream and
            // must dispose it.
            return null;
        }

        public DateTime GetLastWriteTime(string FileName)
        {
            for (int i = _DataFolderList.Count - 1; i >= 0; i--)
            {
                string DataFolder = _DataFolderList[i].Replace('/', '\\');
                string FullPath = FindOnDisk(Path.Combine(DataFolder, FileName.Replace('/','\\')));

                if (File.Exists(FullPath))
                {
                    return File.GetLastWriteTime(FullPath);
                }
            }

            // MinValue marks a file not found in any data folder.
            return DateTime.MinValue;
        }    
    

        /// <summary>
        /// Builds a relative path to the input Path by tracing it's root back to the datafolder
        /// it came from. For instance, the input path: "./data2/content/sub/file.txt" would return
        /// "sub/file.txt". The input: "./data2/content/file.txt" would return the path as "file.txt".
        /// </summary>
        /// <param name="Path">The path to create the relative path from.</param>
        /// <param name="KeepCase">Determines if the output should preserve the case of the input. By
        /// default the output is lowercase.</param>
        /// <param name="KeepExtension">Determines if the extension of the input file should remain
        /// in the relative path.</param>
        public string TransformPathFromAbsoluteToRelative(string Path, bool KeepCase, bool KeepExtension)
        {
            if (KeepCase == false)
            {
                Path = Path.ToLower();
            }

            Path = Path.Replace('/', '\\');
            // The last "content\" segment wins. For example, "c:\game\content\a\content\b.xnb"
            // gives "b.xnb", and no data folder is consulted.
            string ContentString = "content\\";
            int ContentIndex = Path.LastIndexOf(ContentString, StringComparison.OrdinalIgnoreCase);

            if (ContentIndex != -1)
            {
                string RelativePath = Path.Substring(ContentIndex + ContentString.Length);

                if (KeepExtension == false)
                {
                    RelativePath = System.IO.Path.ChangeExtension(RelativePath, null);
                }

                return RelativePath;
            }
            else
            {
                // Folders are tried in the order they were added, unlike lookup. The first prefix
                // match wins, and the match is not required to end at a segment boundary.
                for(int i = 0; i < _DataFolderList.Count; i++)
                {
                    if(Path.StartsWith(_DataFolderList[i], StringComparison.OrdinalIgnoreCase))
                    {
                        // The + 1 skips the separator after the folder prefix. For folder "data"
                        // and path "data\x.png" the result is "x.png".
                        string RelativePath = Path.Substring(_DataFolderList[i].Length + 1);
                        if (KeepExtension == false)
                        {
                            RelativePath = System.IO.Path.ChangeExtension(RelativePath, null);
                        }

                        return RelativePath;
                    }
                }

                // A path under no known folder comes back only lowercased and with backslashes,
                // and it keeps its extension even when KeepExtension is false.
                return Path;
            }
        }

        #endregion
    }
}
