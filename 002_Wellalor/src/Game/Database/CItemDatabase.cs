using System.Collections;
using System.Collections.Generic;
using System.IO;
using Wellalor.Data;

namespace Wellalor.Game.Database
{
    /// <summary>
    /// Holds item entries in load order in the list and keyed by ID in the dictionary.
    /// Anything that edits the list must call RebuildDictionary, or lookups go stale.
    /// </summary>
    public class CItemDatabase
    {
        private ArrayList _ItemEntryList = new ArrayList();
        private Dictionary<string, CItemEntry> _ItemEntryDictionary = new Dictionary<string, CItemEntry>();

        public ArrayList ItemEntryList
        {
            get { return _ItemEntryList; }
        }

        /// <summary>
        /// Returns null for a null ID or an unknown ID instead of throwing.
        /// </summary>
        public CItemEntry FindItemEntry(string ID)
        {
            if (ID == null) return null;

            if (_ItemEntryDictionary.ContainsKey(ID)) return _ItemEntryDictionary[ID];
            return null;
        }

        /// <summary>
        /// With duplicate IDs the later entry in the list wins.
        /// </summary>
        public void RebuildDictionary()
        {
            _ItemEntryDictionary.Clear();
            for (int i = 0; i < _ItemEntryList.Count; i++)
            {
                CItemEntry ItemEntry = (CItemEntry)_ItemEntryList[i];
                _ItemEntryDictionary[ItemEntry.ID] = ItemEntry;
            }
        }

        /// <summary>
        /// Each entry writes itself straight to the raw stream between the list header and its end
        /// marker, so Load reads entries from that same stream in the same order.
        /// </summary>
        public void Save(Stream StreamOut)
        {
            CPropertyStream PropertyStream = new CPropertyStream(StreamOut);

            PropertyStream.Save_List("ItemEntryList", _ItemEntryList.Count);
            for (int i = 0; i < _ItemEntryList.Count; i++)
            {
                CItemEntry ItemEntry = (CItemEntry)_ItemEntryList[i];
                ItemEntry.Save(StreamOut);
            }
            PropertyStream.Save_List_Done();

            PropertyStream.Save_Done();
        }

        /// <summary>
        /// Clears both collections first, so a load replaces the whole catalogue.
        /// </summary>
        public void Load(Stream StreamIn)
        {
            _ItemEntryList.Clear();
            _ItemEntryDictionary.Clear();

            CPropertyStream PropertyStream = new CPropertyStream(StreamIn);
            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("ItemEntryList", PropertyType.List))
                {
                    PropertyStream.HandleListBegin();
                    uint ListSize = PropertyStream.GetListCount();
                    for (int i = 0; i < ListSize; i++)
                    {
                        CItemEntry ItemEntry = new CItemEntry();
                        // Entries are read from the underlying stream, mirroring how Save writes them.
                        ItemEntry.Load(StreamIn);

                        _ItemEntryList.Add(ItemEntry);
                        // A repeated ID replaces the earlier dictionary entry while both stay in the list.
                        _ItemEntryDictionary[ItemEntry.ID] = ItemEntry;
                    }
                    PropertyStream.HandleListEnd();
                }
            }
        }
    }
}
