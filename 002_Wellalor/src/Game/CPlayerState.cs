/*
 * Holds the player's persistent state: skill-modified stats, health, armor, nano volume,
 * inventory, hotkeys, unlocks, quests, decisions, map markers, options and play time. New resets
 * all of it. Load calls New, reads the named, typed properties that Save wrote, then recomputes
 * stat modifiers so loaded skills apply. Quest objectives sit both inside each CQuest and in the
 * flat QuestObjectiveList that the assigned-objective index points into, so completion code
 * updates both by ID and then picks a new assigned objective. Many methods go through Globals, so
 * databases, resources and the play state must exist before they run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;

using Wellalor.Game.Database;
using Wellalor.Game.Script;
using Wellalor.State;
using Wellalor.Data;

namespace Wellalor.Game
{
    /// <summary>
    /// One instance is reached through Globals.PlayerState by the nested types and by other code.
    /// The constructor sets nothing, so _StatArray, _HotKeyArray and _OptionArray stay null until
    /// New or Load runs. The Health, ArmorIntegrity and NanoVolume setters and GetStat all index
    /// _StatArray and need it built first.
    /// </summary>
    public class CPlayerState
    {
        /// <summary>
        /// One row of the stat table. BaseValue comes from Globals.BasePlayerStats in
        /// _InitializeStatArray. Both modifiers are zeroed and re-summed from unlocked skills by
        /// EvaluateStatModifiers, so values written to them directly last only until the next
        /// evaluation.
        /// </summary>
        public class CStat
        {
            public float            BaseValue;
            public float            ModifierOffset;
            public float            ModifierPercent;

            /// <summary>
            /// Applies the flat offset first, then the percentage to that sum. Example: base 100,
            /// offset 20, percent 10 gives (100 + 20) = 120, plus 120 * 0.10 = 12, for 132. A
            /// percent of -100 yields 0.
            /// </summary>
            public float Value
            {
                get
                {
                    float Value;

                    Value = BaseValue + ModifierOffset;
                    Value = Value + (Value * (ModifierPercent * 0.01f));
                    return Value;
                }
            }

            /// <summary>
            /// Starts with no modifiers, so Value equals BaseValue until EvaluateStatModifiers
            /// runs.
            /// </summary>
            public CStat(float BaseValue)
            {
                this.BaseValue = BaseValue;

                ModifierOffset = 0.0f;
                ModifierPercent = 0.0f;
            }
        }

        private const int _TimeToDisplayDefault = 5;

        /// <summary>
        /// Current health. The setter keeps it between 0 and the HealthMax stat's Value. Load and
        /// _InitializeStatArray write this field directly, so those paths skip the clamp.
        /// </summary>
        private float _Health;
        public float Health
        {
            get { return _Health; }
            // Stores first, then clamps against the live HealthMax value, so a max changed by
            // skills takes effect at the next assignment. Example with HealthMax 100: setting 130
            // stores 100, setting -5 stores 0, setting 40 stores 40.
            set
            {
                float       HealthMax;

                _Health = value;
                HealthMax = _StatArray[(int)EStat.HealthMax].Value;

                if (_Health > HealthMax)
                {
                    _Health = HealthMax;
                }
                else if (_Health < 0.0f)
                {
                    _Health = 0.0f;
                }
            }
        }

        /// <summary>
        /// Current armor integrity, clamped by its setter to the range 0 through the
        /// ArmorIntegrityMax stat's Value, in the same way as Health.
        /// </summary>
        private float _ArmorIntegrity;
        public float ArmorIntegrity
        {
            get { return _ArmorIntegrity; }
            set
            {
                float       ArmorIntegrityMax;

                _ArmorIntegrity = value;
                ArmorIntegrityMax = _StatArray[(int)EStat.ArmorIntegrityMax].Value;

                if (_ArmorIntegrity > ArmorIntegrityMax)
                {
                    _ArmorIntegrity = ArmorIntegrityMax;
                }
                else if (_ArmorIntegrity < 0.0f)
                {
                    _ArmorIntegrity = 0.0f;
                }
            }
        }

        /// <summary>
        /// Stat table indexed by (int)EStat. _InitializeStatArray builds it in a fixed order and
        /// nothing resizes it, so each EStat value used with GetStat must have a matching slot.
        /// </summary>
        private CStat[]         _StatArray;

        /// <summary>
        /// Player options indexed by (int)EOption through GetOption. New builds two entries; Load
        /// replaces the array with whatever options were saved, in saved order.
        /// </summary>
        public COption[]        _OptionArray;

        // Quest tracking
        public List<CDecision> DecisionList = new List<CDecision>();

        /// <summary>
        /// Room explore states keyed by room path, lowercased and with backslashes turned into
        /// forward slashes, so both spellings of a path share one entry. Load keys entries by the
        /// saved RoomID, which SetRoomExploreState had already normalized.
        /// </summary>
        private Dictionary<string, CRoomUnlock> _RoomUnlockDictionary =
            new Dictionary<string, CRoomUnlock>();

        /// <summary>
        /// Unlocked grenade mods; UnlockGrenadeMod keeps at most one entry per GrenadeModID.
        /// </summary>
        private List<CGrenadeModUnlock>         _GrenadeModUnlockList =
            new List<CGrenadeModUnlock>();

        /// <summary>
        /// Active quests. CheckQusetCompletion and CompleteQuest remove a finished quest from this
        /// list.
        /// </summary>
        public List<CQuest> QuestList = new List<CQuest>();

        /// <summary>
        /// Position of the assigned objective inside QuestObjectiveList, or -1 when none is
        /// assigned. The quest methods keep it in step with _AssignedObjectiveID and
        /// _AssignedObjectiveName, and CompleteAllObjectivesOfQuest shifts it down when earlier
        /// entries are removed.
        /// </summary>
        private int _AssignedObjectiveNum = -1;
        public int AssignedObjectiveNum
        {
            get
            {
                return _AssignedObjectiveNum;
            }
            set
            {
                _AssignedObjectiveNum = value;
            }
        }

        private string _AssignedObjectiveName = "";
        public string AssignedObjectiveName
        {
            get
            {
                return _AssignedObjectiveName;
            }
            set
            {
                _AssignedObjectiveName = value;
            }
        }

        /// <summary>
        /// ID of the assigned objective, empty when none. CompleteQuestObjective and LinkWithMarker
        /// compare objective IDs against it.
        /// </summary>
        private string _AssignedObjectiveID = "";
        public string AssignedObjectiveID
        {
            get
            {
                return _AssignedObjectiveID;
            }
            set
            {
                _AssignedObjectiveID = value;
            }
        }

        /// <summary>
        /// Flat list of tracked objectives across all quests, in the order they were added. Entries
        /// match those in CQuest.QuestObjectives by ID; after Load they are separate objects from
        /// the ones inside the quests, since each list loads its own copies.
        /// </summary>
        public List<CQuestObjective> QuestObjectiveList = new List<CQuestObjective>();

        /// <summary>
        /// Unlocked codex entries; UnlockCodexEntry keeps one per ID.
        /// </summary>
        private List<CCodexUnlock>  _CodexUnlockList        = new List<CCodexUnlock>();
        
        /// <summary>
        /// Nano unlocks by item entry ID, deduplicated by AddNanoUnlock.
        /// </summary>
        private List<CNanoUnlock>   _NanoUnlockList         = new List<CNanoUnlock>();

        /// <summary>
        /// Current quest title. Every assignment re-runs word wrapping at width 600 with the normal
        /// font, so QuestNameWordWrapped and QuestNameLineCount match the title only when it is set
        /// through the property rather than the field.
        /// </summary>
        private string _QuestName;
        public string QuestName
        {
            get
            {
                return _QuestName;
            }
            set
            {
                _QuestName = value;

                QuestNameWordWrapped = Wellalor.Graphics.InterfaceDrawer.DoWordWrap(
                    _QuestName, 600f, Globals.FontNormal, 1f, ref QuestNameLineCount);
            }
        }
        /// <summary>
        /// Display copy of QuestName wrapped by the setter; null until the property is first set.
        /// QuestNameLineCount is filled through the ref argument of the same call.
        /// </summary>
        public string QuestNameWordWrapped = null;
        public int QuestNameLineCount = 0;

        /// <summary>
        /// Same wrapping as QuestName, applied to the description. QuestDescriptionWordWrapped and
        /// QuestDescriptionLineCount are rebuilt on each assignment.
        /// </summary>
        private string _QuestDescription;
        public string QuestDescription
        {
            get
            {
                return _QuestDescription;
            }
            set
            {
                _QuestDescription = value;

                QuestDescriptionWordWrapped = Wellalor.Graphics.InterfaceDrawer.DoWordWrap(
                    _QuestDescription, 600f, Globals.FontNormal, 1f, ref QuestDescriptionLineCount);
            }
        }
        public string QuestDescriptionWordWrapped;
        public int QuestDescriptionLineCount = 0;

        // Message functions
        int _TimeToDisplay = 0;
        uint _InitialTime = 0;
        string _ItemName = "";
        bool _DisplayingItemPopup = false;

        // Consumables/Ammo
        private float _NanoVolume;
        /// <summary>
        /// Inventory split by the item entry's KeyCode: entries with an empty KeyCode go to
        /// _RegularItemList, all others to _KeyItemList. AddItem, RemoveItem and Load all apply the
        /// same test, and FindItemWithItemEntryID searches both lists.
        /// </summary>
        private List<CItem> _RegularItemList = new List<CItem>();
        private List<CItem> _KeyItemList = new List<CItem>();

        /// <summary>
        /// Hotkey slots. New makes four empty ones; Load replaces the array with as many as were
        /// saved. The bind and invoke methods check indices against its Length.
        /// </summary>
        private CHotKey[]   _HotKeyArray;

        /// <summary>
        /// Whole seconds of play time, advanced by Update and formatted by TimeString.
        /// </summary>
        public uint Time = 0;
        /// <summary>
        /// Fraction of a second carried between Update calls until it passes 1.
        /// </summary>
        float _TimeSecondAccumulator = 0.0f;

        /// <summary>
        /// Map markers. Save writes them after QuestObjectiveList so that each marker can relink to
        /// its objective while it loads.
        /// </summary>
        public List<CMapMarker> MapMarkerList = new List<CMapMarker>();

        /// <summary>
        /// Unlocked skills; EvaluateStatModifiers builds every stat modifier from this list alone.
        /// </summary>
        List<CSkillUnlock>  _SkillUnlockList = new List<CSkillUnlock>();

        /// <summary>
        /// Index into _HotKeyArray of the equipped slot, or -1 for none.
        /// FindIndexOfNextWeaponHotKey starts its search from slot 0 when this is -1.
        /// </summary>
        public int EquippedHotKeyIndex = -1;

        // BOOLEAN
        bool _LevelAim = false;

        /// <summary>
        /// Leaves all state unset; call New or Load before use.
        /// </summary>
        public CPlayerState()
        { 
        }

        /// <summary>
        /// Resets the state for a fresh game. The stat table is built first because
        /// _InitializeStatArray also sets health and armor to their maxima and nano to 0, and later
        /// stat reads need the table.
        /// </summary>
        public void New()
        {
            // Script global properties are cleared here because Save writes them and Load refills
            // them, so they belong to this save.
            Script.C2Script.GlobalProperties.Clear();

            _InitializeStatArray();
            _InitializeOptionArray();
            _SkillUnlockList.Clear();
            _WeaponUnlockList.Clear();
            _RegularItemList.Clear();
            _KeyItemList.Clear();
            _CodexUnlockList.Clear();

            _RoomUnlockDictionary.Clear();

            _GrenadeModUnlockList.Clear();
            _NanoUnlockList.Clear();

            // Resets Map Data
            QuestName = "";
            // Setting through the properties, not the fields, also resets the wrapped text and
            // line counts.
            QuestDescription = "";
            QuestObjectiveList.Clear();
            QuestList.Clear();
            AssignedObjectiveNum = -1;
            AssignedObjectiveID = "";
            AssignedObjectiveName = "";
            MapMarkerList.Clear();

            // Four fresh slots; each CHotKey starts with type None and no entry.
            _HotKeyArray = new CHotKey[4];
            for(int i = 0; i < _HotKeyArray.Length; i++)
                _HotKeyArray[i] = new CHotKey();
            EquippedHotKeyIndex = -1;

            // "NA" marks no active skill or equipped weapon. UnlockSkill compares the controller's
            // ActiveSkillID against the same marker.
            ActiveSkillID = "NA";
            _EquippedWeaponID = "NA";
            _ShieldMimicDamage = 0.0f;
            _ShieldMimicEType = EElementType.None;
            _GlobalPostBrightness = 0.0f;

            // The controller may not exist yet, so it is cleared only when present.
            if(Globals.PlayerControllerBehavior != null)
            {
                Globals.PlayerControllerBehavior.Clear();
            }

            _ReadSkillTutorial = true;
        }

        /// <summary>
        /// Writes all persistent fields as named, typed properties. Each list is framed with
        /// Save_List and a count, then Save_List_Done, and each element writes its own record
        /// inside. Load matches by name and type, so the keys here and there must stay identical.
        /// </summary>
        public void Save(Stream StreamOut)
        {
            // Wraps the caller's stream. Skill and weapon unlocks write through their own wrappers
            // on the same stream, so all records land in sequence on StreamOut.
            CPropertyStream     PropertyStream = new CPropertyStream(StreamOut);

            // Health
            PropertyStream.Save_Float32("Health", _Health);
            PropertyStream.Save_Float32("Armor", _ArmorIntegrity);
            PropertyStream.Save_Float32("NanoVolume", _NanoVolume);

            // SkillUnlock
            PropertyStream.Save_List("SkillUnlockList", _SkillUnlockList.Count);
            // Skill unlocks take the raw stream rather than PropertyStream; their Load reads back
            // the same way from StreamIn.
            for(int i = 0; i < _SkillUnlockList.Count; i++)
            {
                _SkillUnlockList[i].Save(StreamOut);
            }
            PropertyStream.Save_List_Done();

            // ActiveSkillID
            PropertyStream.Save_String("ActiveSkillID", _ActiveSkillID);

            // ShieldMimic
            PropertyStream.Save_SInt32("ShieldMimicEType", (int)_ShieldMimicEType);
            PropertyStream.Save_Float32("ShieldMimicDamage", _ShieldMimicDamage);

            // EquippedWeapon
            PropertyStream.Save_String("EquippedWeaponID", _EquippedWeaponID);

            // WeaponUnlock
            PropertyStream.Save_List("WeaponUnlockList", _WeaponUnlockList.Count);
            for(int i = 0; i < _WeaponUnlockList.Count; i++)
            {
                _WeaponUnlockList[i].Save(StreamOut);
            }
            PropertyStream.Save_List_Done();

            // ItemList
            PropertyStream.Save_List("ItemList", _RegularItemList.Count + _KeyItemList.Count);
            // Regular and key items share one "ItemList" with a count covering both; Load splits
            // them again by KeyCode.
            for(int i = 0; i < _RegularItemList.Count; i++)
            {
                _RegularItemList[i].Save(PropertyStream);
            }
            for(int i = 0; i < _KeyItemList.Count; i++)
            {
                _KeyItemList[i].Save(PropertyStream);
            }
            PropertyStream.Save_List_Done();

            // HotKeyList
            PropertyStream.Save_List("HotKeyList", _HotKeyArray.Length);
            // Every slot is written, including empty ones, so the slot count and positions survive
            // a reload.
            for(int i = 0; i < _HotKeyArray.Length; i++)
            {
                _HotKeyArray[i].Save(PropertyStream);
            }
            PropertyStream.Save_List_Done();

            PropertyStream.Save_SInt32("EquippedHotKeyIndex", EquippedHotKeyIndex);

            // RoomUnlock
            PropertyStream.Save_List("RoomUnlockList", _RoomUnlockDictionary.Count);
            // Each entry writes its own RoomID, which Load uses as the dictionary key.
            foreach(string RoomID in _RoomUnlockDictionary.Keys)
            {
                _RoomUnlockDictionary[RoomID].Save(PropertyStream);
            }
            PropertyStream.Save_List_Done();

            // CodexUnlock
            PropertyStream.Save_List("CodexUnlockList", _CodexUnlockList.Count);
            foreach(CCodexUnlock CodexUnlock in _CodexUnlockList)
            {
                CodexUnlock.Save(PropertyStream);
            }
            PropertyStream.Save_List_Done();

            // GrenadeModUnlock
            PropertyStream.Save_List("GrenadeModUnlockList", _GrenadeModUnlockList.Count);
            foreach(CGrenadeModUnlock GrenadeModUnlock in _GrenadeModUnlockList)
            {
                GrenadeModUnlock.Save(PropertyStream);
            }
            PropertyStream.Save_List_Done();

            // NanoUnlock
            PropertyStream.Save_List("NanoUnlockList", _NanoUnlockList.Count);
            foreach(CNanoUnlock NanoUnlock in _NanoUnlockList)
            {
                NanoUnlock.Save(PropertyStream);
            }
            PropertyStream.Save_List_Done();

            // 2ScriptVariableList
            PropertyStream.Save_List("2ScriptVariableList", Script.C2Script.GlobalProperties.Count);
            // Each variable is written with its name so Load can key it back into
            // GlobalProperties.
            foreach(string Name in Script.C2Script.GlobalProperties.Keys)
            {
                Script.C2Script.GlobalProperties[Name].Save(PropertyStream, Name);
            }
            PropertyStream.Save_List_Done();

            // QuestName, QuestDescription
            PropertyStream.Save_String("QuestName", _QuestName);
            // Only the raw text is written; the setters rebuild the wrapped copies on load.
            PropertyStream.Save_String("QuestDescription", _QuestDescription);

            // QuestObjectiveList
            PropertyStream.Save_List("QuestObjectiveList", QuestObjectiveList.Count);
            // Objectives come before map markers in the stream. CMapMarker.Load links to an
            // objective by ID as soon as it reads the ID, which needs the objective already in
            // QuestObjectiveList.
            for(int i = 0; i < QuestObjectiveList.Count; i++)
            {
                QuestObjectiveList[i].Save(PropertyStream);
            }
            PropertyStream.Save_List_Done();

            // QuestList
            PropertyStream.Save_List("QuestList", QuestList.Count);
            for(int i = 0; i < QuestList.Count; i++)
            {
                QuestList[i].Save(PropertyStream);
            }
            PropertyStream.Save_List_Done();

            // AssignedObjectiveNum, AssignedObjectiveID, AssignedObjectiveName
            PropertyStream.Save_SInt32("AssignedObjectiveNum", AssignedObjectiveNum);
            PropertyStream.Save_String("AssignedObjectiveID", AssignedObjectiveID);
            PropertyStream.Save_String("AssignedObjectiveName", AssignedObjectiveName);

            // MapMarkerList
            PropertyStream.Save_List("MapMarkerList", MapMarkerList.Count);
            for(int i = 0; i < MapMarkerList.Count; i++)
            {
                MapMarkerList[i].Save(PropertyStream);
            }
            PropertyStream.Save_List_Done();

            // PlayerOptions
            PropertyStream.Save_List("PlayerOptions", _OptionArray.Length);
            // Options are written from the array as it stands, so a save taken after a Load
            // preserves however many options that file held.
            for(int i = 0; i < _OptionArray.Length; i++)
            {
                _OptionArray[i].Save(PropertyStream);
            }
            PropertyStream.Save_List_Done();

            // DecisionList
            PropertyStream.Save_List("DecisionList", DecisionList.Count);
            for(int i = 0; i < DecisionList.Count; i++)
            {
                DecisionList[i].Save(PropertyStream);
            }
            PropertyStream.Save_List_Done();

            // Load accepts this key and one other spelling for the same value, so either form
            // restores the brightness.
            PropertyStream.Save_Float32("GlobalPostBrigthness", _GlobalPostBrightness);

            // Ends the top-level record; Load's outer loop reads until PropertyStream.Load()
            // returns false.
            PropertyStream.Save_Done();
        }

        /// <summary>
        /// Replaces the whole state from a stream written by Save. Properties may arrive in any
        /// order; each is dispatched by its name and type.
        /// </summary>
        public void Load(Stream StreamIn)
        {
            // New runs first so that lists start empty and any field missing from the stream keeps
            // fresh-game values, such as the four-slot hotkey array and the initial stat table.
            New();
            CPropertyStream PropertyStream = new CPropertyStream(StreamIn);

            // Reads one property per pass; a name that matches no branch changes nothing here.
            while(PropertyStream.Load())
            {
                // Written to the field, so no clamp against HealthMax applies. The stat table from
                // New exists, but skill modifiers are added only at the end of Load.
                if (PropertyStream.Check("Health", PropertyType.Float32))
                    _Health = PropertyStream.Value_Float32;

                else if(PropertyStream.Check("Armor", PropertyType.Float32))
                    _ArmorIntegrity = PropertyStream.Value_Float32;

                else if(PropertyStream.Check("NanoVolume", PropertyType.Float32))
                    _NanoVolume = PropertyStream.Value_Float32;

                else if(PropertyStream.Check("SkillUnlockList", PropertyType.List))
                {
                    uint            Count;

                    // Every list follows the same frame: HandleListBegin, GetListCount, one
                    // element record per count, then HandleListEnd.
                    PropertyStream.HandleListBegin();
                    Count = PropertyStream.GetListCount();

                    for(uint i = 0; i < Count; i++)
                    {
                        CSkillUnlock    SkillUnlock = new CSkillUnlock();

                        // Skill unlocks read with their own wrapper on StreamIn, mirroring how
                        // Save wrote them.
                        SkillUnlock.Load(StreamIn);
                        _SkillUnlockList.Add(SkillUnlock);
                    }
                    
                    PropertyStream.HandleListEnd();
                }

                else if(PropertyStream.Check("ActiveSkillID", PropertyType.String))
                    _ActiveSkillID = PropertyStream.Value_String;

                else if(PropertyStream.Check("ShieldMimicEType", PropertyType.SInt32))
                    _ShieldMimicEType = (EElementType)PropertyStream.Value_SInt32;

                else if(PropertyStream.Check("ShieldMimicDamage", PropertyType.Float32))
                    _ShieldMimicDamage = PropertyStream.Value_Float32;

                else if(PropertyStream.Check("EquippedWeaponID", PropertyType.String))
                    _EquippedWeaponID = PropertyStream.Value_String;

                else if(PropertyStream.Check("WeaponUnlockList", PropertyType.List))
                {
                    uint            Count;

                    PropertyStream.HandleListBegin();
                    Count = PropertyStream.GetListCount();

                    for(uint i = 0; i < Count; i++)
                    {
                        CWeaponUnlock   WeaponUnlock = new CWeaponUnlock();

                        WeaponUnlock.Load(StreamIn);
                        _WeaponUnlockList.Add(WeaponUnlock);
                    }
                    
                    PropertyStream.HandleListEnd();
                }

                else if(PropertyStream.Check("ItemList", PropertyType.List) ||
                        PropertyStream.Check("KeyItemList", PropertyType.List))
                {
                    // Both "ItemList" and "KeyItemList" are accepted and read the same way.
                    uint        Count;

                    PropertyStream.HandleListBegin();
                    Count = PropertyStream.GetListCount();

                    for(uint i = 0; i < Count; i++)
                    {
                        CItem       Item = new CItem();

                        Item.Load(PropertyStream);
                        // An item whose entry ID can't be found in the item database is dropped
                        // rather than kept with a null entry.
                        if(Item.ItemEntry != null)
                        {
                            // An empty KeyCode sends the item to the regular list, the same test
                            // AddItem applies.
                            if(Item.ItemEntry.KeyCode == "")
                            {
                                _RegularItemList.Add(Item);
                            }
                            else
                            {
                                _KeyItemList.Add(Item);
                            }
                        }
                    }

                    PropertyStream.HandleListEnd();
                }

                else if(PropertyStream.Check("HotKeyList", PropertyType.List))
                {
                    uint        Count;

                    PropertyStream.HandleListBegin();
                    Count = PropertyStream.GetListCount();

                    // The slot count comes from the file, replacing the four slots made by New.
                    _HotKeyArray = new CHotKey[Count];
                    for(uint i = 0; i < Count; i++)
                    {
                        _HotKeyArray[i] = new CHotKey();
                        _HotKeyArray[i].Load(PropertyStream);
                    }

                    PropertyStream.HandleListEnd();
                }

                else if(PropertyStream.Check("EquippedHotKeyIndex", PropertyType.SInt32))
                    EquippedHotKeyIndex = PropertyStream.Value_SInt32;

                else if(PropertyStream.Check("2ScriptVariableList", PropertyType.List))
                {
                    uint                        Count;

                    PropertyStream.HandleListBegin();
                    Count = PropertyStream.GetListCount();

                    for(uint i = 0; i < Count; i++)
                    {
                        Script.C2ScriptVariable     Variable = new Script.C2ScriptVariable();

                        Variable.Load(PropertyStream);
                        // Assigning by name means a later variable with the same name overwrites
                        // an earlier one.
                        Script.C2Script.GlobalProperties[Variable.Name] = Variable;
                    }

                    PropertyStream.HandleListEnd();
                }

                else if(PropertyStream.Check("RoomUnlockList", PropertyType.List))
                {
                    uint            Count;

                    PropertyStream.HandleListBegin();
                    Count = PropertyStream.GetListCount();

                    for(uint i = 0; i < Count; i++)
                    {
                        CRoomUnlock     RoomUnlock = new CRoomUnlock();

                        RoomUnlock.Load(PropertyStream);
                        // Keyed by the saved RoomID; if two records share an ID the last one read
                        // stays.
                        _RoomUnlockDictionary[RoomUnlock.RoomID] = RoomUnlock;
                    }

                    PropertyStream.HandleListEnd();
                }

                else if(PropertyStream.Check("CodexUnlockList", PropertyType.List))
                {
                    uint            Count;

                    PropertyStream.HandleListBegin();
                    Count = PropertyStream.GetListCount();

                    for(uint i = 0; i < Count; i++)
                    {
                        CCodexUnlock     CodexUnlock = new CCodexUnlock();

                        CodexUnlock.Load(PropertyStream);
                        _CodexUnlockList.Add(CodexUnlock);
                    }

                    PropertyStream.HandleListEnd();
                }

                else if(PropertyStream.Check("GrenadeModUnlockList", PropertyType.List))
                {
                    uint            Count;

                    PropertyStream.HandleListBegin();
                    Count = PropertyStream.GetListCount();

                    for(uint i = 0; i < Count; i++)
                    {
                        CGrenadeModUnlock       GrenadeModUnlock = new CGrenadeModUnlock();

                        GrenadeModUnlock.Load(PropertyStream);
                        _GrenadeModUnlockList.Add(GrenadeModUnlock);
                    }

                    PropertyStream.HandleListEnd();
                }

                else if(PropertyStream.Check("NanoUnlockList", PropertyType.List))
                {
                    uint            Count;

                    PropertyStream.HandleListBegin();
                    Count = PropertyStream.GetListCount();

                    for(uint i = 0; i < Count; i++)
                    {
                        // Built with a null ID that Load then fills from the stream.
                        CNanoUnlock     NanoUnlock = new CNanoUnlock(null);

                        NanoUnlock.Load(PropertyStream);
                        _NanoUnlockList.Add(NanoUnlock);
                    }

                    PropertyStream.HandleListEnd();
                }

                else if(PropertyStream.Check("QuestName", PropertyType.String))
                {
                    // Goes through the property so the wrapped text is rebuilt.
                    QuestName = PropertyStream.Value_String;
                }
                else if(PropertyStream.Check("QuestDescription", PropertyType.String))
                {
                    QuestDescription = PropertyStream.Value_String;
                }
                else if(PropertyStream.Check("QuestObjectiveList", PropertyType.List))
                {
                    uint    Count;

                    // Cleared first, so a second list with this name replaces the first instead of
                    // appending.
                    QuestObjectiveList.Clear();

                    PropertyStream.HandleListBegin();
                    Count = PropertyStream.GetListCount();

                    for(uint i = 0; i < Count; i++)
                    {
                        CQuestObjective     QuestObjective = new CQuestObjective();

                        QuestObjective.Load(PropertyStream);
                        QuestObjectiveList.Add(QuestObjective);
                    }

                    PropertyStream.HandleListEnd();
                }
                else if(PropertyStream.Check("QuestList", PropertyType.List))
                {
                    uint    Count;

                    QuestList.Clear();

                    PropertyStream.HandleListBegin();
                    Count = PropertyStream.GetListCount();

                    for(uint i = 0; i < Count; i++)
                    {
                        CQuest      Quest = new CQuest();

                        Quest.Load(PropertyStream);
                        QuestList.Add(Quest);
                    }

                    PropertyStream.HandleListEnd();
                }
                else if(PropertyStream.Check("AssignedObjectiveNum", PropertyType.SInt32))
                {
                    AssignedObjectiveNum = PropertyStream.Value_SInt32;
                }
                else if(PropertyStream.Check("AssignedObjectiveID", PropertyType.String))
                {
                    AssignedObjectiveID = PropertyStream.Value_String;
                }
                else if(PropertyStream.Check("AssignedObjectiveName", PropertyType.String))
                {
                    AssignedObjectiveName = PropertyStream.Value_String;
                }
                else if(PropertyStream.Check("MapMarkerList", PropertyType.List))
                {
                    uint        Count;

                    PropertyStream.HandleListBegin();
                    Count = PropertyStream.GetListCount();

                    for(uint i = 0; i < Count; i++)
                    {
                        CMapMarker      MapMarker = new CMapMarker();

                        MapMarker.Load(PropertyStream);
                        MapMarkerList.Add(MapMarker);
                    }

                    PropertyStream.HandleListEnd();
                }
                else if(PropertyStream.Check("PlayerOptions", PropertyType.List))
                {
                    uint                    Count;
                    List<CPlayerState.COption>    OptionList = new List<COption>();

                    PropertyStream.HandleListBegin();
                    Count = PropertyStream.GetListCount();

                    for(uint i = 0; i < Count; i++)
                    {
                        CPlayerState.COption      Option = new COption();

                        Option.Load(PropertyStream);
                        OptionList.Add(Option);
                    }

                    PropertyStream.HandleListEnd();

                    // The loaded options replace the two defaults from New. GetOption indexes this
                    // array by EOption, so the saved order decides which option each index reads.
                    _OptionArray = OptionList.ToArray();
                }
                else if(PropertyStream.Check("DecisionList", PropertyType.List))
                {
                    uint    Count;

                    DecisionList.Clear();

                    PropertyStream.HandleListBegin();
                    Count = PropertyStream.GetListCount();

                    for(uint i = 0; i < Count; i++)
                    {
                        CDecision   Decision = new CDecision();

                        Decision.Load(PropertyStream);
                        DecisionList.Add(Decision);
                    }

                    PropertyStream.HandleListEnd();
                }
                else if(PropertyStream.Check("GlobalPostBrightness", PropertyType.Float32) ||
                        PropertyStream.Check("GlobalPostBrigthness", PropertyType.Float32))
                {
                    // Both spellings feed the same field; Save writes the second one.
                    _GlobalPostBrightness = PropertyStream.Value_Float32;
                }
            }
            // Rebuilds stat modifiers from the loaded skill list; without it every stat would read
            // its bare base value.
            EvaluateStatModifiers();
        }

        /// <summary>
        /// A story decision identified by DecisionID with the choice made. Save writes DecisionID,
        /// Description and ChoiceSelected.
        /// </summary>
        public class CDecision
        {
            private string      _DecisionID;
            public string DecisionID
            {
                get 
                { 
                    return _DecisionID; 
                }

                set
                {
                    _DecisionID = value;
                }
            }

            private string      _Description = "";
            public string Description
            {
                get 
                { 
                    return _Description; 
                }

                set
                {
                    _Description = value;
                }
            }

            /// <summary>
            /// "NA" until a choice is selected. CheckDecision also returns "NA" when the decision
            /// doesn't exist, so callers see both cases the same way.
            /// </summary>
            private string      _ChoiceSelected = "NA";
            public string ChoiceSelected
            {
                get 
                { 
                    return _ChoiceSelected; 
                }

                set
                { 
                    _ChoiceSelected = value; 
                }
            }

            private List<CChoice>       _ChoiceList = new List<CChoice>();
            public List<CChoice> ChoiceList
            {
                get 
                { 
                    return _ChoiceList; 
                }

                set
                { 
                    _ChoiceList = value; 
                }
            }

            /// <summary>
            /// Overwrites any earlier choice with the given ID as is.
            /// </summary>
            public void SelectChoice(string ChoiceID)
            {
                _ChoiceSelected = ChoiceID;
            }

            public CDecision(string id, string desc)
            {
                _DecisionID = id;
                _Description = desc;
            }

            public CDecision(string id)
            {
                _DecisionID = id;
            }

            public CDecision()
            {
            }

            public void Save(CPropertyStream PropertyStream)
            {
                PropertyStream.Save_String("DecisionID", _DecisionID);
                PropertyStream.Save_String("Description", _Description);
                PropertyStream.Save_String("ChoiceSelected", _ChoiceSelected);

                PropertyStream.Save_Done();
            }

            /// <summary>
            /// Fields absent from the record keep their current values, so a default-built decision
            /// keeps "NA" and "" for whatever the stream lacks.
            /// </summary>
            public void Load(CPropertyStream PropertyStream)
            {
                while(PropertyStream.Load())
                {
                    if(PropertyStream.Check("DecisionID", PropertyType.String))
                        _DecisionID = PropertyStream.Value_String;

                    else if(PropertyStream.Check("Description", PropertyType.String))
                        _Description = PropertyStream.Value_String;

                    else if(PropertyStream.Check("ChoiceSelected", PropertyType.String))
                        _ChoiceSelected = PropertyStream.Value_String;
                }
            }
        }

        /// <summary>
        /// A choice option with an ID and a selected flag, held in CDecision.ChoiceList.
        /// </summary>
        public class CChoice
        {
            private string _ChoiceID;
            public string ChoiceID
            {
                get { return _ChoiceID; }
                set { _ChoiceID = value; }
            }

            private bool _Selected = false;
            public bool Selected
            {
                get { return _Selected; }
                set { _Selected = value; }
            }

            public CChoice(string id)
            {
                _ChoiceID = id;
            }

            public CChoice()
            {
            }
        }

        /// <summary>
        /// Explore state of one room, stored in _RoomUnlockDictionary under the normalized RoomID.
        /// </summary>
        public class CRoomUnlock
        {
            public string           RoomID = "";
            /// <summary>
            /// GetRoomExploreState also reports Invisible for rooms with no entry, so a new entry
            /// starts out the same as no entry.
            /// </summary>
            public ERoomExploreState RoomExporeState = ERoomExploreState.Invisible;

            public CRoomUnlock()
            {
            }

            public void Save(CPropertyStream PropertyStream)
            {
                PropertyStream.Save_String("RoomID", RoomID);
                // The enum is saved as its integer value, so renumbering ERoomExploreState would
                // change what existing saves mean.
                PropertyStream.Save_SInt32("RoomExploreState", (int)RoomExporeState);

                PropertyStream.Save_Done();
            }

            public void Load(CPropertyStream PropertyStream)
            {
                while(PropertyStream.Load())
                {
                    if(PropertyStream.Check("RoomID", PropertyType.String))
                        RoomID = PropertyStream.Value_String;
                    else if(PropertyStream.Check("RoomExploreState", PropertyType.SInt32))
                        RoomExporeState = (ERoomExploreState)PropertyStream.Value_SInt32;
                }
            }
        }

        /// <summary>
        /// A player option holding a current Value and a BaseValue that RestoreDefault returns to,
        /// plus an OptionIndex.
        /// </summary>
        public class COption
        {
            public string OptionID;
            private float _BaseValue;
            private float _Value;

            public void Save(CPropertyStream PropertyStream)
            {
                PropertyStream.Save_String("OptionID", OptionID);
                PropertyStream.Save_Float32("Value", _Value);
                PropertyStream.Save_Float32("BaseValue", _BaseValue);
                PropertyStream.Save_SInt32("OptionIndex", _OptionIndex);

                PropertyStream.Save_Done();
            }

            public void Load(CPropertyStream PropertyStream)
            {
                while(PropertyStream.Load())
                {
                    if(PropertyStream.Check("OptionID", PropertyType.String))
                        OptionID = PropertyStream.Value_String;
                    else if(PropertyStream.Check("OptionIndex", PropertyType.SInt32))
                        _OptionIndex = PropertyStream.Value_SInt32;
                    else if(PropertyStream.Check("Value", PropertyType.Float32))
                        _Value = PropertyStream.Value_Float32;
                    else if(PropertyStream.Check("BaseValue", PropertyType.Float32))
                        _BaseValue = PropertyStream.Value_Float32;
                }
            }

            public float Value
            {
                get { return _Value; }
                set { _Value = value; }
            }

            private int _OptionIndex = 4;
            public int OptionIndex
            {
                get { return _OptionIndex; }
                set { _OptionIndex = value; }
            }

            /// <summary>
            /// Value and base both start at the given default.
            /// </summary>
            public COption(float valToSet)
            {
                _BaseValue = valToSet;
                _Value = valToSet;
            }

            public COption()
            {
            }

            public void SetIndex(int index)
            {
                _OptionIndex = index;
            }

            /// <summary>
            /// Drops the player's change and returns to the value the option was built with or
            /// loaded as.
            /// </summary>
            public void RestoreDefault()
            {
                _Value = _BaseValue;
            }
        }

        /// <summary>
        /// Grenade mod unlock with an enabled flag. UnlockGrenadeMod sets Enabled and
        /// CheckIfGrenadeModEnabled reads it.
        /// </summary>
        public class CGrenadeModUnlock
        {
            public string               GrenadeModID;
            public bool                 Enabled;

            public void Save(CPropertyStream PropertyStream)
            {
                PropertyStream.Save_String("GrenadeModID", GrenadeModID);
                // The flag is stored as 1 or 0 in an unsigned integer; Load treats any nonzero
                // value as true.
                PropertyStream.Save_UInt32("Enabled", (uint)(Enabled ? 1 : 0));

                PropertyStream.Save_Done();
            }

            public void Load(CPropertyStream PropertyStream)
            {
                while(PropertyStream.Load())
                {
                    if(PropertyStream.Check("GrenadeModID", PropertyType.String))
                        GrenadeModID = PropertyStream.Value_String;
                    else if(PropertyStream.Check("Enabled", PropertyType.UInt32))
                        Enabled = (PropertyStream.Value_UInt32 == 0) ? false : true;
                }
            }
        }

        /// <summary>
        /// A quest with display text, completion flags and its own objective list. QuestName and
        /// QuestDescription rewrap on every set, like the top-level quest text.
        /// </summary>
        public class CQuest
        {
            private string _QuestID;
            public string QuestID
            {
                get
                {
                    return _QuestID;
                }
                set
                {
                    _QuestID = value;
                }
            }

            private string _QuestName;
            public string QuestName
            {
                get
                {
                    return _QuestName;
                }
                set
                {
                    _QuestName = value;

                    QuestNameWordWrapped = Wellalor.Graphics.InterfaceDrawer.DoWordWrap(
                        _QuestName, 600f, Globals.FontNormal, 1f, ref QuestNameLineCount);
                }
            }
            public string QuestNameWordWrapped = null;
            public int QuestNameLineCount = 0;

            private string _QuestDescription;
            public string QuestDescription
            {
                get
                {
                    return _QuestDescription;
                }
                set
                {
                    _QuestDescription = value;

                    QuestDescriptionWordWrapped = Wellalor.Graphics.InterfaceDrawer.DoWordWrap(
                        _QuestDescription, 600f, Globals.FontNormal, 1f, ref QuestDescriptionLineCount);
                }
            }
            public string QuestDescriptionWordWrapped;
            public int QuestDescriptionLineCount = 0;

            /// <summary>
            /// When true, CheckQusetCompletion leaves the quest in place even once all objectives
            /// are done; CompleteQuest finishes it instead.
            /// </summary>
            public bool CompletedManually = false;
            public bool Completed = false;

            private int _AssignedObjectiveNum = -1;
            public int AssignedObjectiveNum
            {
                get
                {
                    return _AssignedObjectiveNum;
                }
                set
                {
                    _AssignedObjectiveNum = value;
                }
            }

            private string _AssignedObjectiveName = "";
            public string AssignedObjectiveName
            {
                get
                {
                    return _AssignedObjectiveName;
                }
                set
                {
                    _AssignedObjectiveName = value;
                }
            }

            private string _AssignedObjectiveID = "";
            public string AssignedObjectiveID
            {
                get
                {
                    return _AssignedObjectiveID;
                }
                set
                {
                    _AssignedObjectiveID = value;
                }
            }

            private List<CQuestObjective> _QuestObjectives = new List<CQuestObjective>();
            public List<CQuestObjective> QuestObjectives
            {
                get
                {
                    return _QuestObjectives;
                }
                set
                {
                    _QuestObjectives = value;
                }
            }

            /// <summary>
            /// Assigns the backing fields directly, which skips the word wrapping the setters do;
            /// AddQuest builds quests through the properties instead.
            /// </summary>
            public CQuest(string id, string name, string desc)
            {
                _QuestID = id;
                _QuestName = name;
                _QuestDescription = desc;
                QuestObjectives = new List<CQuestObjective>();
            }

            public CQuest()
            {
            }

            /// <summary>
            /// Flags are written as 1 or 0 integers, and the objectives follow as a nested list of
            /// their own records.
            /// </summary>
            public void Save(CPropertyStream PropertyStream)
            {
                PropertyStream.Save_String("QuestID", QuestID);
                PropertyStream.Save_String("QuestName", QuestName);
                PropertyStream.Save_String("QuestDescription", QuestDescription);
                PropertyStream.Save_SInt32("Completed", Completed ? 1 : 0);
                PropertyStream.Save_SInt32("CompletedManually", CompletedManually ? 1 : 0);

                PropertyStream.Save_List("QuestObjectives", QuestObjectives.Count);
                for(int i = 0; i < QuestObjectives.Count; i++)
                {
                    QuestObjectives[i].Save(PropertyStream);
                }
                PropertyStream.Save_List_Done();

                PropertyStream.Save_Done();
            }

            /// <summary>
            /// Objectives are appended to the current list. CPlayerState.Load calls this on a newly
            /// built CQuest, whose list starts empty.
            /// </summary>
            public void Load(CPropertyStream PropertyStream)
            {
                while(PropertyStream.Load())
                {
                    if(PropertyStream.Check("QuestID", PropertyType.String))
                    {
                        QuestID = PropertyStream.Value_String;
                    }
                    else if(PropertyStream.Check("QuestName", PropertyType.String))
                    {
                        // Through the property, so the wrapped copy is rebuilt.
                        QuestName = PropertyStream.Value_String;
                    }
                    else if(PropertyStream.Check("QuestDescription", PropertyType.String))
                    {
                        QuestDescription = PropertyStream.Value_String;
                    }
                    else if(PropertyStream.Check("Completed", PropertyType.SInt32))
                    {
                        Completed = PropertyStream.Value_SInt32 == 0 ? false : true;
                    }
                    else if(PropertyStream.Check("CompletedManually", PropertyType.SInt32))
                    {
                        CompletedManually = PropertyStream.Value_SInt32 == 0 ? false : true;
                    }
                    else if(PropertyStream.Check("QuestObjectives", PropertyType.List))
                    {
                        PropertyStream.HandleListBegin();
                        uint        Count = PropertyStream.GetListCount();

                        for(uint i = 0; i < Count; i++)
                        {
                            CQuestObjective QuestObjective = new CQuestObjective();
                            QuestObjective.Load(PropertyStream);
                            QuestObjectives.Add(QuestObjective);
                        }

                        PropertyStream.HandleListEnd();
                    }
                }
            }

            /// <summary>
            /// Appends without checking for an objective with the same ID.
            /// </summary>
            public void AddObjective(CQuestObjective ObjectiveToAdd)
            {
                QuestObjectives.Add(ObjectiveToAdd);
            }
        }

        /// <summary>
        /// One objective, tied to its quest by QuestID and to a map marker by MarkerID. Name wraps
        /// with the bold glow font and Description with the normal font, both at width 600.
        /// </summary>
        public class CQuestObjective
        {
            public string ID;

            private string _Name;
            public string Name
            {
                get
                {
                    return _Name;
                }
                set
                {
                    _Name = value;

                    NameWordWrapped = Wellalor.Graphics.InterfaceDrawer.DoWordWrap(
                        _Name, 600f, Globals.FontBoldGlow, 1f, ref NameLineCount);
                }
            }
            public string NameWordWrapped = null;
            public int NameLineCount = 0;

            private string _Description;
            public string Description
            {
                get
                {
                    return _Description;
                }
                set
                {
                    _Description = value;

                    DescriptionWordWrapped = Wellalor.Graphics.InterfaceDrawer.DoWordWrap(
                        _Description, 600f, Globals.FontNormal, 1f, ref DescriptionLineCount);
                }
            }
            public string DescriptionWordWrapped;
            public int DescriptionLineCount = 0;

            /// <summary>
            /// Object link set by LinkWithMarker. Only MarkerID is saved; the link is rebuilt when
            /// the marker loads and calls LinkWithObjective.
            /// </summary>
            public CMapMarker Marker = null;
            public bool Completed = false;
            public string QuestID = "";
            public string MarkerID = "";

            public CQuestObjective()
            {
            }

            /// <summary>
            /// Links this objective to the marker. If it is the assigned objective, the map screen
            /// rebuilds its waypoint list so the new marker is included.
            /// </summary>
            public void LinkWithMarker(CMapMarker MarkerToLink)
            {
                Marker = MarkerToLink;
                MarkerID = MarkerToLink.ID;
                if(ID == Globals.PlayerState.AssignedObjectiveID)
                {
                    // The scene can be null, and the rebuild is skipped then; the controller
                    // itself must exist.
                    if(Globals.PlayerControllerBehavior.GameObject.Scene != null)
                        Globals.PlayerControllerBehavior.GameObject.Scene.PlayState.PauseScreen.MapScreen.ParseNewWayPointList(false);
                }
            }

            /// <summary>
            /// The Marker object and the wrapped text aren't written; the setters rewrap Name and
            /// Description on load.
            /// </summary>
            public void Save(CPropertyStream PropertyStream)
            {
                PropertyStream.Save_String("ID", ID);
                PropertyStream.Save_String("Name", Name);
                PropertyStream.Save_String("Description", Description);
                PropertyStream.Save_SInt32("Completed", Completed ? 1 : 0);
                PropertyStream.Save_String("MarkerID", MarkerID);
                PropertyStream.Save_String("QuestID", QuestID);

                PropertyStream.Save_Done();
            }

            /// <summary>
            /// Name and Description go through their setters so the wrapped copies are rebuilt.
            /// </summary>
            public void Load(CPropertyStream PropertyStream)
            {
                while(PropertyStream.Load())
                {
                    if(PropertyStream.Check("ID", PropertyType.String))
                    {
                        ID = PropertyStream.Value_String;
                    }
                    else if(PropertyStream.Check("Name", PropertyType.String))
                    {
                        Name = PropertyStream.Value_String;
                    }
                    else if(PropertyStream.Check("Description", PropertyType.String))
                    {
                        Description = PropertyStream.Value_String;
                    }
                    else if(PropertyStream.Check("Completed", PropertyType.SInt32))
                    {
                        Completed = PropertyStream.Value_SInt32 == 0 ? false : true;
                    }
                    else if(PropertyStream.Check("MarkerID", PropertyType.String))
                    {
                        MarkerID = PropertyStream.Value_String;
                    }
                    else if(PropertyStream.Check("QuestID", PropertyType.String))
                    {
                        QuestID = PropertyStream.Value_String;
                    }
                }
            }
        }

        /// <summary>
        /// One unlocked codex entry, identified only by its ID.
        /// </summary>
        public class CCodexUnlock
        {
            public string               CodexEntryID;

            public void Save(CPropertyStream PropertyStream)
            {
                PropertyStream.Save_String("CodexEntryID", CodexEntryID);
                PropertyStream.Save_Done();
            }

            public void Load(CPropertyStream PropertyStream)
            {
                while(PropertyStream.Load())
                {
                    if(PropertyStream.Check("CodexEntryID", PropertyType.String))
                        CodexEntryID = PropertyStream.Value_String;
                }
            }
        }

        /// <summary>
        /// Nano unlock for one item entry ID.
        /// </summary>
        public class CNanoUnlock
        {
            public string ItemEntryID;

            public CNanoUnlock(string ItemEntryID)
            {
                this.ItemEntryID = ItemEntryID;
            }

            public void Save(CPropertyStream PropertyStream)
            {
                PropertyStream.Save_String("ItemEntryID", ItemEntryID);

                PropertyStream.Save_Done();
            }

            public void Load(CPropertyStream PropertyStream)
            {
                while(PropertyStream.Load())
                {
                    if(PropertyStream.Check("ItemEntryID", PropertyType.String))
                        ItemEntryID = PropertyStream.Value_String;
                }
            }
        }

        /// <summary>
        /// An inventory stack. Only ItemEntryID and Count are saved; ItemEntry and Icon are looked
        /// up again from the databases on load.
        /// </summary>
        public class CItem
        {
            public string ItemEntryID;
            public CItemEntry ItemEntry;
            public int Count;
            public Texture2D Icon;

            public void Save(CPropertyStream PropertyStream)
            {
                PropertyStream.Save_String("ItemEntryID", ItemEntryID);
                PropertyStream.Save_SInt32("Count", Count);

                PropertyStream.Save_Done();
            }

            public void Load(CPropertyStream PropertyStream)
            {
                while(PropertyStream.Load())
                {
                    if(PropertyStream.Check("ItemEntryID", PropertyType.String))
                        ItemEntryID = PropertyStream.Value_String;

                    else if(PropertyStream.Check("Count", PropertyType.SInt32))
                        Count = PropertyStream.Value_SInt32;
                }
                // Resolved after the loop so the lookup uses the final ItemEntryID. A missing
                // entry leaves ItemEntry and Icon null, and CPlayerState.Load then drops the item.
                ItemEntry = Globals.ItemDatabase.FindItemEntry(ItemEntryID);
                if(ItemEntry != null)
                {
                    Icon = Globals.ResourceManager.LoadTexture2D(ItemEntry.IconSource);
                }
            }
        }

        /// <summary>
        /// A map marker placed in a room at a location, optionally tied to a quest objective.
        /// </summary>
        public class CMapMarker
        {
            public string ID;
            public string RoomSource;
            public Vector2 Location;
            public string QuestObjectiveID = "";
            public CQuestObjective QuestObjective;

            /// <summary>
            /// Looks the objective up in Globals.PlayerState.QuestObjectiveList. When it is found,
            /// the two are linked both ways and LinkWithMarker may refresh the waypoints; when it
            /// isn't, nothing changes, including QuestObjectiveID.
            /// </summary>
            public void LinkWithObjective(string ObjId)
            {
                CPlayerState.CQuestObjective QuestObjective = Globals.PlayerState.GetObjective(ObjId);
                if(QuestObjective != null)
                {
                    QuestObjectiveID = ObjId;
                    this.QuestObjective = QuestObjective;
                    this.QuestObjective.LinkWithMarker(this);
                }
            }

            public CQuestObjective GetLinkedObjective()
            {
                return QuestObjective;
            }

            public EType Type;

            public enum EType
            {
                QuestObjective,
                Upgrade,
                SavePoint,
                HackPoint
            }

            public void Save(CPropertyStream PropertyStream)
            {
                PropertyStream.Save_String("ID", ID);
                PropertyStream.Save_String("RoomSource", RoomSource);
                // Location is stored as a float2 pair and read back with AsVector2.
                PropertyStream.Save_Float32x2("Location", new float2(Location));
                PropertyStream.Save_SInt32("Type", (int)Type);
                PropertyStream.Save_String("QuestObjectiveID", QuestObjectiveID);

                PropertyStream.Save_Done();
            }

            public void Load(CPropertyStream PropertyStream)
            {
                while(PropertyStream.Load())
                {
                    if(PropertyStream.Check("ID", PropertyType.String))
                        ID = PropertyStream.Value_String;

                    else if(PropertyStream.Check("RoomSource", PropertyType.String))
                        RoomSource = PropertyStream.Value_String;

                    else if(PropertyStream.Check("Location", PropertyType.Float32x2))
                        Location = PropertyStream.Value_Float32x2.AsVector2();

                    else if(PropertyStream.Check("Type", PropertyType.SInt32))
                        Type = (EType)PropertyStream.Value_SInt32;

                    else if(PropertyStream.Check("QuestObjectiveID", PropertyType.String))
                    {
                        QuestObjectiveID = PropertyStream.Value_String;
                        // Links as soon as the ID is read. When the state being loaded is
                        // Globals.PlayerState, this finds the objective because QuestObjectiveList
                        // was read earlier from the same stream.
                        LinkWithObjective(QuestObjectiveID);
                    }
                }
            }
        }

        /// <summary>
        /// One unlocked skill. Its SkillEntry in the skill database names the stat it modifies and
        /// by how much.
        /// </summary>
        public class CSkillUnlock
        {
            public string               SkillID;
            public bool                 Enabled;

            private float _Cooldown;
            public float Cooldown
            {
                get
                {
                    return _Cooldown;
                }
                set
                {
                    _Cooldown = value;
                }
            }

            /// <summary>
            /// Writes through a new CPropertyStream on the raw stream rather than the parent's
            /// wrapper; Load reads it back the same way.
            /// </summary>
            public void Save(Stream StreamOut)
            {
                CPropertyStream PropertyStream = new CPropertyStream(StreamOut);

                PropertyStream.Save_String("SkillID", SkillID);
                PropertyStream.Save_UInt32("Enabled", (uint)(Enabled ? 1 : 0));

                PropertyStream.Save_Done();
            }

            /// <summary>
            /// Reads with its own wrapper until the record ends.
            /// </summary>
            public void Load(Stream StreamIn)
            {
                CPropertyStream PropertyStream = new CPropertyStream(StreamIn);

                while(PropertyStream.Load())
                {
                    if(PropertyStream.Check("SkillID", PropertyType.String))
                        SkillID = PropertyStream.Value_String;

                    else if(PropertyStream.Check("Enabled", PropertyType.UInt32))
                        Enabled = (PropertyStream.Value_UInt32 == 0) ? false : true;
                }
            }
        }

        // HotKey
        private string              _ActiveSkillID = "NA";

        // ShieldMimic
        private float               _ShieldMimicDamage = 0.0f;
        /// <summary>
        /// Shield mimic damage and element type are saved and restored with the rest of the state;
        /// New resets them to 0 and None.
        /// </summary>
        private EElementType        _ShieldMimicEType = EElementType.None;

        // WeaponUnlockData
        private string              _EquippedWeaponID = "NA";

        /// <summary>
        /// Saved, and restored by Load from either of two key spellings.
        /// </summary>
        private float               _GlobalPostBrightness = 0.0f;

        /// <summary>
        /// UnlockSkill sets this false when it enables a first active skill; New sets it back to
        /// true.
        /// </summary>
        private bool                _ReadSkillTutorial = true;

        #region Weapon Unlock

        // WeaponUnlock
        List<CWeaponUnlock> _WeaponUnlockList = new List<CWeaponUnlock>();
        /// <summary>
        /// The live list, not a copy; changing it changes the saved state.
        /// </summary>
        public List<CWeaponUnlock> WeaponUnlockList
        {
            get
            {
                return _WeaponUnlockList;
            }
        }

        /// <summary>
        /// Removes every weapon unlock; the equipped weapon ID and the hotkeys are left as they
        /// are.
        /// </summary>
        public void LockAllWeapons()
        {
            _WeaponUnlockList.Clear();
        }

        // UnlockWeapon
        public CWeaponUnlock UnlockWeapon(string WeaponID)
        {
            // Returns the existing unlock when there is one, so repeated calls neither add a
            // second entry nor print again.
            CWeaponUnlock      WeaponUnlock;

            WeaponUnlock = GetWeaponUnlock(WeaponID);
            if(WeaponUnlock != null)
            {
                return WeaponUnlock;
            }

            // Console notice printed for the first unlock only.
            Globals.Console.Print("Wellalor Unlocked Weapon: " + WeaponID, Color.Cyan);

            WeaponUnlock = new CWeaponUnlock();
            WeaponUnlock.WeaponID = WeaponID;
            _WeaponUnlockList.Add(WeaponUnlock);

            return WeaponUnlock;
        }

        // GetWeaponUnlock
        public CWeaponUnlock GetWeaponUnlock(string WeaponID)
        {
            // Linear search by exact, case-sensitive ID; null when absent.
            for(int i = 0; i < _WeaponUnlockList.Count; i++)
            {
                if(_WeaponUnlockList[i].WeaponID == WeaponID)
                {
                    return _WeaponUnlockList[i];
                }
            }

            return null;
        }

        /// <summary>
        /// A weapon unlock, identified by WeaponID alone.
        /// </summary>
        public class CWeaponUnlock
        {
            public string               WeaponID;

            /// <summary>
            /// Same raw-stream pattern as CSkillUnlock.Save, matched by Load reading from StreamIn.
            /// </summary>
            public void Save(Stream StreamOut)
            {
                CPropertyStream PropertyStream = new CPropertyStream(StreamOut);

                PropertyStream.Save_String("WeaponID", WeaponID);

                PropertyStream.Save_Done();
            }

            public void Load(Stream StreamIn)
            {
                CPropertyStream PropertyStream = new CPropertyStream(StreamIn);

                while(PropertyStream.Load())
                {
                    if(PropertyStream.Check("WeaponID", PropertyType.String))
                        WeaponID = PropertyStream.Value_String;
                }
            }
        }

        #endregion

        #region HotKey

        /// <summary>
        /// The live array; the reference changes whenever New or Load replaces it.
        /// </summary>
        public CHotKey[] HotKeyArray
        {
            get
            {
                return _HotKeyArray;
            }
        }

        /// <summary>
        /// Replaces the slot with a fresh unbound hotkey instead of clearing the old object, so a
        /// caller still holding the old CHotKey keeps seeing its binding.
        /// </summary>
        public void UnBindHotKey(int HotKeyIndex)
        {
            _HotKeyArray[HotKeyIndex] = new CHotKey();
        }

        /// <summary>
        /// Out-of-range indices are ignored.
        /// </summary>
        public void BindHotKeyToWeapon(int HotKeyIndex, string WeaponEntryID)
        {
            if(HotKeyIndex >= 0 && HotKeyIndex < _HotKeyArray.Length)
            {
                _HotKeyArray[HotKeyIndex].BindWeapon(WeaponEntryID);
            }
        }

        public void BindHotKeyToItem(int HotKeyIndex, string ItemEntryID)
        {
            if(HotKeyIndex >= 0 && HotKeyIndex < _HotKeyArray.Length)
            {
                _HotKeyArray[HotKeyIndex].BindItem(ItemEntryID);
            }
        }

        /// <summary>
        /// Runs the slot's binding; out-of-range indices do nothing.
        /// </summary>
        public void InvokeHotKey(int HotKeyIndex)
        {
            if(HotKeyIndex >= 0 && HotKeyIndex < _HotKeyArray.Length)
            {
                _HotKeyArray[HotKeyIndex].Invoke();
            }
        }

        /// <summary>
        /// First slot whose bound weapon has this ID, or -1. Item slots have no WeaponEntry and are
        /// passed over.
        /// </summary>
        public int FindIndexOfWeaponHotKey(string WeaponEntryID)
        {
            for(int i = 0; i < _HotKeyArray.Length; i++)
            {
                if(_HotKeyArray[i].WeaponEntry != null && _HotKeyArray[i].WeaponEntry.ID == WeaponEntryID)
                {
                    return i;
                }
            }

            return -1;
        }

        public int FindIndexOfNextWeaponHotKey()
        {
            int             Index;

            // Searches the slots after the equipped one, wrapping round, and returns the first
            // with a weapon. With four slots and EquippedHotKeyIndex 2 it checks 3, 0, 1, then 2;
            // with no weapon slot it returns -1. When nothing is equipped it starts from 0, so
            // slot 0 is checked last.
            Index = EquippedHotKeyIndex >= 0 ? EquippedHotKeyIndex : 0;
            for(int i = 0; i < _HotKeyArray.Length; i++)
            {
                Index++;
                if(Index >= _HotKeyArray.Length)
                    Index -= _HotKeyArray.Length;

                if(_HotKeyArray[Index].WeaponEntry != null)
                {
                    return Index;
                }
            }

            return -1;
        }

        /// <summary>
        /// A slot counts as empty when its EntryID is null or "", which is true of fresh and
        /// cleared hotkeys.
        /// </summary>
        public int FindIndexOfNextEmptyHotKey()
        {
            for(int i = 0; i < _HotKeyArray.Length; i++)
            {
                if(_HotKeyArray[i].EntryID == null || _HotKeyArray[i].EntryID == "")
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Holds the hot key data for a single hot key.
        /// </summary>
        public class CHotKey
        {
            /// <summary>
            /// Kind of binding. Invoke and Name decide by which entry is non-null rather than by
            /// this value.
            /// </summary>
            public enum EType
            {
                None,
                Weapon,
                Item,
            }
            private EType               _Type = EType.None;
            public EType Type
            {
                get
                {
                    return _Type;
                }
            }

            private string              _EntryID;
            public string EntryID
            {
                get
                {
                    return _EntryID;
                }
            }

            private CWeaponEntry        _WeaponEntry;
            public CWeaponEntry WeaponEntry
            {
                get
                {
                    return _WeaponEntry;
                }
            }

            private CItemEntry          _ItemEntry;
            public CItemEntry ItemEntry
            {
                get
                {
                    return _ItemEntry;
                }
            }

            private Texture2D           _Texture = null;
            public Texture2D Texture
            {
                get
                {
                    return _Texture;
                }
            }

            /// <summary>
            /// Weapon name first, then item name. An entry with an empty name gives placeholder
            /// text, and an unbound key gives "".
            /// </summary>
            public string Name
            {
                get
                {
                    if(_WeaponEntry != null)
                    {
                        if(_WeaponEntry.Name == "")
                        {
                            return "[Unnamed Weapon]";
                        }
                        else
                            return _WeaponEntry.Name;
                    }
                    else if(_ItemEntry != null)
                    {
                        if(_ItemEntry.Name == "")
                        {
                            return "[Unnamed Item]";
                        }
                        else
                            return _ItemEntry.Name;
                    }
                    else
                        return "";
                }
            }

            /// <summary>
            /// The player's current stack of the bound item. For a weapon key this is the ammo item
            /// set by BindWeapon; -1 when no item entry is bound.
            /// </summary>
            public int Count
            {
                get
                {
                    if(_ItemEntry != null)
                    {
                        return Globals.PlayerState.GetItemCount(_ItemEntry.ID);
                    }
                    else
                        return -1;
                }
            }

            /// <summary>
            /// Maximum stack of the same item, or -1 when none is bound.
            /// </summary>
            public int MaxCount
            {
                get
                {
                    if(_ItemEntry != null)
                    {
                        return _ItemEntry.MaxStack;
                    }
                    else
                        return -1;
                }
            }

            /// <summary>
            /// Returns the key to the unbound state that FindIndexOfNextEmptyHotKey looks for.
            /// </summary>
            public void Clear()
            {
                _Type = EType.None;
                _EntryID = null;
                _ItemEntry = null;
                _WeaponEntry = null;
                _Texture = null;
            }

            /// <summary>
            /// Binds a weapon along with its ammo item, so Count and MaxCount report ammo. The
            /// weapon entry must exist, since its fields are read straight away.
            /// </summary>
            public void BindWeapon(string WeaponEntryID)
            {
                this._Type = EType.Weapon;
                this._EntryID = WeaponEntryID;
                this._WeaponEntry = Globals.WeaponDatabase.FindWeaponEntry(WeaponEntryID);
                this._ItemEntry = Globals.ItemDatabase.FindItemEntry(_WeaponEntry.AmmoItemEntryID);
                this._Texture = Globals.ResourceManager.LoadTexture2D(_WeaponEntry.TextureSourceHUD);
            }

            /// <summary>
            /// Binds an item. The item entry must exist, since its IconSource is read straight
            /// away.
            /// </summary>
            public void BindItem(string ItemEntryID)
            {
                this._Type = EType.Item;
                this._EntryID = ItemEntryID;
                this._ItemEntry = Globals.ItemDatabase.FindItemEntry(ItemEntryID);
                this._WeaponEntry = null;
                this._Texture = Globals.ResourceManager.LoadTexture2D(_ItemEntry.IconSource);
            }

            /// <summary>
            /// A weapon binding equips the weapon through the player controller; otherwise an item
            /// binding uses one of the item through UseItem. Weapon keys never use their ammo item
            /// here because the weapon branch is taken first.
            /// </summary>
            public bool Invoke()
            {
                if(_WeaponEntry != null)
                {
                    Globals.PlayerControllerBehavior.SetEquippedWeapon(_EntryID);
                }
                else if(_ItemEntry != null)
                {
                    Globals.PlayerState.UseItem(_ItemEntry.ID);
                }


                return false;
            }

            /// <summary>
            /// Only the type and entry ID are saved; the entries and texture are looked up again on
            /// load.
            /// </summary>
            public void Save(CPropertyStream PropertyStream)
            {
                PropertyStream.Save_SInt32("Type", (int)_Type);
                PropertyStream.Save_String("EntryID", _EntryID);

                PropertyStream.Save_Done();
            }

            public void Load(CPropertyStream PropertyStream)
            {
                // Entries are cleared first, so a key whose ID no longer resolves loads with null
                // entries.
                _WeaponEntry = null;
                _ItemEntry = null;

                while(PropertyStream.Load())
                {
                    if(PropertyStream.Check("Type", PropertyType.SInt32))
                        _Type = (EType)PropertyStream.Value_SInt32;

                    else if(PropertyStream.Check("EntryID", PropertyType.String))
                        _EntryID = PropertyStream.Value_String;
                }

                // The type read from the stream decides which database resolves the ID, and the
                // texture is loaded only when the entry is found.
                if(_Type == EType.Weapon)
                {
                    _WeaponEntry = Globals.WeaponDatabase.FindWeaponEntry(_EntryID);
                    if(_WeaponEntry != null)
                        this._Texture = Globals.ResourceManager.LoadTexture2D(_WeaponEntry.TextureSourceHUD);
                }
                else if(_Type == EType.Item)
                {
                    _ItemEntry = Globals.ItemDatabase.FindItemEntry(_EntryID);
                    if(_ItemEntry != null)
                        this._Texture = Globals.ResourceManager.LoadTexture2D(_ItemEntry.IconSource);
                }
            }
        }

        #endregion

        /// <summary>
        /// Adds the decision only when its ID isn't already present, so calling it again does
        /// nothing.
        /// </summary>
        public void AddDecision(string DecisionID)
        {
            if(FindDecision(DecisionID) == null)
            {
                CDecision       Decision = new CDecision(DecisionID);
                DecisionList.Add(Decision);
            }
        }

        /// <summary>
        /// Sets the choice on the decision with this ID, or prints to the console when none exists.
        /// CheckQusetCompletion and CompleteQuest use it to record "Complete" on a quest's
        /// decision.
        /// </summary>
        public void SelectChoiceByID(string DecisionID, string SelectedChoice)
        {
            CDecision           Decision;

            Decision = FindDecision(DecisionID);
            if(Decision != null)
            {
                Decision.SelectChoice(SelectedChoice);
            }
            else
                Globals.Console.Print("Could not find decision.");
        }

        /// <summary>
        /// Applies to the most recently added decision; the list must not be empty.
        /// </summary>
        public void SelectChoice(string SelectedChoice)
        {
            DecisionList[DecisionList.Count - 1].SelectChoice(SelectedChoice);
        }

        /// <summary>
        /// Returns the choice made: "NA" when none has been selected yet, and also "NA" with a
        /// console message when the decision doesn't exist.
        /// </summary>
        public string CheckDecision(string DecisionID)
        {
            CDecision Decision;

            Decision = FindDecision(DecisionID);
            if(Decision != null)
            {
                string Result = Decision.ChoiceSelected;
                return Result;
            }
            else
                Globals.Console.Print("Could not find decision.");

            return "NA";
        }

        /// <summary>
        /// True only when the decision exists and its ChoiceSelected equals ChoiceID exactly; a
        /// missing decision prints a message and gives false.
        /// </summary>
        public bool CheckDecisionByChoice(string DecisionID, string ChoiceID)
        {
            CDecision Decision;

            Decision = FindDecision(DecisionID);
            if (Decision != null)
            {
                if (Decision.ChoiceSelected == ChoiceID)
                {
                    return true;
                }
            }
            else
                Globals.Console.Print("Could not find decision.");

            return false;
        }

        /// <summary>
        /// First decision with this ID in list order, or null.
        /// </summary>
        public CDecision FindDecision(string DecisionID)
        {
            foreach (CDecision Decision in DecisionList)
            {
                if (Decision.DecisionID == DecisionID)
                {
                    return Decision;
                }
            }

            return null;
        }

        /// <summary>
        /// Normalizes the path the same way SetRoomExploreState does, so "Maps\Room" and
        /// "maps/room" read one entry; unknown rooms report Invisible. RoomSource must not be null.
        /// </summary>
        public ERoomExploreState GetRoomExploreState(string RoomSource)
        {
            RoomSource = RoomSource.ToLower().Replace('\\', '/');
            if(_RoomUnlockDictionary.ContainsKey(RoomSource))
            {
                return _RoomUnlockDictionary[RoomSource].RoomExporeState;
            }
            else
                return ERoomExploreState.Invisible;
        }

        /// <summary>
        /// Creates the entry if needed and stores the normalized ID in it, which Save writes and
        /// Load later uses as the key.
        /// </summary>
        public void SetRoomExploreState(string RoomID, ERoomExploreState RoomExploreState)
        {
            RoomID = RoomID.ToLower().Replace('\\', '/');

            if(_RoomUnlockDictionary.ContainsKey(RoomID) == false)
            {
                _RoomUnlockDictionary[RoomID] = new CRoomUnlock();
            }

            _RoomUnlockDictionary[RoomID].RoomID = RoomID;
            _RoomUnlockDictionary[RoomID].RoomExporeState = RoomExploreState;
        }

        /// <summary>
        /// Builds the stat table from Globals.BasePlayerStats. Each stat's position in this list is
        /// the (int)EStat used to read it, so adding or reordering entries has to line up with
        /// EStat.
        /// </summary>
        void _InitializeStatArray()
		{
			List<CStat>     StatList = new List<CStat>();

			StatList.Add(new CStat(Globals.BasePlayerStats.HealthMax)); 
			StatList.Add(new CStat(Globals.BasePlayerStats.HealthOverChargeDecayRate));
			StatList.Add(new CStat(Globals.BasePlayerStats.NanoVolumeMax));
			StatList.Add(new CStat(Globals.BasePlayerStats.ArmorStrength));
			StatList.Add(new CStat(Globals.BasePlayerStats.ArmorIntegrityMax));
			StatList.Add(new CStat(Globals.BasePlayerStats.ShieldStrength));
			StatList.Add(new CStat(Globals.BasePlayerStats.ShieldStrengthDurationFactor));
			StatList.Add(new CStat(Globals.BasePlayerStats.ShieldChargeMax));
			StatList.Add(new CStat(Globals.BasePlayerStats.ShieldChargeGatherRate));
			StatList.Add(new CStat(Globals.BasePlayerStats.ShieldChargeDecayRate));
			StatList.Add(new CStat(Globals.BasePlayerStats.ShieldBurstDamage));
			StatList.Add(new CStat(Globals.BasePlayerStats.ShieldBurstRadius));
			StatList.Add(new CStat(Globals.BasePlayerStats.ShieldBurstOverChargeDamage));
			StatList.Add(new CStat(Globals.BasePlayerStats.ShieldBurstOverChargeGatherRate));
			StatList.Add(new CStat(Globals.BasePlayerStats.ShieldBurstOverChargeDecayRate));
			StatList.Add(new CStat(Globals.BasePlayerStats.SpeedWalk));
			StatList.Add(new CStat(Globals.BasePlayerStats.SpeedRun));
			StatList.Add(new CStat(Globals.BasePlayerStats.SpeedCrawl));
			StatList.Add(new CStat(Globals.BasePlayerStats.JumpImpulseStrength));
			StatList.Add(new CStat(Globals.BasePlayerStats.JumpSustainedTime));
			StatList.Add(new CStat(Globals.BasePlayerStats.JumpSustainedStrength));
			StatList.Add(new CStat(Globals.BasePlayerStats.EnergyWeaponStrength));
			StatList.Add(new CStat(Globals.BasePlayerStats.EnergyWeaponCapacity));
			StatList.Add(new CStat(Globals.BasePlayerStats.EnergyWeaponConsumption));
			StatList.Add(new CStat(Globals.BasePlayerStats.BallisticWeaponStrength));
			StatList.Add(new CStat(Globals.BasePlayerStats.BallisticWeaponCapacity));
			StatList.Add(new CStat(Globals.BasePlayerStats.BallisticWeaponROF));
			StatList.Add(new CStat(Globals.BasePlayerStats.HoverDuration));
			StatList.Add(new CStat(Globals.BasePlayerStats.HackingSkill));
			StatList.Add(new CStat(Globals.BasePlayerStats.NanoFacotryCosts));
			StatList.Add(new CStat(Globals.BasePlayerStats.InventoryCapacity));
			StatList.Add(new CStat(Globals.BasePlayerStats.LaserContacts));
			StatList.Add(new CStat(Globals.BasePlayerStats.RecoilReduction));
			StatList.Add(new CStat(Globals.BasePlayerStats.SpreadReduction));
            StatList.Add(new CStat(Globals.BasePlayerStats.MaxCloakingTime));
            StatList.Add(new CStat(Globals.BasePlayerStats.BoostLimit));
            StatList.Add(new CStat(Globals.BasePlayerStats.BoostCooldown));
            StatList.Add(new CStat(Globals.BasePlayerStats.BoostVolume));
            StatList.Add(new CStat(Globals.BasePlayerStats.AmmoConsumption));
            StatList.Add(new CStat(Globals.BasePlayerStats.RocketSpeed));
            StatList.Add(new CStat(Globals.BasePlayerStats.RocketRadius));
            StatList.Add(new CStat(Globals.BasePlayerStats.BlasterChargeReduction));
            StatList.Add(new CStat(Globals.BasePlayerStats.BlasterDamageBoost));
            StatList.Add(new CStat(Globals.BasePlayerStats.LaserWidthModifier));
            StatList.Add(new CStat(Globals.BasePlayerStats.LightningRangeBonus));
            StatList.Add(new CStat(Globals.BasePlayerStats.LightningFractureBonus));
            StatList.Add(new CStat(Globals.BasePlayerStats.ShotgunBonusPellets));
            StatList.Add(new CStat(Globals.BasePlayerStats.CloakCooldownTime));
            StatList.Add(new CStat(Globals.BasePlayerStats.CBurstCooldownTime));
            StatList.Add(new CStat(Globals.BasePlayerStats.CCloudCooldownTime));
            StatList.Add(new CStat(Globals.BasePlayerStats.DashAttackDamage));
            StatList.Add(new CStat(Globals.BasePlayerStats.EnviroProofingMod));
            StatList.Add(new CStat(Globals.BasePlayerStats.NanoAbsorbPercent));
            StatList.Add(new CStat(Globals.BasePlayerStats.ReflectedDamageMod));

            // The table is replaced whole, so New discards all modifiers; Load calls
            // EvaluateStatModifiers afterwards to restore them.
            _StatArray = StatList.ToArray();

			// Starts at full health and armor, taken from Value before any modifiers exist, and
			// with no nano.
			_Health = _StatArray[(int)EStat.HealthMax].Value;
			_ArmorIntegrity = _StatArray[(int)EStat.ArmorIntegrityMax].Value;
			_NanoVolume = 0.0f;
		}

		/// <summary>
		/// Gets a player stat by its index in the array.  To get a specific stat, use the EStat enum.
		/// </summary>
        public CStat GetStat(EStat Stat)
		{
			return _StatArray[(int)Stat];
		}

        /// <summary>
        /// Builds the two default options, each with value and base equal to its default from
        /// Globals.BasePlayerOptions. Their order is the EOption index GetOption uses.
        /// </summary>
        void _InitializeOptionArray()
        {
            List<CPlayerState.COption> OptionList = new List<COption>();
            if (Globals.BasePlayerOptions == null)
            {
                Globals.Console.Print("Null");
            }
            OptionList.Add(new CPlayerState.COption(Globals.BasePlayerOptions.SoftAimMod));
            OptionList.Add(new CPlayerState.COption(Globals.BasePlayerOptions.OptionB));


            _OptionArray = OptionList.ToArray();
        }

        /// <summary>
        /// Returns null before New or Load has built the array; otherwise indexes it by
        /// (int)Option.
        /// </summary>
        public COption GetOption(EOption Option)
        {
            if (_OptionArray != null)
            {
                return _OptionArray[(int)Option];
            }
            else
            {
                return null;
            }
        }

        #region GRENADE MOD

        /// <summary>
        /// Live list returned directly.
        /// </summary>
        public List<CGrenadeModUnlock> GrenadeModUnlockList
        {
            get
            {
                return _GrenadeModUnlockList;
            }
        }

        /// <summary>
        /// Linear search by exact ID; null when never unlocked.
        /// </summary>
        public CGrenadeModUnlock GetGrenadeModUnlock(string GrenadeModID)
        {
            for(int i = 0; i < _GrenadeModUnlockList.Count; i++)
            {
                if(_GrenadeModUnlockList[i].GrenadeModID == GrenadeModID)
                {
                    return _GrenadeModUnlockList[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Creates the entry on the first unlock and sets Enabled on every call, so it also
        /// re-enables a mod whose flag was cleared.
        /// </summary>
        public void UnlockGrenadeMod(string GrenadeModID)
        {
            CGrenadeModUnlock       GrenadeModUnlock;

            GrenadeModUnlock = GetGrenadeModUnlock(GrenadeModID);
            if(GrenadeModUnlock == null)
            {
                GrenadeModUnlock = new CGrenadeModUnlock();
                GrenadeModUnlock.GrenadeModID = GrenadeModID;
                _GrenadeModUnlockList.Add(GrenadeModUnlock);
            }

            GrenadeModUnlock.Enabled = true;
        }

        /// <summary>
        /// False both for a mod never unlocked and for one whose flag is cleared.
        /// </summary>
        public bool CheckIfGrenadeModEnabled(string GrenadeModEntryID)
        {
            for (int i = 0; i < _GrenadeModUnlockList.Count; i++)
            {
                if (_GrenadeModUnlockList[i].GrenadeModID == GrenadeModEntryID)
                {
                    return _GrenadeModUnlockList[i].Enabled;
                }
            }

            return false;
        }

        /// <summary>
        /// Counts entries with Enabled set; unlocked but disabled mods don't count.
        /// </summary>
        public int GetNumberOfActiveGrenadeMods()
        {
            int result = 0;
            for (int i = 0; i < _GrenadeModUnlockList.Count; i++)
            {
                if (_GrenadeModUnlockList[i].Enabled)
                {
                    result++;
                }
            }
            return result;
        }

        #endregion

        #region Quest

        /// <summary>
        /// Attaches an objective already in QuestObjectiveList to an existing quest. Both IDs must
        /// already be known, since the lookup results are used directly.
        /// </summary>
        public void AddObjectiveToQuest(string QuestId, string ObjectiveId)
        {
            CQuest          Quest;
            CQuestObjective QuestObjective;

            Quest = GetQuest(QuestId);
            QuestObjective = GetObjective(ObjectiveId);
            Quest.AddObjective(QuestObjective);
        }

        /// <summary>
        /// Scans every quest and keeps the last one whose QuestID matches, or null.
        /// </summary>
        public CQuest GetQuest(string name)
        {
            CQuest      Quest = null;

            foreach(CQuest quest in QuestList)
            {
                if(quest.QuestID == name) Quest = quest;
            }
            return Quest;
        }

        /// <summary>
        /// Clears the current-quest text and the flat objective list; QuestList and the assignment
        /// fields stay as they are.
        /// </summary>
        public void ClearQuest()
        {
            QuestName = null;
            QuestDescription = "";
            QuestObjectiveList.Clear();
        }

        /// <summary>
        /// Adds a quest plus a decision with the quest's ID, which CheckQusetCompletion and
        /// CompleteQuest later mark "Complete" and CheckDecision can then read. ManualCompletion
        /// stops CheckQusetCompletion from finishing it.
        /// </summary>
        public void AddQuest(string ID, string Name, string Description, bool ManualCompletion = false)
        {
            CQuest          NewQuest;

            NewQuest = new CQuest();
            NewQuest.QuestID = ID;
            NewQuest.QuestName = Name;
            NewQuest.QuestDescription = Description;
            if(ManualCompletion)
                NewQuest.CompletedManually = true;
            QuestList.Add(NewQuest);

            // No duplicate check here, unlike AddDecision; adding a quest twice with one ID adds
            // two decisions, and FindDecision returns the first.
            CDecision	Decision = new CDecision(NewQuest.QuestID);
            DecisionList.Add(Decision);
        }

        /// <summary>
        /// Uses the name as the ID and adds no decision, so a later "Complete" selection for it
        /// prints "Could not find decision." unless one was added separately.
        /// </summary>
        public void AddQuest(string Name, string Description)
        {
            CQuest          NewQuest;

            NewQuest = new CQuest();
            NewQuest.QuestID = Name;
            NewQuest.QuestName = Name;
            NewQuest.QuestDescription = Description;
            QuestList.Add(NewQuest);
        }

        /// <summary>
        /// Adds a quest with the name as its ID, shows it as the current quest, and empties the
        /// flat objective list.
        /// </summary>
        public void SetQuest(string Name, string Description)
        {
            AddQuest(Name, Description);
            QuestName = Name;
            QuestDescription = Description;
            QuestObjectiveList.Clear();
        }

        /// <summary>
        /// Adds an objective to each quest whose QuestID matches. Only when one matched is it put
        /// in the flat list and announced; otherwise the new objective goes nowhere.
        /// </summary>
        public void AddQuestObjective(string QuestID, string ObjectiveID, string Name, string Description)
        {
            CQuestObjective ObjectiveToAdd;

            ObjectiveToAdd = new CQuestObjective();
            ObjectiveToAdd.ID = ObjectiveID;
            ObjectiveToAdd.Name = Name;
            ObjectiveToAdd.Description = Description;

            bool v = false;

            // The loop doesn't stop at the first match, so with duplicate quest IDs the same
            // objective object is added to each of them.
            foreach(CQuest quest in QuestList)
            {
                if(quest.QuestID == QuestID)
                {
                    ObjectiveToAdd.QuestID = quest.QuestID;
                    quest.AddObjective(ObjectiveToAdd);
                    v = true;
                }
            }

            if(v)
            {
                QuestObjectiveList.Add(ObjectiveToAdd);
                ShowQuestMessage("New Objective!", Name);
            }

            // When nothing was assigned, the new objective becomes assigned at its index, the last
            // in the flat list, and the map screen's waypoints are cleared. This needs the
            // controller and its scene to exist.
            if(Globals.PlayerState.AssignedObjectiveNum == -1 && v)
            {
                _AssignedObjectiveID = ObjectiveToAdd.ID;
                _AssignedObjectiveName = ObjectiveToAdd.Name;
                _AssignedObjectiveNum = QuestObjectiveList.Count - 1;
                Globals.PlayerControllerBehavior.GameObject.Scene.PlayState.PauseScreen.MapScreen.ClearWaypointList();
            }
        }

        /// <summary>
        /// Attaches the objective to the first quest, adds it to the flat list, and sets the
        /// assigned index to 0 when nothing was assigned. QuestList must have at least one entry.
        /// </summary>
        public void AddQuestObjective(string ID, string Name, string Description)
        {
            CQuestObjective ObjectiveToAdd;

            ObjectiveToAdd = new CQuestObjective();
            ObjectiveToAdd.ID = ID;
            ObjectiveToAdd.Name = Name;
            ObjectiveToAdd.Description = Description;

            if(QuestList[0] != null)
            {
                QuestList[0].AddObjective(ObjectiveToAdd);
            }
            QuestObjectiveList.Add(ObjectiveToAdd);

            if(Globals.PlayerState.AssignedObjectiveNum == -1)
            {
                Globals.PlayerState.AssignedObjectiveNum = 0;
            }
        }

        /// <summary>
        /// Compares the argument against each objective's ID in the flat list; returns the first
        /// match or null.
        /// </summary>
        public CQuestObjective GetObjective(string QuestID)
        {
            for(int i = 0; i < QuestObjectiveList.Count; i++)
            {
                if(QuestObjectiveList[i].ID == QuestID) return QuestObjectiveList[i];
            }
            return null;
        }

        /// <summary>
        /// Marks an objective done in the flat list and in every quest that holds one with that ID,
        /// finishes any quest that becomes complete, announces it, and picks a new assignment when
        /// none remains.
        /// </summary>
        public void CompleteQuestObjective(string ID)
        {

            // v records whether the objective was still open, so completing it twice shows the
            // message only once.
            bool v = false;
            string objectiveName = "";

            // After the loop, index holds the matched position, or the last position when no ID
            // matched; FindNewObjective searches onward from it.
            int index = 0;
            CQuestObjective   Objective = null;
            for(int i = 0; i < QuestObjectiveList.Count; i++)
            {
                index = i;
                if(QuestObjectiveList[i].ID == ID)
                {
                    if(!QuestObjectiveList[i].Completed)
                    {
                        v = true;
                    }
                    objectiveName = QuestObjectiveList[i].Name;
                    QuestObjectiveList[i].Completed = true;
                    Objective = QuestObjectiveList[i];
                    // Completing the assigned objective drops the assignment and clears the
                    // waypoints, which leads to the search for a new one below.
                    if(AssignedObjectiveID == QuestObjectiveList[i].ID)
                    {
                        AssignedObjectiveID = "";
                        AssignedObjectiveName = "";
                        AssignedObjectiveNum = -1;
                        Globals.PlayerControllerBehavior.GameObject.Scene.PlayState.PauseScreen.MapScreen.ClearWaypointList();
                    }
                    break;
                }
            }

            CQuest      Quest = null;

            // The objective copies inside quests can be separate objects after Load, so they are
            // marked by ID too; each quest holding the ID is checked and may be removed by
            // CheckQusetCompletion.
            for(int i = 0; i < QuestList.Count; i++)
            {
                foreach(CQuestObjective Objective2 in QuestList[i].QuestObjectives)
                {
                    if(Objective2.ID == ID)
                    {
                        Objective2.Completed = true;

                        Quest = QuestList[i];
                        CheckQusetCompletion(QuestList[i]);
                        break;
                    }
                }
            }
            if(v)
            {
                ShowQuestMessage("Objective Completed!", objectiveName);
            }

            // Also runs when nothing was assigned before this call, not only when the completed
            // objective was the assigned one. Quest, the last quest found holding the objective,
            // is preferred for the next pick.
            if(AssignedObjectiveNum == -1)
            {
                FindNewObjective(index, Quest);
            }
        }

        /// <summary>
        /// Finishes a quest once all its objectives are completed, unless it is marked
        /// CompletedManually. A quest with no objectives counts as done.
        /// </summary>
        public void CheckQusetCompletion(CQuest Quest)
        {
            if(Quest.CompletedManually)
            {
                return;
            }

            bool IsQuestDone = true;

            foreach(CQuestObjective Objective in Quest.QuestObjectives)
            {
                if(Objective.Completed == false)
                {
                    IsQuestDone = false;
                    break;
                }
            }

            if(IsQuestDone)
            {
                // Empties the quest's own objective list from the front; the flat-list entries are
                // removed next by quest ID.
                while(Quest.QuestObjectives.Count > 0)
                {
                    CQuestObjective Objective = Quest.QuestObjectives[0];
                    Quest.QuestObjectives.Remove(Objective);
                }

                // Removing the flat-list entries through this method keeps the assigned index on
                // the same objective when earlier entries go.
                CompleteAllObjectivesOfQuest(Quest.QuestID);
                QuestList.Remove(Quest);

                // Records "Complete" on the decision added by the four-argument AddQuest; the
                // message shows after the quest is already gone from QuestList.
                SelectChoiceByID(Quest.QuestID, "Complete");

                ShowQuestMessage("Quest Complete!", Quest.QuestName);
            }
        }

        /// <summary>
        /// Finishes a quest whatever state its objectives are in: drops the quest and its
        /// objectives, records "Complete", and reassigns if the assigned objective belonged to it.
        /// Returns false only when the ID is unknown.
        /// </summary>
        public bool CompleteQuest(string QuestID)
        {
            int Index = 0;
            CQuest Quest = GetQuest(QuestID);
            if(Quest != null)
            {
                while(Quest.QuestObjectives.Count > 0)
                {
                    CQuestObjective Objective = Quest.QuestObjectives[0];
                    Quest.QuestObjectives.Remove(Objective);
                }

                QuestList.Remove(Quest);

                SelectChoiceByID(Quest.QuestID, "Complete");

                // The assignment is checked before the quest's objectives leave the flat list,
                // because removal shifts the positions _AssignedObjectiveNum refers to.
                if(QuestObjectiveList.Count > 0 && _AssignedObjectiveNum >= 0)
                {
                    if(QuestObjectiveList[_AssignedObjectiveNum] != null)
                    {
                        if(QuestObjectiveList[_AssignedObjectiveNum].QuestID == QuestID)
                        {
                            Index = AssignedObjectiveNum;
                            AssignedObjectiveID = "";
                            AssignedObjectiveName = "";
                            AssignedObjectiveNum = -1;
                            Globals.PlayerControllerBehavior.GameObject.Scene.PlayState.PauseScreen.MapScreen.ClearWaypointList();
                        }
                    }
                }

                CompleteAllObjectivesOfQuest(QuestID);

                // Index is the old position of the dropped assignment, or 0; FindNewObjective
                // starts its search after it in the shortened list.
                if(_AssignedObjectiveNum == -1)
                {
                    FindNewObjective(Index, null);
                }

                ShowQuestMessage("Quest Complete!", Quest.QuestName);

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Removes every flat-list objective with this QuestID while keeping _AssignedObjectiveNum
        /// on the same objective. Example: A(q1), B(q2), C(q1), D(q2) with D assigned at 3;
        /// removing q1 drops A (3 becomes 2), then C (2 becomes 1), leaving B, D with D still at 1.
        /// </summary>
        public void CompleteAllObjectivesOfQuest(string QuestID)
        {
            if(QuestObjectiveList.Count == 0)
            {
                return;
            }
            bool LastObjective = false;

            int i = 0;
            // The index advances only past kept entries, since RemoveAt shifts the next entry into
            // position i; the loop ends once i reaches the end of the list.
            while(!LastObjective)
            {
                CQuestObjective Objective;

                Objective = QuestObjectiveList[i];
                if(Objective.QuestID == QuestID)
                {
                    QuestObjectiveList.RemoveAt(i);

                    if(i < _AssignedObjectiveNum)
                        _AssignedObjectiveNum--;
                }
                else
                {
                    i++;
                }

                if(i >= QuestObjectiveList.Count)
                {
                    LastObjective = true;
                }
            }
        }

        /// <summary>
        /// Picks a new assigned objective. Unfinished objectives of ParentQuest that are still in
        /// the flat list come first, in that quest's order; otherwise it scans the flat list after
        /// ObjIndex, wrapping once, for the first one not completed. Does nothing when the flat
        /// list is empty.
        /// </summary>
        public void FindNewObjective(int ObjIndex, CQuest ParentQuest = null)
        {
            if(QuestObjectiveList.Count == 0) return;

            if(ParentQuest != null)
            {
                foreach(CQuestObjective Objective in ParentQuest.QuestObjectives)
                {
                    if(!Objective.Completed)
                    {
                        for(int i = 0; i < QuestObjectiveList.Count; i++)
                        {
                            if(Objective.ID == QuestObjectiveList[i].ID)
                            {
                                _AssignedObjectiveID = Objective.ID;
                                _AssignedObjectiveName = Objective.Name;
                                _AssignedObjectiveNum = i;
                                Globals.PlayerControllerBehavior.GameObject.Scene.PlayState.PauseScreen.MapScreen.ParseNewWayPointList(true);
                                return;
                            }
                        }
                    }
                }
            }

            // LastObjective marks that the scan has already wrapped to 0, so reaching the end a
            // second time stops the search.
            bool LastObjective = false;
            int num = ObjIndex + 1;
            if(num >= QuestObjectiveList.Count)
            {
                num = 0;
                LastObjective = true;
            }
            CQuestObjective qObj = QuestObjectiveList[num];
            // Example with four objectives and ObjIndex 1: it tries 2 and 3, wraps to 0, and runs
            // on to the end; if all are completed it stops with qObj completed and nothing is
            // assigned. When ObjIndex is the last position it starts at 0 already wrapped, so only
            // one pass is made.
            while(qObj.Completed)
            {
                num++;
                if(num >= QuestObjectiveList.Count)
                {
                    if(LastObjective)
                    {
                        break;
                    }
                    else
                    {
                        num = 0;
                        LastObjective = true;
                    }
                }
                qObj = QuestObjectiveList[num];
            }
            // Assigns only an open objective and asks the map screen to rebuild its waypoints; the
            // controller's scene must exist.
            if(!qObj.Completed)
            {
                _AssignedObjectiveID = qObj.ID;
                _AssignedObjectiveName = qObj.Name;
                _AssignedObjectiveNum = num;
                Globals.PlayerControllerBehavior.GameObject.Scene.PlayState.PauseScreen.MapScreen.ParseNewWayPointList(true);
            }
        }

        /// <summary>
        /// Drops every quest, every objective and the assignment; decisions, markers and the
        /// current quest text stay.
        /// </summary>
        public void CompleteAllQuests()
        {
            QuestObjectiveList.Clear();
            QuestList.Clear();
            AssignedObjectiveID = "";
            AssignedObjectiveName = "";
            AssignedObjectiveNum = -1;
            Globals.PlayerControllerBehavior.GameObject.Scene.PlayState.PauseScreen.MapScreen.ClearWaypointList();
        }

        /// <summary>
        /// Looks only in the flat list, so an unknown ID, including one removed with a finished
        /// quest, reads as not completed.
        /// </summary>
        public bool IsQuestObjectiveCompleted(string ID)
        {
            for(int i = 0; i < QuestObjectiveList.Count; i++)
            {
                if(QuestObjectiveList[i].ID == ID)
                {
                    return QuestObjectiveList[i].Completed;
                }
            }

            return false;
        }

        /// <summary>
        /// Num counts objectives across QuestList by quest, then by objective, which can differ
        /// from flat-list positions. Example: quests with 2 and 3 objectives; Num 3 is the second
        /// objective of the second quest. Null when Num is past the end.
        /// </summary>
        public CQuestObjective GetObjectiveByNum(int Num)
        {
            int i = 0;
            foreach(CQuest Quest in QuestList)
            {
                foreach(CQuestObjective Objective in Quest.QuestObjectives)
                {
                    if(i == Num)
                    {
                        return Objective;
                    }
                    i++;
                }
            }
            return null;
        }

        /// <summary>
        /// Selects by the same count GetObjectiveByNum uses, then converts to the objective's
        /// position in the flat list. If Num matches nothing, the ID and name keep their old
        /// values, and the index comes from the old ID, or stays Num when that ID isn't in the flat
        /// list.
        /// </summary>
        public void SetCurrentSelectedQuestObjective(int Num, string ID)
        {
            _AssignedObjectiveNum = Num;
            bool foundquest = false;

            bool v = false;
            int i = 0;
            foreach(CQuest Quest in QuestList)
            {
                foreach(CQuestObjective Objective in Quest.QuestObjectives)
                {
                    if(i == Num)
                    {
                        _AssignedObjectiveID = Objective.ID;
                        _AssignedObjectiveName = Objective.Name;
                        foundquest = true;
                        v = true;
                        break;
                    }
                    i++;
                }
                if(foundquest)
                {
                    break;
                }
            }

            for(int j = 0; j < QuestObjectiveList.Count; j++)
            {
                if(QuestObjectiveList[j].ID == _AssignedObjectiveID)
                {
                    _AssignedObjectiveNum = j;
                    break;
                }
            }

            if(v) Globals.PlayerControllerBehavior.GameObject.Scene.PlayState.PauseScreen.MapScreen.ParseNewWayPointList(true);

        }

        /// <summary>
        /// Assigns the objective with this ID; with duplicates the last match wins. An unknown ID
        /// leaves the assignment as it was and skips the waypoint rebuild.
        /// </summary>
        public void SetActiveQuestObjective(string ObjId)
        {
            bool v = false;

            for(int i = 0; i < QuestObjectiveList.Count; i++)
            {
                CQuestObjective qObjective = QuestObjectiveList[i];
                if(qObjective.ID == ObjId)
                {
                    _AssignedObjectiveID = qObjective.ID;
                    _AssignedObjectiveName = qObjective.Name;
                    _AssignedObjectiveNum = i;
                    v = true;
                }
            }

            if(v) Globals.PlayerControllerBehavior.GameObject.Scene.PlayState.PauseScreen.MapScreen.ParseNewWayPointList(true);
        }

        /// <summary>
        /// Sets the description on every copy with this ID, inside quests and in the flat list,
        /// since they can be separate objects. The message uses the name from the flat list and
        /// appears only when that list held a match.
        /// </summary>
        public void UpdateObjectiveDescription(string ObjId, string NewDesc)
        {
            string Name = "";
            bool v = false;
            foreach(CQuest Quest in QuestList)
            {
                foreach(CQuestObjective Objective in Quest.QuestObjectives)
                {
                    if(Objective.ID == ObjId)
                    {
                        Objective.Description = NewDesc;
                    }
                }
            }

            foreach(CQuestObjective Objective in QuestObjectiveList)
            {
                if(Objective.ID == ObjId)
                {
                    Objective.Description = NewDesc;
                    Name = Objective.Name;
                    v = true;
                }
            }
            if(v)
            {
                ShowQuestMessage("Objective Updated!", Name);
            }
        }

        /// <summary>
        /// Shows the text unchanged on the HUD when the current state is a play state with a HUD
        /// overlay.
        /// </summary>
        public void ShowQuestMessage(string message)
        {
            CPlayState      PlayState = (CPlayState)Globals.StateManager.State;
            if(PlayState != null) if(PlayState.HudOverlay != null) PlayState.HudOverlay.ShowQuestMessage(message);
        }

        /// <summary>
        /// Shows a title line followed by message2 wrapped greedily into lines of at most maxlength
        /// characters, trailing spaces included. Example with 31: "Recover the data core from the
        /// lower reactor" becomes "Recover the data core from the " and "lower reactor ".
        /// </summary>
        public void ShowQuestMessage(string message1, string message2, int maxlength = 31)
        {
            StringBuilder sb = new StringBuilder();
            CPlayState PlayState = (CPlayState)Globals.StateManager.State;
            if(PlayState != null)
            {
                if(PlayState.HudOverlay != null)
                {
                    string[] mes = message2.Split(' ');
                    string newmes = "";

                    foreach(string m in mes)
                    {
                        // The break is decided before a word is appended, so a word longer than
                        // maxlength still gets a line of its own, preceded by an empty line when
                        // it is the first word.
                        if((newmes + m).Length > maxlength)
                        {
                            sb.AppendLine(newmes); newmes = "";
                        }

                        newmes += string.Format("{0} ", m);
                    }

                    if(newmes.Length > 0)
                    {
                        sb.Append(newmes);
                    }

                    string mess = string.Format(message1 + Environment.NewLine + sb.ToString());

                    PlayState.HudOverlay.ShowQuestMessage(mess);
                }
            }
        }

        #endregion

        #region Codex

        /// <summary>
        /// Live list returned directly.
        /// </summary>
        public List<CCodexUnlock> CodexUnlockList
        {
            get
            {
                return _CodexUnlockList;
            }
        }

        /// <summary>
        /// Removes every codex unlock.
        /// </summary>
        public void LockAllCodices()
        {
            _CodexUnlockList.Clear();
        }

        /// <summary>
        /// The database list is an untyped ArrayList, so only CCodexEntry elements are unlocked;
        /// UnlockCodexEntry skips entries already unlocked.
        /// </summary>
        public void UnlockAllCodices()
        {
            ArrayList       CodexEntryList = Globals.CodexDatabase.CodexEntryList;

            for(int i = 0; i < CodexEntryList.Count; i++)
            {
                if(CodexEntryList[i] is Database.CCodexEntry)
                {
                    Database.CCodexEntry     CodexEntry = (Database.CCodexEntry)CodexEntryList[i];

                    UnlockCodexEntry(CodexEntry.ID);
                }
            }
        }

        /// <summary>
        /// Returns the existing unlock when present and otherwise adds one, so each ID appears
        /// once.
        /// </summary>
        public CCodexUnlock UnlockCodexEntry(string CodexEntryID)
        {
            CCodexUnlock        CodexUnlock;

            CodexUnlock = GetCodexUnlock(CodexEntryID);
            if(CodexUnlock != null)
            {
                return CodexUnlock;
            }

            CodexUnlock = new CCodexUnlock();
            CodexUnlock.CodexEntryID = CodexEntryID;
            _CodexUnlockList.Add(CodexUnlock);

            return CodexUnlock;
        }

        /// <summary>
        /// Linear search by exact ID; null when locked.
        /// </summary>
        public CCodexUnlock GetCodexUnlock(string CodexEntryID)
        {
            for(int i = 0; i < _CodexUnlockList.Count; i++)
            {
                if(_CodexUnlockList[i].CodexEntryID == CodexEntryID) return _CodexUnlockList[i];
            }
            return null;
        }

        #endregion

        #region Nano

        public List<CNanoUnlock> NanoUnlockList
        {
            get
            {
                return _NanoUnlockList;
            }
        }

        /// <summary>
        /// Does nothing when the ID is already present, keeping one entry per ID.
        /// </summary>
        public void AddNanoUnlock(string ItemEntryID)
        {
            for(int i = 0; i < _NanoUnlockList.Count; i++)
            {
                if(_NanoUnlockList[i].ItemEntryID == ItemEntryID)
                    return;
            }

            _NanoUnlockList.Add(new CNanoUnlock(ItemEntryID));
        }

        /// <summary>
        /// Linear search by exact ID; null when absent.
        /// </summary>
        public CNanoUnlock GetNanoUnlock(string ItemEntryID)
        {
            for(int i = 0; i < _NanoUnlockList.Count; i++)
            {
                if(_NanoUnlockList[i].ItemEntryID == ItemEntryID) return _NanoUnlockList[i];
            }
            return null;
        }

        #endregion

        #region Map

        /// <summary>
        /// Adds a marker, or moves an existing one with the same ID. On the map screen an existing
        /// marker is removed and re-added so it shows the new room and position. "Upgrade", "Save"
        /// and "Hacking" pick those types and any other string gives QuestObjective; the type is
        /// set only when the marker is created.
        /// </summary>
        public void AddMapMarker(string ID, string RoomSource, float X, float Y, string MarkerType = "Objective")
        {
            CPlayState      PlayState = Globals.StateManager.State as CPlayState;
            CMapMarker      Marker;

            Marker = GetMapMarker(ID);
            if(Marker == null)
            {
                Marker = new CMapMarker();
                Marker.ID = ID;
                Marker.RoomSource = RoomSource;
                Marker.Location = new Vector2(X, Y);

                if(MarkerType == "Upgrade")
                {
                    Marker.Type = CMapMarker.EType.Upgrade;
                }
                else if(MarkerType == "Save")
                {
                    Marker.Type = CMapMarker.EType.SavePoint;
                }
                else if(MarkerType == "Hacking")
                {
                    Marker.Type = CMapMarker.EType.HackPoint;
                }
                else
                {
                    Marker.Type = CMapMarker.EType.QuestObjective;
                }
                MapMarkerList.Add(Marker);
            }
            else
            {
                Marker.RoomSource = RoomSource;
                Marker.Location = new Vector2(X, Y);
                if(PlayState != null)
                {
                    PlayState.PauseScreen.MapScreen.DeleteMapMarker(Marker);
                }
            }

            // Without a play state the marker is only recorded in MapMarkerList and isn't shown on
            // a map screen.
            if(PlayState != null)
            {
                PlayState.PauseScreen.MapScreen.AddMapMarker(Marker);
            }
        }

        /// <summary>
        /// Acts only when the current state is a play state; the first marker with this ID is
        /// removed from the map screen.
        /// </summary>
        public void DeleteMapMarker(string ID)
        {
            CPlayState      PlayState = Globals.StateManager.State as CPlayState;

            if(PlayState != null)
            {
                for(int i = 0; i < MapMarkerList.Count; i++)
                {
                    if(MapMarkerList[i].ID == ID)
                    {
                        PlayState.PauseScreen.MapScreen.DeleteMapMarker(MapMarkerList[i]);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first marker with this ID, but only while the current state is a play state;
        /// otherwise null.
        /// </summary>
        public CPlayerState.CMapMarker GetMapMarker(string ID)
        {
            CPlayState      PlayState;

            PlayState = Globals.StateManager.State as CPlayState;

            if(PlayState != null)
            {
                for(int i = 0; i < MapMarkerList.Count; i++)
                {
                    if(MapMarkerList[i].ID == ID)
                    {
                        return MapMarkerList[i];
                    }
                }
            }

            return null;
        }

        #endregion

        #region Items

        public string ItemName
        {
            get
            {
                return _ItemName;
            }
        }

        public bool DisplayingItem
        {
            get
            {
                return _DisplayingItemPopup;
            }
        }

        /// <summary>
        /// Nano volume, clamped by the setter to the range 0 through the NanoVolumeMax stat.
        /// AddItem and Load write the field directly, and AddItem caps it by the RawNano entry's
        /// MaxStack instead.
        /// </summary>
        public float NanoVolume
        {
            get {
                return _NanoVolume;
            }
            set {
                _NanoVolume = value;
                if(_NanoVolume > NanoVolumeMax)
                    _NanoVolume = NanoVolumeMax;
                else if(_NanoVolume < 0.0f)
                    _NanoVolume = 0.0f;
            }
        }

        /// <summary>
        /// Current value of the NanoVolumeMax stat, skill modifiers included.
        /// </summary>
        public float NanoVolumeMax
        {
            get
            {
                return GetStat(EStat.NanoVolumeMax).Value;
            }
        }

        /// <summary>
        /// Live inventory lists.
        /// </summary>
        public List<CPlayerState.CItem> RegularItemList
        {
            get { return _RegularItemList; }
        }

        public List<CPlayerState.CItem> KeyItemList
        {
            get { return _KeyItemList; }
        }

        /// <summary>
        /// Adds 100 of two item IDs through AddItem, so stack limits and popups apply.
        /// </summary>
        public void AddItemsForPlaytesting()
        {
            AddItem("RawNano", 100);
            AddItem("UpgradeNode", 100);
        }

        /// <summary>
        /// Adds up to Count of an item and returns how many were actually added; 0 when the ID
        /// isn't in the item database or the stack is already full. "RawNano" isn't kept as an item
        /// and raises the nano volume instead. A popup names the item and the requested count.
        /// </summary>
        public int AddItem(string ItemEntryID, int Count, bool ShowPopup = true)
        {
            if(Globals.ItemDatabase.FindItemEntry(ItemEntryID) == null)
            {
                return 0;
            }

            CItem       Item = FindItemWithItemEntryID(ItemEntryID);

            // A full stack shows "FULL" and adds nothing. Item.ItemEntry is set whenever Item is
            // found, since AddItem and Load keep only items with entries.
            if(Item != null && Item.Count >= Item.ItemEntry.MaxStack)
            {
                string message = Globals.ItemDatabase.FindItemEntry(ItemEntryID).Name;
                SetItemPopup(message + " FULL");
                return 0;
            }
            else if(ItemEntryID == "RawNano" && _NanoVolume >= Globals.ItemDatabase.FindItemEntry(ItemEntryID).MaxStack)
            {
                // RawNano counts as full once the volume reaches the RawNano entry's MaxStack, not
                // the NanoVolumeMax stat.
                string message = Globals.ItemDatabase.FindItemEntry(ItemEntryID).Name;
                SetItemPopup(message + " FULL");
                return 0;
            }

            // The popup shows the requested Count, which can be more than is added once the cap
            // applies.
            if(ShowPopup == true)
            {
                string message = Globals.ItemDatabase.FindItemEntry(ItemEntryID).Name;

                string message2 = Count.ToString();
                SetItemPopup(message + " x" + message2);
            }

            if(ItemEntryID == "RawNano")
            {
                float       OldNanoVolume = _NanoVolume;

                // Example with MaxStack 100: a volume of 90 plus 25 is capped at 100 and 10 is
                // returned. The return value truncates the float difference.
                _NanoVolume = _NanoVolume + Count;
                if(_NanoVolume > Globals.ItemDatabase.FindItemEntry("RawNano").MaxStack)
                {
                    _NanoVolume = Globals.ItemDatabase.FindItemEntry("RawNano").MaxStack;
                }

                return (int)(_NanoVolume - OldNanoVolume);
            }
            else
            {
                int OldItemStackCount;

                if(Item != null)
                {
                    OldItemStackCount = Item.Count;
                    Item.Count += Count;

                    // Example with MaxStack 10: a stack of 7 given 5 goes to 12, is capped to 10,
                    // and 3 is returned.
                    if(Item.Count > Item.ItemEntry.MaxStack)
                    {
                        Item.Count = Item.ItemEntry.MaxStack;
                    }

                    return Item.Count - OldItemStackCount;
                }
                else
                {
                    CItemEntry      ItemEntry;

                    ItemEntry = Globals.ItemDatabase.FindItemEntry(ItemEntryID);

                    if(ItemEntry != null)
                    {
                        Item = new CItem();
                        Item.ItemEntryID = ItemEntryID;
                        Item.ItemEntry = ItemEntry;
                        Item.Icon = Globals.ResourceManager.LoadTexture2D(ItemEntry.IconSource);

                        OldItemStackCount = Item.Count;
                        Item.Count = Count;

                        if(Item.Count > ItemEntry.MaxStack)
                        {
                            Item.Count = ItemEntry.MaxStack;
                        }

                        // A new stack goes to the list chosen by KeyCode, and both lists are
                        // re-sorted so inventory order stays by entry ID.
                        if(ItemEntry.KeyCode == "")
                        {
                            _RegularItemList.Add(Item);
                        }
                        else
                            _KeyItemList.Add(Item);

                        SortItems();

                        return Item.Count - OldItemStackCount;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
        }

        /// <summary>
        /// Removes an item; if we remove ALL items of a stack, the item is removed from inventory.
        /// 
        /// Returns an int of the how many items were removed.
        /// This function will only remove as many items as the player has.
        /// </summary>
        public int RemoveItem(string ItemEntryID, int Count)
        {
            CItem       Item;

            Item = FindItemWithItemEntryID(ItemEntryID);

            if(Item != null)
            {
                // Subtracts first, then drops the stack if it reached 0 or below.
                Item.Count -= Count;

                if(Item.Count <= 0)
                {
                    if(Item.ItemEntry.KeyCode == "")
                    {
                        _RegularItemList.Remove(Item);
                    }
                    else
                        _KeyItemList.Remove(Item);

                    SortItems();
                    // Example: a stack of 3 asked to drop 5 goes to -2, is removed, and Count
                    // becomes 5 + (-2) = 3, the amount actually removed. While the stack stays
                    // above 0 the full requested Count is returned.
                    Count = Count + Item.Count;
                }

                return Count;
            }
            else
                return 0;
        }

        /// <summary>
        /// Returns a number equal to the stack count of a specific item.  If we don't have
        /// that item, then return 0.
        /// </summary>
        public int GetItemCount(string ItemEntryID)
        {
            CItem       Item;

            Item = FindItemWithItemEntryID(ItemEntryID);
            if(Item != null)
            {
                return Item.Count;
            }
            else
                return 0;
        }

        /// <summary>
        /// Searches regular items, then key items, by exact ID; the first match wins.
        /// </summary>
        public CItem FindItemWithItemEntryID(string ItemEntryID)
        {
            for(int i = 0; i < _RegularItemList.Count; i++)
            {
                if(_RegularItemList[i].ItemEntryID == ItemEntryID)
                {
                    return _RegularItemList[i];
                }
            }

            for(int i = 0; i < _KeyItemList.Count; i++)
            {
                if(_KeyItemList[i].ItemEntryID == ItemEntryID)
                {
                    return _KeyItemList[i];
                }
            }
            return null;
        }
        #endregion

        #region Item and Nano methods
        /// <summary>
        /// Will sort Inventory items based solely on what int ID they start with, or their ItemEntryID.
        /// ex) "1110Mines" will come before "1111Grenades"
        /// </summary>
        public void SortItems()
        {
            // Both lists are ordered by comparing ItemEntry.ID, so every item in them must have
            // its entry set.
            _RegularItemList.Sort(
                delegate(CPlayerState.CItem a, CPlayerState.CItem b)
                {
                    return a.ItemEntry.ID.CompareTo(b.ItemEntry.ID);
                });
            _KeyItemList.Sort(
                delegate(CPlayerState.CItem a, CPlayerState.CItem b)
                {
                    return a.ItemEntry.ID.CompareTo(b.ItemEntry.ID);
                });
        }

        /// <summary>
        /// Uses one item: it returns early when the item's use condition fails, runs the item's use
        /// script on the player object, then removes one. Nothing is removed when the player has
        /// none or the script can't be loaded.
        /// </summary>
        public void UseItem(string ItemEntryID)
        {
            CItem             Item;

            Item = FindItemWithItemEntryID(ItemEntryID);
            if(Item != null)
            {
                CItemEntry.UseConditions UseCondition;

                UseCondition = Item.ItemEntry.UseCondition;
                if(!CheckUseConditions(UseCondition))
                {
                    return;
                }

                C2Script        Script;

                Script = Globals.ResourceManager.LoadScript(Item.ItemEntry.OnUseScriptSource);
                if(Script != null)
                {
                    Script.GameObject = Globals.PlayerGameObject;
                    Script.ExecuteNow();

                    // Removal comes after the script runs, so the script still sees the item in
                    // the inventory.
                    Globals.PlayerState.RemoveItem(ItemEntryID, 1);
                }
            }
        }

        /// <summary>
        /// Breaks one batch of an item down into nano fluid. The highest NanoEfficiency skill the
        /// player has picks the multiplier; with none it is 1.
        /// </summary>
        public void ReduceItemToNanoFluid(string ItemEntryID)
        {
            CItemEntry itemEntry = Globals.ItemDatabase.FindItemEntry(ItemEntryID);
            if(itemEntry != null)
            {
                float modifier = 1.0f;
                if(Globals.PlayerState.GetSkillUnlock("NanoEfficiency5") != null)
                {
                    modifier = Globals.NanoEfficiency5;
                }
                else if(Globals.PlayerState.GetSkillUnlock("NanoEfficiency4") != null)
                {
                    modifier = Globals.NanoEfficiency4;
                }
                else if(Globals.PlayerState.GetSkillUnlock("NanoEfficiency3") != null)
                {
                    modifier = Globals.NanoEfficiency3;
                }
                else if(Globals.PlayerState.GetSkillUnlock("NanoEfficiency2") != null)
                {
                    modifier = Globals.NanoEfficiency2;
                }
                else if(Globals.PlayerState.GetSkillUnlock("NanoEfficiency1") != null)
                {
                    modifier = Globals.NanoEfficiency1;
                }

                // Asks for NanoGenCount items. RemoveItem returns fewer when the stack is smaller,
                // and the nano gained is scaled by that fraction.
                int count = RemoveItem(ItemEntryID, itemEntry.NanoGenCount);
                // Gain is count / NanoGenCount * NanoGenCost * 0.5 * modifier. Example:
                // NanoGenCount 4, cost 20, two items held, modifier 1 gives 2 / 4 * 20 * 0.5 = 5
                // nano. The setter clamps the result to NanoVolumeMax.
                NanoVolume = _NanoVolume + (((float)count / (float)itemEntry.NanoGenCount) * (float)itemEntry.NanoGenCost * 0.5f * modifier);
                // Rounded to two decimal places and stored through the setter.
                NanoVolume = (float)Math.Round(_NanoVolume, 2);

                if(NanoVolume > Globals.PlayerState.NanoVolumeMax)
                    NanoVolume = Globals.PlayerState.NanoVolumeMax;

                if(Globals.NanoReduce != null) Globals.NanoReduce.Play();
            }
        }

        /// <summary>
        /// Fabricates one batch of an item from nano fluid, charging by the share of the batch that
        /// fit in the inventory. The highest NanoEfficiency tier picks a cost multiplier, 1 without
        /// one.
        /// </summary>
        public void FabricateItemFromNanoFluid(string ItemEntryID)
        {
            CItemEntry itemEntry = Globals.ItemDatabase.FindItemEntry(ItemEntryID);
            if(itemEntry != null)
            {
                float modifier = 1.0f;
                if(Globals.PlayerState.GetSkillUnlock("NanoEfficiency5") != null)
                    modifier = Globals.NanoBreakdownReduction5;
                else if(Globals.PlayerState.GetSkillUnlock("NanoEfficiency4") != null)
                    modifier = Globals.NanoBreakdownReduction4;
                else if(Globals.PlayerState.GetSkillUnlock("NanoEfficiency3") != null)
                    modifier = Globals.NanoBreakdownReduction3;
                else if(Globals.PlayerState.GetSkillUnlock("NanoEfficiency2") != null)
                    modifier = Globals.NanoBreakdownReduction2;
                else if(Globals.PlayerState.GetSkillUnlock("NanoEfficiency1") != null)
                    modifier = Globals.NanoBreadownReduction1;

                // AddItem caps at MaxStack, shows its popup, and returns what was really added.
                int count = AddItem(ItemEntryID, itemEntry.NanoGenCount);
                // Cost is count / NanoGenCount * NanoGenCost * modifier. Example: NanoGenCount 5,
                // cost 20, a stack of 8 with MaxStack 10: only 2 fit, so 2 / 5 * 20 = 8 nano is
                // charged. The setter clamps the result at 0.
                NanoVolume = _NanoVolume - ((float)count / (float)itemEntry.NanoGenCount) * (float)itemEntry.NanoGenCost * modifier;
                NanoVolume = (float)Math.Round(_NanoVolume, 2);

                if(Globals.NanoFabricate != null) Globals.NanoFabricate.Play();
            }
        }

        /// <summary>
        /// Sends the text to the HUD item popup when a play state with a HUD overlay is active.
        /// </summary>
        public void SetItemPopup(string itemname, int timetodisplay = 5)
        {
            CPlayState      PlayState = (CPlayState)Globals.StateManager.State;
            if(PlayState != null) if(PlayState.HudOverlay != null) PlayState.HudOverlay.AddItemPopup(itemname);
        }

        public void CountDownItemPopup()
        {
            if(_DisplayingItemPopup)
            {
                if(Time - _InitialTime >= _TimeToDisplay)
                {
                }
                else
                {
                    return;
                }
            }
        }

        public void SetItemFullPopUp(string itemname, int timetodisplay = 5)
        {

        }

        /// <summary>
        /// Returns false when the condition is NotAtFullHealth and health equals the HealthMax
        /// value, or NotAtFullShield and the controller's shield equals the ShieldStrength value;
        /// any other condition passes. Both compares are exact float equality.
        /// </summary>
        public bool CheckUseConditions(CItemEntry.UseConditions UseCondition)
        {
            if(UseCondition == CItemEntry.UseConditions.NotAtFullHealth)
            {
                if(Globals.PlayerState.Health == Globals.PlayerState.GetStat(EStat.HealthMax).Value)
                    return false;
            }

            if(UseCondition == CItemEntry.UseConditions.NotAtFullShield)
            {
                if(Globals.PlayerControllerBehavior.ShieldHealth == Globals.PlayerState.GetStat(EStat.ShieldStrength).Value)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Counts elapsed seconds of play time.
        /// </summary>
        public void Update()
        {
            // Adds the frame's game time and counts at most one second per call. Example: 0.6 then
            // 0.6 gives 1.2, so Time goes up by 1 and 0.2 carries over.
            _TimeSecondAccumulator += (float)Globals.TimeManager.ElapsedGameTime.TotalSeconds;

            if(_TimeSecondAccumulator > 1.0f)
            {
                Time++;
                _TimeSecondAccumulator--;
            }
        }
        
        /// <summary>
        /// Converts CPlayerState.Time seconds a formatted string HH:MM:SS
        /// </summary>
        public string TimeString
        {
            get
            {
                uint    Seconds;
                uint    Hours;
                uint    Minutes;

                // Example: 3725 seconds gives 1 hour with 125 left, then 2 minutes and 5 seconds,
                // so "01:02:05". Hours past 99 print with more digits.
                Seconds = Time;
                Hours = Seconds / 3600;
                Seconds -= Hours * 3600;
                Minutes = Seconds / 60;
                Seconds -= Minutes * 60;

                string  Result;

                Result = Hours.ToString("00") + ":" + Minutes.ToString("00") + ":" + Seconds.ToString("00");
                return Result;
            }
        }

        public string ActiveSkillID
        {
            get
            {
                return _ActiveSkillID;
            }
            set
            {
                _ActiveSkillID = value;
            }
        }

        /// <summary>
        /// Shield mimic values are saved and loaded with the state; this class only stores them.
        /// </summary>
        public float ShieldMimicDamage
        {
            get
            {
                return _ShieldMimicDamage;
            }
            set
            {
                _ShieldMimicDamage = value;
            }
        }

        public EElementType ShieldMimicEType
        {
            get
            {
                return _ShieldMimicEType;
            }
            set
            {
                _ShieldMimicEType = value;
            }
        }

        /// <summary>
        /// Saved and restored with the state; "NA" after New.
        /// </summary>
        public string EquippedWeaponID
        {
            get
            {
                return _EquippedWeaponID;
            }
            set
            {
                _EquippedWeaponID = value;
            }
        }

        public bool LevelAim
        {
            get { return _LevelAim; }
            set { _LevelAim = value; }
        }

        /// <summary>
        /// Saved by Save, and restored by Load from either of two key spellings.
        /// </summary>
        public float GlobalPostBrightness
        {
            get
            {
                return _GlobalPostBrightness;
            }
            set
            {
                _GlobalPostBrightness = value;
            }
        }

        public bool ReadSkillTutorial
        {
            get
            {
                return _ReadSkillTutorial;
            }
            set
            {
                _ReadSkillTutorial = true;
            }
        }
        #endregion

        #region Skill

        /// <summary>
        /// Removes every skill and recomputes stats, so all modifiers return to 0.
        /// </summary>
        public void LockAllSkills()
        {
            _SkillUnlockList.Clear();

            EvaluateStatModifiers();

            Globals.Console.Print("Wellalor Locked All Skills", Color.Cyan);
        }

        /// <summary>
        /// Adds a skill, recomputes stats, has the equipped weapon re-read skill unlocks, and may
        /// make the skill active.
        /// </summary>
        public CSkillUnlock UnlockSkill(string SkillID)
        {
            // Debug.Assert runs only in debug builds. Callers must not unlock a skill twice, since
            // each entry adds its modifier in EvaluateStatModifiers.
            Debug.Assert(GetSkillUnlock(SkillID) == null);

            CSkillUnlock        SkillUnlock;

            SkillUnlock = new CSkillUnlock();
            SkillUnlock.SkillID = SkillID;
            _SkillUnlockList.Add(SkillUnlock);

            // Stats are recomputed before the equipped weapon re-reads the skill unlocks.
            EvaluateStatModifiers();

            // Re-evaluate skill unlocks for the currently equipped weapon.  It may need to make
            // a modification to its own stats.
            if(Globals.PlayerControllerBehavior.EquippedWeapon != null)
            {
                Globals.PlayerControllerBehavior.EquippedWeapon.EvaluatePlayerSkillUnlocks();
            }

            Globals.Console.Print("Wellalor Unlocked Skill: " + SkillID, Color.Cyan);

            // Only when no active skill is set and the skill is one of four IDs is it enabled in
            // the skill overlay, with the tutorial flag cleared.
            if(Globals.PlayerControllerBehavior.ActiveSkillID == "NA")
            {
                if(SkillID == "Dash1" || SkillID == "Stealth1" || SkillID == "CompanionCore" || SkillID == "ParasiteCore")
                {
                    Globals.PlayerGameObject.Scene.PlayState.SkillOverlay.EnableSkill(SkillUnlock);

                    _ReadSkillTutorial = false;
                }
            }

            return SkillUnlock;
        }

        /// <summary>
        /// Removes a skill and undoes its effect by recomputing all stats; the skill must be
        /// unlocked.
        /// </summary>
        public void LockSkill(string SkillID)
        {
            CSkillUnlock            Unlock;

            Unlock = GetSkillUnlock(SkillID);
            // Debug-only check; in other builds an unknown ID leaves Unlock null, and removing
            // null from the list changes nothing.
            Debug.Assert(Unlock != null);

            _SkillUnlockList.Remove(Unlock);

            EvaluateStatModifiers();

            // Re-evaluate skill unlocks for the currently equipped weapon
            if(Globals.PlayerControllerBehavior.EquippedWeapon != null)
            {
                Globals.PlayerControllerBehavior.EquippedWeapon.EvaluatePlayerSkillUnlocks();
            }

            Globals.Console.Print("Wellalor Locked Skill: " + SkillID, Color.Cyan);
        }

        /// <summary>
        /// Rebuilds every stat's modifiers from scratch: zero them all, then add each unlocked
        /// skill's offset and percent to the stat it names. Example: two skills on one stat, +10
        /// offset with +5%, and +15%, give offset 10 and percent 20; base 100 then reads 110 * 1.2
        /// = 132.
        /// </summary>
        public void EvaluateStatModifiers()
        {
            for(int i = 0; i < _StatArray.Length; i++)
            {
                CStat       Stat;

                Stat = _StatArray[i];
                Stat.ModifierOffset = 0.0f;
                Stat.ModifierPercent = 0.0f;
            }

            for(int i = 0; i < _SkillUnlockList.Count; i++)
            {
                CSkillUnlock        SkillUnlock;
                CSkillEntry         SkillEntry;
                int             StatIndex;

                SkillUnlock = _SkillUnlockList[i];
                // Every unlocked skill must exist in the skill database, since its entry's fields
                // are read directly.
                SkillEntry = Globals.SkillDatabase.FindSkillEntry(SkillUnlock.SkillID);
                StatIndex = (int)SkillEntry.ModifyStat;

                // A ModifyStat value past the end of the table is ignored, so such skills add
                // nothing to any stat.
                if(StatIndex < _StatArray.Length)
                {
                    CStat       Stat;

                    Stat = _StatArray[(int)SkillEntry.ModifyStat];
                    Stat.ModifierOffset += SkillEntry.ModifyOffset;
                    Stat.ModifierPercent += SkillEntry.ModifyPercent;
                }
            }
        }

        /// <summary>
        /// Linear search by exact SkillID; null when locked. The nano conversion methods call it to
        /// find the efficiency tier.
        /// </summary>
        public CSkillUnlock GetSkillUnlock(string SkillID)
        {
            for(int i = 0; i < _SkillUnlockList.Count; i++)
            {
                if(_SkillUnlockList[i].SkillID == SkillID)
                {
                    return _SkillUnlockList[i];
                }
            }

            return null;
        }
        #endregion
    }
}
