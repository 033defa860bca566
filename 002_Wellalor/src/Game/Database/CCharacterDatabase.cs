/*
 * Holds character entries twice: in an ArrayList that keeps their order and is what gets saved,
 * and in a dictionary keyed by ID for lookup. Save writes a list header and count, and then each
 * entry writes itself straight into the same underlying stream. Load clears both collections and
 * refills them together as entries are read. Code that edits CharacterEntryList directly must call
 * RebuildDictionary afterwards, or FindCharacterEntry will not see the change.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using Wellalor.Data;


namespace Wellalor.Game.Database
{
    public class CCharacterDatabase
    {
        public ArrayList CharacterEntryList { get { return _CharacterEntryList; } }
        public Dictionary<string, CCharacterEntry> CharacterEntryDictionary { get { return _CharacterEntryDictionary; } }


        private ArrayList _CharacterEntryList = new ArrayList();
        private Dictionary<string, CCharacterEntry> _CharacterEntryDictionary = new Dictionary<string, CCharacterEntry>();


        /// <summary>
        /// Returns null both for a null ID and for an ID with no entry. The null check comes first
        /// because Dictionary.ContainsKey throws on a null key.
        /// </summary>
        public CCharacterEntry FindCharacterEntry(string ID)
        {
            if (ID == null)
                return null;

			if (_CharacterEntryDictionary.ContainsKey(ID) == true)
				return _CharacterEntryDictionary[ID];

            return null;
        }

        public void RebuildDictionary()
        {
            // The dictionary is rebuilt entirely from the list, so any key not in the list
            // disappears.
            _CharacterEntryDictionary.Clear();

            for (int i = 0; i < _CharacterEntryList.Count; i++)
            {
                CCharacterEntry CharacterEntry = (CCharacterEntry)_CharacterEntryList[i];
                // Indexer assignment, not Add, means duplicate IDs do not throw: the later entry
                // in the list wins the key, while the list still holds both.
                _CharacterEntryDictionary[CharacterEntry.ID] = CharacterEntry;
            }
        }
   
        public void Save(Stream StreamOut)
        {
            CPropertyStream PropertyStream = new CPropertyStream(StreamOut);

            // The count in the list header must equal the number of entries written after it,
            // because Load reads exactly that many entries back.
            PropertyStream.Save_List("CharacterEntryList", _CharacterEntryList.Count);

            for (int i = 0; i < _CharacterEntryList.Count; i++)
            {
                CCharacterEntry CharacterEntry = (CCharacterEntry)_CharacterEntryList[i];
                // Each entry opens its own CPropertyStream on StreamOut, so its properties sit
                // inside this list in the same stream.
                CharacterEntry.Save(StreamOut);
            }

            PropertyStream.Save_List_Done();
            PropertyStream.Save_Done();
        }

        public void Load(Stream StreamIn)
        {
            // Both collections are cleared so a reload replaces the data rather than appending to
            // it.
            _CharacterEntryList.Clear();
            _CharacterEntryDictionary.Clear();

            CPropertyStream PropertyStream = new CPropertyStream(StreamIn);

            while (PropertyStream.Load() == true)
            {
                if (PropertyStream.Check("CharacterEntryList", PropertyType.List))
                {
                    // The count from the list header decides how many entries are read, and each
                    // entry reads its own properties from StreamIn.
                    uint SpriteEntryListCount = PropertyStream.GetListCount();

                    for (long SpriteEntryIndex = 0; SpriteEntryIndex < SpriteEntryListCount; SpriteEntryIndex++)
                    {
                        CCharacterEntry CharacterEntry = new CCharacterEntry();
                        CharacterEntry.Load(StreamIn);

                        _CharacterEntryList.Add(CharacterEntry);

                        // As in RebuildDictionary, a repeated ID overwrites the earlier dictionary
                        // slot, while both entries stay in the list.
                        _CharacterEntryDictionary[CharacterEntry.ID] = CharacterEntry;
                    }
                }
            }
        }

    }
}
