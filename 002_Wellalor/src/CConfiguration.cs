using System.Collections.Generic;
using System.IO;

using Wellalor.Data;

namespace Wellalor
{
    /// <summary>
    /// Game-wide settings from Config.prop in the data folder: the rooms a new game and the
    /// credits start in, the prefabs cached at start-up, and the player's options. Every option
    /// setter writes the whole file again, as CBasePlayerOptions does.
    /// </summary>
    public class CConfiguration
    {
        string _ProjectFolder;

        string _FirstRoomSource = "";
        string _CreditrsRoomSource = "";
        List<CStringWrapper> _GlobalPrefabList = new List<CStringWrapper>();

        bool _FullScreenMode = false;
        float _SFXVolume = 1.0f;
        float _MusicVolume = 1.0f;
        float _OptionBrightness = 0.0f;
        float _SoftAimMod = 1.0f;
        bool _HideReticule = false;
        bool _HidePathfinding = false;
        bool _NavModeAlwaysOn = false;
        bool _ColorBlindMode = false;

        /// <summary>
        /// Reads Config.prop through the file manager. When there is none, the defaults are
        /// written out to the project folder, so the file exists from then on.
        /// </summary>
        public CConfiguration(string ProjectFolder)
        {
            _ProjectFolder = ProjectFolder;

            Stream StreamIn = Globals.FileManager.OpenFile(Globals._ConfigurationFile);
            if (StreamIn != null)
            {
                Load(StreamIn);
                StreamIn.Close();
            }
            else
            {
                AutoSave();
            }
        }

        #region Properties

        /// <summary>
        /// Room a new game starts in, relative to the data folder (".room" may be left off).
        /// </summary>
        public string FirstRoomSource { get { return _FirstRoomSource; } set { _FirstRoomSource = value; } }

        /// <summary>
        /// Room the credits play in.
        /// </summary>
        public string CreditrsRoomSource { get { return _CreditrsRoomSource; } set { _CreditrsRoomSource = value; } }

        /// <summary>
        /// Prefabs cached when the engine starts and kept for every room.
        /// </summary>
        public List<CStringWrapper> GlobalPrefabList { get { return _GlobalPrefabList; } }

        public bool FullScreenMode { get { return _FullScreenMode; } set { _FullScreenMode = value; AutoSave(); } }

        /// <summary>
        /// 0 to 1.
        /// </summary>
        public float SFXVolume { get { return _SFXVolume; } set { _SFXVolume = value; AutoSave(); } }

        /// <summary>
        /// 0 to 1.
        /// </summary>
        public float MusicVolume { get { return _MusicVolume; } set { _MusicVolume = value; AutoSave(); } }

        /// <summary>
        /// Steps of extra scene brightness; 0 adds none.
        /// </summary>
        public float OptionBrightness { get { return _OptionBrightness; } set { _OptionBrightness = value; AutoSave(); } }

        /// <summary>
        /// Scales the weapons' soft aim angle.
        /// </summary>
        public float SoftAimMod { get { return _SoftAimMod; } set { _SoftAimMod = value; AutoSave(); } }

        public bool HideReticule { get { return _HideReticule; } set { _HideReticule = value; AutoSave(); } }
        public bool HidePathfinding { get { return _HidePathfinding; } set { _HidePathfinding = value; AutoSave(); } }
        public bool NavModeAlwaysOn { get { return _NavModeAlwaysOn; } set { _NavModeAlwaysOn = value; AutoSave(); } }
        public bool ColorBlindMode { get { return _ColorBlindMode; } set { _ColorBlindMode = value; AutoSave(); } }

        #endregion

        /// <summary>
        /// Rewrites Config.prop where it was found, or in the project folder. Without a project
        /// folder nothing is written.
        /// </summary>
        public void AutoSave()
        {
            if (_ProjectFolder == null)
                return;

            string FilePath = Globals.FileManager.ResolveFullPath(Globals._ConfigurationFile);
            if (FilePath == null)
                FilePath = Path.Combine(_ProjectFolder, Globals._ConfigurationFile);

            Stream StreamOut = File.Open(FilePath, FileMode.Create, FileAccess.Write);
            Save(StreamOut);
            StreamOut.Close();
        }

