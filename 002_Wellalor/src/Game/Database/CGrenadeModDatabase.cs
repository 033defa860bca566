/*
 * Keeps grenade mod entries both in an ordered list and in a dictionary keyed by ID. It saves and
 * loads them as one list property in a property stream. Each entry writes its own data straight
 * into the same stream, between the list header and its end marker. Save and Load must therefore
 * keep this framing and the entry order in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.IO;
using Wellalor.Data;

namespace Wellalor.Game.Database
{
    public class CGrenadeModDatabase
    {
        private ArrayList _GrenadeModEntryList = new ArrayList();
        /// <summary>
        /// Keyed by entry ID; with duplicate IDs the list keeps every entry while the dictionary
        /// keeps only the last.
        /// </summary>
        private Dictionary<string, CGrenadeModEntry> _GrenadeModEntryDictionary = new Dictionary<string, CGrenadeModEntry>();

        public ArrayList GrenadeModEntryList
        {
            get { return _GrenadeModEntryList; }
        }

        public Dictionary<string, CGrenadeModEntry> GrenadeModEntryDictionary
        {
            get { return _GrenadeModEntryDictionary; }
        }

        public CGrenadeModEntry FindGrenadeModEntry(string ID)
        {
            // A null or unknown ID returns null instead of throwing.
            if (ID == null) return null;

            if (_GrenadeModEntryDictionary.ContainsKey(ID)) return _GrenadeModEntryDictionary[ID];
            return null;
        }

        /// <summary>
        /// Needed after the list is edited through GrenadeModEntryList, since that leaves the
        /// dictionary untouched.
        /// </summary>
        public void RebuildDictionary()
        {
            _GrenadeModEntryDictionary.Clear();
            for (int i = 0; i < _GrenadeModEntryList.Count; i++)
            {
                CGrenadeModEntry SA = (CGrenadeModEntry)_GrenadeModEntryList[i];
                _GrenadeModEntryDictionary[SA.ID] = SA;
            }
        }

        public void Save(Stream StreamOut)
        {
            CPropertyStream PropertyStream = new CPropertyStream(StreamOut);

            // Save grenade mod entries
            PropertyStream.Save_List("GrenadeModEntryList", _GrenadeModEntryList.Count);
            for (int i = 0; i < _GrenadeModEntryList.Count; i++)
            {
                CGrenadeModEntry Entry = (CGrenadeModEntry)_GrenadeModEntryList[i];
                // Each entry writes to the raw stream, between the list header and the end marker.
                Entry.Save(StreamOut);
            }
            PropertyStream.Save_List_Done();

            PropertyStream.Save_Done();
        }

        public void Load(Stream StreamIn)
        {
            // Clears both collections first, so a load replaces the contents instead of merging.
            _GrenadeModEntryList.Clear();
            _GrenadeModEntryDictionary.Clear();

            CPropertyStream PropertyStream = new CPropertyStream(StreamIn);
            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("GrenadeModEntryList", PropertyType.List))
                {
                    PropertyStream.HandleListBegin();
                    uint ListSize = PropertyStream.GetListCount();
                    for (int i = 0; i < ListSize; i++)
                    {
                        CGrenadeModEntry GrenadeEntry = new CGrenadeModEntry();
                        // Reads as many entries as the saved count, each from the raw stream where
                        // Save wrote it.
                        GrenadeEntry.Load(StreamIn);

                        _GrenadeModEntryList.Add(GrenadeEntry);
                        _GrenadeModEntryDictionary[GrenadeEntry.ID] = GrenadeEntry;
                    }
                    PropertyStream.HandleListEnd();
                }
            }
        }
    }
}
