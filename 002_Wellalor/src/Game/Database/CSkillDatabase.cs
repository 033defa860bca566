/*
 * Keeps skill entries both in an ordered list and in a dictionary keyed by their ID, and writes or
 * reads the list through a property stream. Load clears both collections and then fills them
 * together. Code that edits the list directly must call RebuildDictionary afterwards, or
 * FindSkillEntry will return stale results.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Wellalor.Data;

// CSkillDatabase
namespace Wellalor.Game.Database
{
    public class CSkillDatabase
    {
        // Data
        public List<CSkillEntry> SkillEntryList { get { return _SkillEntryList; } } // CSkillEntry
        private List<CSkillEntry> _SkillEntryList = new List<CSkillEntry>(); // CSkillEntry
        public Dictionary<string, CSkillEntry> SkillEntryDictionary { get { return _SkillEntryDictionary; } }
        private Dictionary<string, CSkillEntry> _SkillEntryDictionary = new Dictionary<string, CSkillEntry>();

        // Utility functions
        public CSkillEntry FindSkillEntry(string ID)
        {
            // The null check comes first because Dictionary.ContainsKey throws on a null key.
            if (ID == null) return null;
            else if (_SkillEntryDictionary.ContainsKey(ID)) return _SkillEntryDictionary[ID];
            else return null;
        }

        // Misc functions
        public void RebuildDictionary()
        {
            _SkillEntryDictionary.Clear();
            for (int i = 0; i < _SkillEntryList.Count; i++)
            {
                var e = _SkillEntryList[i];
                // Indexer assignment lets a later entry with a duplicate ID replace the earlier
                // one, while the list still keeps both.
                _SkillEntryDictionary[e.ID] = e;
            }
        }

        // Serialization functions
        public void Save(Stream StreamOut)
        {
            var ps = new CPropertyStream(StreamOut);

            // SkillEntryList
            ps.Save_List("SkillEntryList", _SkillEntryList.Count);
            for (int i = 0; i < _SkillEntryList.Count; i++)
            {
                var e = _SkillEntryList[i];
                // Each entry writes itself straight to the raw stream, between the list header and
                // Save_List_Done.
                e.Save(StreamOut);
            }
            ps.Save_List_Done();

            ps.Save_Done();
        }
        public void Load(Stream StreamIn)
        {
            _SkillEntryList.Clear();
            _SkillEntryDictionary.Clear();
            var ps = new CPropertyStream(StreamIn);
            while (ps.Load())
            {
                if (ps.Check("SkillEntryList", PropertyType.List))
                {
                    ps.HandleListBegin();
                    var c = ps.GetListCount();
                    for (long i = 0; i < c; i++)
                    {
                        var e = new CSkillEntry();
                        e.Load(StreamIn);
                        _SkillEntryList.Add(e);
                        // If more than one SkillEntryList property is read, entries are appended,
                        // and a duplicate ID maps to the last one loaded.
                        _SkillEntryDictionary[e.ID] = e;
                    }
                    ps.HandleListEnd();
                }
            }
        }
    }
}
