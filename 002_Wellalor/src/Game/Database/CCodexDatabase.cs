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
        /// Clears the list first, so a load replaces the whole catalogue. Each entry is read
        /// straight from the raw stream between the list header and its end marker.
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
                        CodexEntry.Load(StreamIn);

                        _CodexEntryList.Add(CodexEntry);
                    }
                    PropertyStream.HandleListEnd();
                }
            }
        }
    }
}
