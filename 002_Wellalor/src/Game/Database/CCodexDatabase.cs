using System.Collections;
using System.IO;
using Wellalor.Data;

namespace Wellalor.Game.Database
{
    /// <summary>
    /// Holds the codex entries in load order.
    /// </summary>
    public class CCodexDatabase
    {
        private ArrayList _CodexEntryList = new ArrayList();

        public ArrayList CodexEntryList
        {
            get { return _CodexEntryList; }
        }

        /// <summary>
        /// Each entry writes itself straight to the raw stream between the list header and its end
        /// marker, so Load reads entries from that same stream in the same order.
        /// </summary>
        public void Save(Stream StreamOut)
        {
            CPropertyStream PropertyStream = new CPropertyStream(StreamOut);

            PropertyStream.Save_List("CodexEntryList", _CodexEntryList.Count);
            for (int i = 0; i < _CodexEntryList.Count; i++)
            {
                CCodexEntry CodexEntry = (CCodexEntry)_CodexEntryList[i];
                CodexEntry.Save(StreamOut);
            }
            PropertyStream.Save_List_Done();

            PropertyStream.Save_Done();
        }

        /// <summary>
        /// Clears the list first, so a load replaces the whole catalogue.
        /// </summary>
        public void Load(Stream StreamIn)
        {
            _CodexEntryList.Clear();

            CPropertyStream PropertyStream = new CPropertyStream(StreamIn);
            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("CodexEntryList", PropertyType.List))
                {
                    PropertyStream.HandleListBegin();
                    uint ListSize = PropertyStream.GetListCount();
                    for (int i = 0; i < ListSize; i++)
                    {
                        CCodexEntry CodexEntry = new CCodexEntry();
                        // Entries are read from the underlying stream, mirroring how Save writes them.
                        CodexEntry.Load(StreamIn);

                        _CodexEntryList.Add(CodexEntry);
                    }
                    PropertyStream.HandleListEnd();
                }
            }
        }
    }
}
