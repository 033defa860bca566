/*
 * Keeps quest entries in an ordered list and an ID-keyed dictionary, and saves or loads them as a
 * CPropertyStream list property. Load clears and refills both together, but edits made directly to
 * QuestEntryList reach the dictionary only through RebuildDictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Wellalor;
using Wellalor.Data;

namespace Wellalor.Game.Database
{
	public class CQuestDatabase
	{
		public ArrayList QuestEntryList
		{
			get { return _QuestEntryList; }
		}
		public Dictionary<string,CQuestEntry> QuestEntryDictionary
		{
			get { return _QuestEntryDictionary; }
		}
		private ArrayList _QuestEntryList = new ArrayList();
		private Dictionary<string,CQuestEntry> _QuestEntryDictionary = new Dictionary<string,CQuestEntry>();

		/// <summary>
		/// A null ID returns null here because Dictionary throws on a null key; unknown IDs also
		/// return null.
		/// </summary>
		public CQuestEntry FindQuestEntry( string ID )
		{
			if ( ID == null )
				return null;

			if ( _QuestEntryDictionary.ContainsKey( ID ) )
				return _QuestEntryDictionary[ID];
			else
				return null;
		}

		public void RebuildDictionary()
		{
			this._QuestEntryDictionary.Clear();
			
			for ( int a = 0; a < _QuestEntryList.Count; a++ )
			{
				CQuestEntry qe = (CQuestEntry)_QuestEntryList[a];
				// Entries sharing an ID leave only the last one in the dictionary, while the list
				// keeps all of them.
				this._QuestEntryDictionary[qe.ID] = qe;
			}
		}

		public CQuestDatabase()
		{
		}

		public void Save( Stream StreamOut )
		{
			CPropertyStream stream = new CPropertyStream( StreamOut );

			stream.Save_List( "QuestEntryList", _QuestEntryList.Count );
			for ( int j = 0; j < _QuestEntryList.Count; j++ )
			{
				CQuestEntry questdata = (CQuestEntry)_QuestEntryList[j];
				// Each entry writes itself straight to StreamOut between the list header and its
				// done marker, and Load reads them back in this order after the count.
				questdata.Save( StreamOut );
			}
			stream.Save_List_Done();

			stream.Save_Done();
		}

		public void Load( Stream StreamIn )
		{
			this._QuestEntryList.Clear();
			this._QuestEntryDictionary.Clear();

			CPropertyStream stream = new CPropertyStream( StreamIn );
			while ( stream.Load() )
			{
				if ( stream.Check( "QuestEntryList", PropertyType.List ) )
				{
					uint count = stream.GetListCount();
					for ( int j = 0; j < count; j++ )
					{
						CQuestEntry questdata = new CQuestEntry();
						questdata.Load( StreamIn );
						_QuestEntryList.Add( questdata );
						_QuestEntryDictionary[questdata.ID] = questdata;
					}
				}
			}
		}
	}
}
