/*
 * Stores designer-defined integer variables, each with an ID, an initial value and a comment, and
 * writes them to and reads them from a stream through CPropertyStream. The database keeps an
 * ArrayList in entry order plus a dictionary keyed by ID for lookups. Load fills both, but code
 * that edits the list or changes an entry's ID must call RebuildDictionary to bring the dictionary
 * back in step. Save writes a list header carrying the count, then one property block per entry,
 * then closes the list, and Load reads that same layout back.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using Wellalor.Data;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Wellalor.Game.Database
{
    public class CVariableEntry
    {
        [System.ComponentModel.Description("Unique identifier to reference this variable by.")]
        public string           ID                      { get { return _ID; } set { _ID = value; } }
        [System.ComponentModel.Description("Initial value of this variable when the game is started up for the first time.")]
        public int              Value                   { get { return _Value; } set { _Value = value; } }
        [System.ComponentModel.Description("Designer comment that describes the intended usage of this variable.")]
        public string           Comment                 { get { return _Comment; } set { _Comment = value; } }
    
        private string          _ID                     = "[NewVariable]";
        private int             _Value                  = 0;
        private string          _Comment                = "";

        public void Save(Stream StreamOut)
        {
            CPropertyStream OutStream = new CPropertyStream(StreamOut);

            OutStream.Save_String("ID",         _ID);
            OutStream.Save_SInt32("Value",      _Value);
            OutStream.Save_String("Comment",    _Comment);

            OutStream.Save_Done();
        }

        public void Load(Stream StreamIn)
        {
            CPropertyStream InStream = new CPropertyStream(StreamIn);

            // Reads properties until the stream reports no more. Unknown names are skipped, and
            // any property that is absent leaves the field at its current value, which is the
            // default for a freshly created entry.
            while(InStream.Load())
            {
                if(InStream.Check("ID", PropertyType.String))
                    _ID = InStream.Value_String;
                else if(InStream.Check("Value", PropertyType.SInt32))
                    _Value = InStream.Value_SInt32;
                else if(InStream.Check("Comment", PropertyType.String))
                    _Comment = InStream.Value_String;
            }
        }

        public override string ToString()
        {
            return _ID;
        }
    }

    public class CVariableDatabase
    {
        public ArrayList                            VariableEntryList           { get { return _VariableEntryList; } }
        public Dictionary<string, CVariableEntry>   VariableEntryDictionary     { get { return _VariableEntryDictionary; } }

        private ArrayList                               _VariableEntryList          = new ArrayList();
        private Dictionary<string, CVariableEntry>      _VariableEntryDictionary    = new Dictionary<string, CVariableEntry>();

        public CVariableEntry FindVariableEntry(string ID)
        {
            // The null check comes first because ContainsKey throws on a null key.
            if(ID == null)
                return null;
            else if(_VariableEntryDictionary.ContainsKey(ID))
                return _VariableEntryDictionary[ID];

            // Didn't find anything 
            return null;
        }


        // Re-builds the database dictionary entries
        public void RebuildDictionary()
        {
            _VariableEntryDictionary.Clear();

            for(int i = 0; i < _VariableEntryList.Count; i++)
            {
                CVariableEntry CurrentVariable = (CVariableEntry)_VariableEntryList[i];

                // Uses the indexer rather than Add, so if two entries share an ID the later one in
                // the list wins the lookup, while both stay in the list.
                _VariableEntryDictionary[CurrentVariable.ID] = CurrentVariable;
            }
        }


        public void Save(Stream StreamOut)
        {
            CPropertyStream OutStream = new CPropertyStream(StreamOut);

            OutStream.Save_List("VariableEntryList", _VariableEntryList.Count);

            for(int i = 0; i < _VariableEntryList.Count; i++)
            {
                CVariableEntry VariableEntry = (CVariableEntry)_VariableEntryList[i];
                // Each entry writes its own block to the raw stream between the list header and
                // its end marker, so Load must read exactly Count blocks in this same order.
                VariableEntry.Save(StreamOut);
            }

            OutStream.Save_List_Done();

            OutStream.Save_Done();
        }

        public void Load(Stream StreamIn)
        {
            // Both collections are cleared first so that loading replaces the current contents
            // instead of appending to them.
            _VariableEntryList.Clear();
            _VariableEntryDictionary.Clear();

            CPropertyStream InStream = new CPropertyStream(StreamIn);

            while(InStream.Load())
            {
                if(InStream.Check("VariableEntryList", PropertyType.List))
                {
                    InStream.HandleListBegin();

                    uint Count = InStream.GetListCount();
                    for(int i = 0; i < Count; i++)
                    {
                        CVariableEntry VariableEntry = new CVariableEntry();
                        // The entry is given the underlying stream, mirroring Save, so it reads
                        // the next block after the list header. For example, a count of 3 consumes
                        // three consecutive entry blocks before HandleListEnd.
                        VariableEntry.Load(StreamIn);

                        _VariableEntryList.Add(VariableEntry);
                        // As in RebuildDictionary, a duplicate ID replaces the earlier dictionary
                        // entry without an error.
                        _VariableEntryDictionary[VariableEntry.ID] = VariableEntry;
                    }

                    InStream.HandleListEnd();
                }
            }
        }
    }
}