        public void Save(Stream StreamOut)
        {
            CPropertyStream PropertyStream = new CPropertyStream(StreamOut);

            PropertyStream.Save_String("FirstRoomSource", _FirstRoomSource);
            PropertyStream.Save_String("CreditrsRoomSource", _CreditrsRoomSource);

            // Entries are raw strings inside the list, as in a room's PreloadPrefabList.
            PropertyStream.Save_List("GlobalPrefabList", _GlobalPrefabList.Count);
            for (int i = 0; i < _GlobalPrefabList.Count; i++)
            {
                PropertyStream.BaseBinaryWriter.Write(_GlobalPrefabList[i].Value);
            }
            PropertyStream.Save_List_Done();

            PropertyStream.Save_SInt32("FullScreenMode", _FullScreenMode ? 1 : 0);
            PropertyStream.Save_Float32("SFXVolume", _SFXVolume);
            PropertyStream.Save_Float32("MusicVolume", _MusicVolume);
            PropertyStream.Save_Float32("OptionBrightness", _OptionBrightness);
            PropertyStream.Save_Float32("SoftAimMod", _SoftAimMod);
            PropertyStream.Save_SInt32("HideReticule", _HideReticule ? 1 : 0);
            PropertyStream.Save_SInt32("HidePathfinding", _HidePathfinding ? 1 : 0);
            PropertyStream.Save_SInt32("NavModeAlwaysOn", _NavModeAlwaysOn ? 1 : 0);
            PropertyStream.Save_SInt32("ColorBlindMode", _ColorBlindMode ? 1 : 0);

            PropertyStream.Save_Done();
        }

        /// <summary>
        /// Unknown or mistyped keys are skipped; a missing key keeps its default.
        /// </summary>
        public void Load(Stream StreamIn)
        {
            CPropertyStream PropertyStream = new CPropertyStream(StreamIn);

            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("FirstRoomSource", PropertyType.String)) _FirstRoomSource = PropertyStream.Value_String;
                else if (PropertyStream.Check("CreditrsRoomSource", PropertyType.String)) _CreditrsRoomSource = PropertyStream.Value_String;
                else if (PropertyStream.Check("GlobalPrefabList", PropertyType.List))
                {
                    PropertyStream.HandleListBegin();
                    uint Count = PropertyStream.GetListCount();
                    for (uint i = 0; i < Count; i++)
                    {
                        CStringWrapper Prefab = new CStringWrapper();
                        Prefab.Value = PropertyStream.BaseBinaryReader.ReadString();
                        _GlobalPrefabList.Add(Prefab);
                    }
                    PropertyStream.HandleListEnd();
                }
                else if (PropertyStream.Check("FullScreenMode", PropertyType.SInt32)) _FullScreenMode = (PropertyStream.Value_SInt32 != 0);
                else if (PropertyStream.Check("SFXVolume", PropertyType.Float32)) _SFXVolume = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("MusicVolume", PropertyType.Float32)) _MusicVolume = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("OptionBrightness", PropertyType.Float32)) _OptionBrightness = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("SoftAimMod", PropertyType.Float32)) _SoftAimMod = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("HideReticule", PropertyType.SInt32)) _HideReticule = (PropertyStream.Value_SInt32 != 0);
                else if (PropertyStream.Check("HidePathfinding", PropertyType.SInt32)) _HidePathfinding = (PropertyStream.Value_SInt32 != 0);
                else if (PropertyStream.Check("NavModeAlwaysOn", PropertyType.SInt32)) _NavModeAlwaysOn = (PropertyStream.Value_SInt32 != 0);
                else if (PropertyStream.Check("ColorBlindMode", PropertyType.SInt32)) _ColorBlindMode = (PropertyStream.Value_SInt32 != 0);
            }
        }
    }
}
