/*
 * Holds one quest's text, an ID, a name, a description and four objectives (A to D) that each pair
 * a short text with a longer description, and moves it to and from a stream as named string
 * properties through CPropertyStream. Save writes each field under a fixed key. Load reads records
 * back and assigns each one by key. Every key string in Save must match its twin in Load exactly,
 * or that field is silently dropped on reload.
 */
using System;
using System.IO;

namespace Wellalor.Game.Database
{
    /// <summary>
    /// Every field starts as an empty string, so a new entry never holds null text unless a setter
    /// assigns null.
    /// </summary>
    public class CQuestEntry
    {
        [ System.ComponentModel.Description( "Unique identifier to reference this quest entry by." ) ]
        public string ID { get { return _ID; } set { _ID = value; } } string _ID = "";

        [System.ComponentModel.Description]
        public string Name { get { return _Name; } set { _Name = value; } } string _Name = "";

        // Some description/lore of this quest.
        [System.ComponentModel.Description]
        public string Description { get { return _Description; } set { _Description = value; } } string _Description = "";


        // Objective Name (Text)
        [System.ComponentModel.Description]
        public string ObjectiveAText { get { return _ObjectiveAText; } set { _ObjectiveAText = value; } } string _ObjectiveAText = "";

        // Descriptive text other then the name / text. Used for an optional quest-journal.
        [System.ComponentModel.Description]
        public string ObjectiveADescription { get { return _ObjectiveADescription; } set { _ObjectiveADescription = value; } } string _ObjectiveADescription = "";


        /// <summary>
        /// Objectives B, C and D repeat A's pairing of a short text with a journal description;
        /// nothing here requires any objective to be filled in.
        /// </summary>
        [System.ComponentModel.Description]
        public string ObjectiveBText { get { return _ObjectiveBText; } set { _ObjectiveBText = value; } } string _ObjectiveBText = "";

        [System.ComponentModel.Description]
        public string ObjectiveBDescription { get { return _ObjectiveBDescription; } set { _ObjectiveBDescription = value; } } string _ObjectiveBDescription = "";


        [System.ComponentModel.Description]
        public string ObjectiveCText { get { return _ObjectiveCText; } set { _ObjectiveCText = value; } } string _ObjectiveCText = "";

        [System.ComponentModel.Description]
        public string ObjectiveCDescription { get { return _ObjectiveCDescription; } set { _ObjectiveCDescription = value; } } string _ObjectiveCDescription = "";


        [System.ComponentModel.Description]
        public string ObjectiveDText { get { return _ObjectiveDText; } set { _ObjectiveDText = value; } } string _ObjectiveDText = "";

        [System.ComponentModel.Description]
        public string ObjectiveDDescription { get { return _ObjectiveDDescription; } set { _ObjectiveDDescription = value; } } string _ObjectiveDDescription = "";


        /// <summary>
        /// Writes all eleven fields, empty ones included, so a reload also restores blanks. The
        /// caller's stream is neither closed nor disposed here.
        /// </summary>
        public void Save( Stream StreamOut )
        {
            Wellalor.Data.CPropertyStream Stream = new Wellalor.Data.CPropertyStream( StreamOut );

            // The keys here are the lookup names Load checks against, so renaming one means
            // changing both methods together.
            Stream.Save_String( "ID", _ID );
            Stream.Save_String( "Name", _Name );
            Stream.Save_String( "Description", _Description );

            // Objectives
            Stream.Save_String( "ObjectiveAText", _ObjectiveAText );
            Stream.Save_String( "ObjectiveADescription", _ObjectiveADescription );

            Stream.Save_String( "ObjectiveBText", _ObjectiveBText );
            Stream.Save_String( "ObjectiveBDescription", _ObjectiveBDescription );

            Stream.Save_String( "ObjectiveCText", _ObjectiveCText );
            Stream.Save_String( "ObjectiveCDescription", _ObjectiveCDescription );

            Stream.Save_String( "ObjectiveDText", _ObjectiveDText );
            Stream.Save_String( "ObjectiveDDescription", _ObjectiveDDescription );

            // Called once, after every field has been written.
            Stream.Save_Done();
        }
        /// <summary>
        /// Fields absent from the stream keep their current values, which are empty strings on a
        /// fresh entry, so loading into a reused entry can leave older values in place.
        /// </summary>
        public void Load( Stream StreamIn )
        {
            Wellalor.Data.CPropertyStream Stream = new Wellalor.Data.CPropertyStream( StreamIn );
            // Handles one property record per pass until Load() returns false. Records are matched
            // by key, so the order in which they arrive does not matter.
            while (Stream.Load())
            {
                // Check tests the key and the property type together. A known key with another
                // type, or an unknown key, passes every branch and is skipped. If a key appears
                // twice, the later value wins.
                if (Stream.Check("ID", Wellalor.Data.PropertyType.String)) _ID = Stream.Value_String;
                else if (Stream.Check("Name", Wellalor.Data.PropertyType.String)) _Name = Stream.Value_String;
                else if (Stream.Check("Description", Wellalor.Data.PropertyType.String)) _Description = Stream.Value_String;

                // Objectives
                else if (Stream.Check("ObjectiveAText", Wellalor.Data.PropertyType.String)) _ObjectiveAText = Stream.Value_String;
                else if (Stream.Check("ObjectiveADescription", Wellalor.Data.PropertyType.String)) _ObjectiveADescription = Stream.Value_String;

                else if (Stream.Check("ObjectiveBText", Wellalor.Data.PropertyType.String)) _ObjectiveBText = Stream.Value_String;
                else if (Stream.Check("ObjectiveBDescription", Wellalor.Data.PropertyType.String)) _ObjectiveBDescription = Stream.Value_String;

                else if (Stream.Check("ObjectiveCText", Wellalor.Data.PropertyType.String)) _ObjectiveCText = Stream.Value_String;
                else if (Stream.Check("ObjectiveCDescription", Wellalor.Data.PropertyType.String)) _ObjectiveCDescription = Stream.Value_String;

                else if (Stream.Check("ObjectiveDText", Wellalor.Data.PropertyType.String)) _ObjectiveDText = Stream.Value_String;
                else if (Stream.Check("ObjectiveDDescription", Wellalor.Data.PropertyType.String)) _ObjectiveDDescription = Stream.Value_String;
            }
        }
    }
}
