// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Storage namespace, which MonoGame does not have.
// Only the members the game calls. A container is a folder on disk,
// StorageDevice.RootDirectory/<container name>. Names inside it may use '\' or '/' and any case, as
// on Windows: each part is matched to what is on disk ignoring case, and what is created gets the
// name as given. The Begin/End calls complete at once.
using System;
using System.IO;
using System.Threading;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        /// <summary>
        /// Folder that holds the containers; tests may point it elsewhere.
        /// </summary>
        public static string RootDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);

        private StorageDevice()
        {
        }

        public static IAsyncResult BeginShowSelector(AsyncCallback Callback, object State)
        {
            return _Complete(new StorageDevice(), Callback, State);
        }

        public static StorageDevice EndShowSelector(IAsyncResult Result)
        {
            return (StorageDevice)((CCompletedResult)Result).Value;
        }

        public IAsyncResult BeginOpenContainer(string DisplayName, AsyncCallback Callback, object State)
        {
            string ContainerDirectory = Path.Combine(RootDirectory, DisplayName);
            Directory.CreateDirectory(ContainerDirectory);

            return _Complete(new StorageContainer(ContainerDirectory), Callback, State);
        }

        public StorageContainer EndOpenContainer(IAsyncResult Result)
        {
            return (StorageContainer)((CCompletedResult)Result).Value;
        }

        private static IAsyncResult _Complete(object Value, AsyncCallback Callback, object State)
        {
            CCompletedResult Result = new CCompletedResult(Value, State);
            if (Callback != null)
            {
                Callback(Result);
            }
            return Result;
        }

        /// <summary>
        /// An operation that finished when it began; its wait handle is already set.
        /// </summary>
        private sealed class CCompletedResult : IAsyncResult
        {
            public readonly object Value;
            private readonly object _State;
            private readonly ManualResetEvent _WaitHandle = new ManualResetEvent(true);

            public CCompletedResult(object Value, object State)
            {
                this.Value = Value;
                _State = State;
            }

            public object AsyncState { get { return _State; } }
            public WaitHandle AsyncWaitHandle { get { return _WaitHandle; } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }
    }

    public sealed class StorageContainer
    {
        private readonly string _Directory;

        internal StorageContainer(string Directory)
        {
            _Directory = Directory;
        }

        public bool DirectoryExists(string DirectoryName)
        {
            return Directory.Exists(_Resolve(DirectoryName));
        }

        public void CreateDirectory(string DirectoryName)
        {
            Directory.CreateDirectory(_Resolve(DirectoryName));
        }

        public bool FileExists(string File)
        {
            return System.IO.File.Exists(_Resolve(File));
        }

        public Stream OpenFile(string File, FileMode Mode, FileAccess Access)
        {
            string FilePath = _Resolve(File);

            // The caller makes a file's folder from Path.GetDirectoryName, which does not split at
            // '\' off Windows, so a file being created gets its missing folders here.
            if (Mode != FileMode.Open && Mode != FileMode.Truncate)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            }

            return new FileStream(FilePath, Mode, Access);
        }

        /// <summary>
        /// SearchPattern is a folder and a wildcard, e.g. "save3\*". Returns container paths.
        /// </summary>
        public string[] GetFileNames(string SearchPattern)
        {
            string[] Paths = Directory.GetFiles(_ResolvePatternDirectory(SearchPattern), _PatternName(SearchPattern), _PatternOptions);
            return _ToContainerPaths(Paths);
        }

        public string[] GetDirectoryNames(string SearchPattern)
        {
            string[] Paths = Directory.GetDirectories(_ResolvePatternDirectory(SearchPattern), _PatternName(SearchPattern), _PatternOptions);
            return _ToContainerPaths(Paths);
        }

        public void DeleteFile(string File)
        {
            System.IO.File.Delete(_Resolve(File));
        }

        public void DeleteDirectory(string DirectoryName)
        {
            Directory.Delete(_Resolve(DirectoryName));
        }

        private static readonly char[] _Separators = { '\\', '/' };
        private static readonly EnumerationOptions _PatternOptions = new EnumerationOptions { MatchCasing = MatchCasing.CaseInsensitive };

        /// <summary>
        /// Turns a container name into a path on disk, taking each part that exists in any case
        /// and the rest as given.
        /// </summary>
        private string _Resolve(string Name)
        {
            string FullPath = _Directory;

            foreach (string Part in Name.Split(_Separators, StringSplitOptions.RemoveEmptyEntries))
            {
                string NextPath = Path.Combine(FullPath, Part);

                if (!Path.Exists(NextPath) && Directory.Exists(FullPath))
                {
                    foreach (string Entry in Directory.EnumerateFileSystemEntries(FullPath))
                    {
                        if (string.Equals(Path.GetFileName(Entry), Part, StringComparison.OrdinalIgnoreCase))
                        {
                            NextPath = Entry;
                            break;
                        }
                    }
                }

                FullPath = NextPath;
            }

            return FullPath;
        }

        private string _ResolvePatternDirectory(string SearchPattern)
        {
            int Split = SearchPattern.LastIndexOfAny(_Separators);
            return _Resolve(Split < 0 ? "" : SearchPattern.Substring(0, Split));
        }

        private static string _PatternName(string SearchPattern)
        {
            return SearchPattern.Substring(SearchPattern.LastIndexOfAny(_Separators) + 1);
        }

        private string[] _ToContainerPaths(string[] Paths)
        {
            for (int i = 0; i < Paths.Length; i++)
            {
                Paths[i] = Path.GetRelativePath(_Directory, Paths[i]);
            }
            return Paths;
        }
    }
}
