/*
 * Keeps weapon entries in a list that sets the order for saving, plus a dictionary keyed by ID for
 * lookup. Load fills both together, but code that edits WeaponEntryList directly must call
 * RebuildDictionary to bring the lookup back in line. Save and Load share one property stream, and
 * each entry reads or writes itself on the same underlying stream between the list markers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Wellalor.Data;

namespace Wellalor.Game.Database
{
    public class CWeaponDatabase
    {
        private ArrayList _WeaponEntryList = new ArrayList();
        public ArrayList WeaponEntryList
        {
            get
            {
                return _WeaponEntryList;
            }
        }

        private Dictionary<string, CWeaponEntry> _WeaponEntryDictionary = new Dictionary<string, CWeaponEntry>();
        public Dictionary<string, CWeaponEntry> WeaponEntryDictionary
        {
            get
            {
                return _WeaponEntryDictionary;
            }
        }

        /// <summary>
        /// Returns null for a null or unknown ID instead of throwing.
        /// </summary>
        public CWeaponEntry FindWeaponEntry(string ID)
        {
            if (ID == null) return null;
            if (_WeaponEntryDictionary.ContainsKey(ID)) return _WeaponEntryDictionary[ID];
            return null;
        }

        /// <summary>
        /// When two entries share an ID, the later one in the list wins the lookup, but both stay
        /// in the list.
        /// </summary>
        public void RebuildDictionary()
        {
            _WeaponEntryDictionary.Clear();
            for (int i = 0; i < _WeaponEntryList.Count; i++)
            {
                CWeaponEntry WeaponEntry = (CWeaponEntry)_WeaponEntryList[i];
                _WeaponEntryDictionary[WeaponEntry.ID] = WeaponEntry;
            }
        }

        public void Save(System.IO.Stream StreamOut)
        {
            CPropertyStream PropertyStream = new CPropertyStream(StreamOut);

            PropertyStream.Save_List("WeaponEntryList", _WeaponEntryList.Count);

            for (int i = 0; i < _WeaponEntryList.Count; i++)
            {
                CWeaponEntry WeaponEntry = (CWeaponEntry)_WeaponEntryList[i];
                WeaponEntry.Save( StreamOut );
            }

            PropertyStream.Save_List_Done();

            PropertyStream.Save_Done();
        }

        public void Load(System.IO.Stream StreamIn)
        {
            _WeaponEntryList.Clear();
            _WeaponEntryDictionary.Clear();

            CPropertyStream PropertyStream = new CPropertyStream(StreamIn);

            while (PropertyStream.Load())
            {
                // Properties other than WeaponEntryList go unhandled in this loop.
                if( PropertyStream.Check( "WeaponEntryList", PropertyType.List) )
                {
                    PropertyStream.HandleListBegin();

                    uint EntryCount = PropertyStream.GetListCount();
                    for (int i = 0; i < EntryCount; i++)
                    {
                        CWeaponEntry WeaponEntry = new CWeaponEntry();
                        // Each entry reads itself from the raw stream, so entries must follow in
                        // the order Save wrote them.
                        WeaponEntry.Load(StreamIn);
                        _WeaponEntryList.Add(WeaponEntry);
                        _WeaponEntryDictionary[ WeaponEntry.ID ] = WeaponEntry;
                    }

                    PropertyStream.HandleListEnd();
                }
            }
        }
    }
}
