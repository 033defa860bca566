using System.Collections.Generic;
using System.IO;
using Wellalor.Data;

namespace Wellalor.Game.Database
{
    /// <summary>
    /// Holds the item entries keyed by ID.
    /// </summary>
    public class CItemDatabase
    {
        private Dictionary<string, CItemEntry> _ItemEntryDictionary = new Dictionary<string, CItemEntry>();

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
        /// Clears the dictionary first, so a load replaces the whole catalogue. Each entry is read
        /// straight from the raw stream between the list header and its end marker.
        /// </summary>
        public void Load(Stream StreamIn)
        {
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
                        ItemEntry.Load(StreamIn);

                        // A repeated ID replaces the earlier entry.
                        _ItemEntryDictionary[ItemEntry.ID] = ItemEntry;
                    }
                    PropertyStream.HandleListEnd();
                }
            }
        }
    }
}
