/*
 * Runs a timed hacking minigame that opens a locked door, a mod console or another hackable
 * object, plus the small result dialog shown afterwards. The caller picks a target with
 * SetTargetDoor or one of the SetTargetConsole overloads, calls GenerateNewRandomSet to lay out
 * the nodes and timer, then calls Update and Draw each frame. Update moves through three states: a
 * prompt screen (use a key, start the hack, or cancel), the minigame (a scanner bar sweeps over 20
 * node slots while digit columns refresh, and pressing action over a clear node succeeds), and the
 * CConsoleMenu dialog. A miss or timeout calls Fail, which spawns guards at EnemySpawn points and
 * spends a hack attempt. _NodesOnOffList is shared by layout, hit testing, digit grouping and
 * drawing, and ReadyToClose is raised once the interaction is over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Wellalor.Game.Behavior;
using Wellalor.Graphics;
using Wellalor.Game;
using System.IO;
using Wellalor.Manager;

namespace Wellalor.Interface.Hacking
{
    public class CHackingInterface
    {
        Texture2D _InterfaceBevel;
        Texture2D _HackingClearNode;
        Texture2D _HackingLockedNode;
        /// <summary>
        /// Scanner bar sprite; its width sets the bounce limits and the centre point used for hit
        /// testing.
        /// </summary>
        Texture2D _PositionMarker;

        Texture2D _MessageBox;
        Texture2D _UseKeyMessage;
        Texture2D _HackMessage;
        Texture2D _KeyRequiredMessage;
        Texture2D _HackBackground;

        Vector2 _BevelLoc;
        Vector2 _CurrentPosition;
        /// <summary>
        /// Only X is used: the number of pixels the scanner moves per Update call, with its sign
        /// giving the direction.
        /// </summary>
        Vector2 _CurrentDirection;

        Vector2 _BGLoc;
        /// <summary>
        /// Left edge of the row of node slots: the bevel's X plus XOffset, at the bevel's top.
        /// </summary>
        Vector2 _NodeLocation;

        /// <summary>
        /// One entry per node slot; true marks a clear node that counts as a hit. Its length of 20
        /// drives every slot loop and matches the column count of NumberMatrix.
        /// </summary>
        bool[] _NodesOnOffList;

        /// <summary>
        /// Horizontal inset of the node row inside the bevel.
        /// </summary>
        float XOffset = 8;
        /// <summary>
        /// Vertical offset of the first digit row below the node row.
        /// </summary>
        float YOffset = 26;

        /// <summary>
        /// After GenerateNewRandomSet this holds the number of runs of equal on/off values across
        /// the slots, not the number of clear nodes, and it sizes the second dimension of
        /// NodeStringArray.
        /// </summary>
        int NumNodes = 0;
        /// <summary>
        /// Rows of digits shown under the nodes; GenerateRandomNumColumn makes 12 digits per column
        /// but only the first NumRows are read.
        /// </summary>
        int NumRows = 9;
        /// <summary>
        /// One digit column per node slot, indexed [slot][row].
        /// </summary>
        int[][] NumberMatrix = new int[20][];
        string[] NumberRows = new string[9];
        /// <summary>
        /// Digit text indexed [row, run]: each entry joins the digits of every slot in one run of
        /// equal on/off values.
        /// </summary>
        string[,] NodeStringArray;

        /// <summary>
        /// Counts down to the next digit refresh; when it reaches zero it is reloaded from
        /// HackingTime.
        /// </summary>
        float HackingTimer = 0;
        float HackingTime = 1;
        int HackingDifficulty = 0;

        /// <summary>
        /// Base time limit in seconds, before the difficulty and skill adjustments in SetTimer.
        /// </summary>
        float TimeLimit = 10.0f;
        /// <summary>
        /// Seconds left in the minigame; counts down in Update and is shown on screen.
        /// </summary>
        float Timer = 0;

        bool fail = false;

        /// <summary>
        /// Raised here on cancel, key use, timeout, or a failure that leaves attempts, and by
        /// CConsoleMenu after a selection. Nothing in this class sets it back to false after
        /// construction.
        /// </summary>
        public bool ReadyToClose
        {
            set
            {
                _ReadyToClose = value;
            }
            get
            {
                return _ReadyToClose;
            }
        }

        bool _ReadyToClose;
        bool _PlayerHasKey;
        /// <summary>
        /// Enables the hack button on the prompt. For doors it follows the door's Hackable flag;
        /// for consoles it is always true.
        /// </summary>
        bool _DoorIsHackable;
        /// <summary>
        /// True while the prompt screen is shown; starting the hack clears it and hands Update to
        /// the minigame.
        /// </summary>
        bool _ShowingMessage;
        /// <summary>
        /// Width in pixels of one node slot, taken from the clear node texture so drawing and hit
        /// testing use the same stride.
        /// </summary>
        int _NodeSize;

        /// <summary>
        /// Guards still to spawn on failure; also shown as the Security Level on the prompt.
        /// </summary>
        int _NumberOfGuards;
        /// <summary>
        /// Prefab name opened under the Prefabs folder when guards spawn.
        /// </summary>
        string _GuardType;

        Random rand;

        /// <summary>
        /// Result dialog; a new instance replaces it on success, while the lockout message reuses
        /// the current one.
        /// </summary>
        CConsoleMenu _ConsoleMenu;

        /// <summary>
        /// Target objects; methods check them in differing orders and act on the first one that is
        /// non-null.
        /// </summary>
        BEDoor _TargetDoor;
        BEModConsole _TargetConsole;
        BEHackable _TargetHackable;

        string MiscInfo = "";

        public CHackingInterface()
        {
            _HackBackground = Globals.ResourceManager.LoadTexture2D("Textures\\Hacking\\new_hacking_bg_small");
            _InterfaceBevel = Globals.ResourceManager.LoadTexture2D("Textures\\Hacking\\new_hacking_bevel_small");
            _HackingClearNode = Globals.ResourceManager.LoadTexture2D("Textures\\Hacking\\new_hacking_clear_node_small2");
            _HackingLockedNode = Globals.ResourceManager.LoadTexture2D("Textures\\Hacking\\new_hacking_locked_node");
            _PositionMarker = Globals.ResourceManager.LoadTexture2D("Textures\\Hacking\\new_scan_bar_small");
            _KeyRequiredMessage = Globals.ResourceManager.LoadTexture2D("Textures\\Hacking\\KeyRequiredMessage");

            

            //nodesonfflist
            _NodesOnOffList = new bool[20];

            //rand
            rand = new Random();

            // Centres the bevel on screen. For example, a 1280-wide screen and a 600-wide bevel
            // give X = 640 - 300 = 340.
            _BevelLoc = new Vector2(Globals.ScreenResolution.X / 2 - _InterfaceBevel.Width / 2, Globals.ScreenResolution.Y / 2 - _InterfaceBevel.Height / 2);
            _NodeLocation = new Vector2(_BevelLoc.X + XOffset, _BevelLoc.Y);
            _BGLoc = new Vector2(Globals.ScreenResolution.X / 2 - _HackBackground.Width/2, Globals.ScreenResolution.Y / 2 - _HackBackground.Height / 2);
            // The scanner starts centred horizontally, 4 pixels above the vertical centre.
            _CurrentPosition = new Vector2(Globals.ScreenResolution.X / 2 - _PositionMarker.Width / 2, Globals.ScreenResolution.Y / 2 - _PositionMarker.Height / 2 - 4);

            _ReadyToClose = false;
            // Node slots are as wide as the clear node texture.
            _NodeSize = _HackingClearNode.Width;
            
            // The interface always opens on the prompt screen.
            _ShowingMessage = true;

            _ConsoleMenu = new CConsoleMenu();
        }

        /// <summary>
        /// A null text is replaced by an empty string so Draw always has a string to draw.
        /// </summary>
        public void SetMiscInfo(string MiscText)
        {
            MiscInfo = MiscText;
            if (MiscInfo == null)
                MiscInfo = "";
        }


        /// <summary>
        /// False until the first digit build; after that GenerateNumberMatrix switches to its
        /// refresh branch.
        /// </summary>
        bool GeneratedColums = false;
        public void GenerateNewRandomSet(int difficulty, int numOfGaurds, string guardType)
        {
            HackingDifficulty = difficulty;

            // Clear node count rises with hacking skill and falls with difficulty. For example,
            // difficulty 5 with skill 2 gives 11 - 3 = 8, and the loop below runs numNodes + 1
            // times, so it places 9 clear nodes.
            int numNodes = 11 - (difficulty - (int)Wellalor.Globals.PlayerState.GetStat(Wellalor.Game.EStat.HackingSkill).Value);

            // Each iteration keeps drawing random slots until it finds one still off, so every
            // placement adds a distinct clear node. The list is not cleared first, so nodes from
            // an earlier call stay on.
            for (int i = 0; i <= numNodes; i++)
            {
                bool isPlaced = false;
                while (!isPlaced)
                {
                    int index = rand.Next(20);
                    if (_NodesOnOffList[index] == false)
                    {
                        _NodesOnOffList[index] = true;
                        isPlaced = true;
                    }
                }
            }

            // Scanner speed equals the difficulty in pixels per Update call, moving right at
            // first; difficulty 0 leaves the scanner still.
            _CurrentDirection = new Vector2(difficulty, 0);
            // Digits refresh every 0.05 seconds while the minigame runs.
            HackingTime = 0.05f;
            _NumberOfGuards = numOfGaurds;
            _GuardType = guardType;

            NumNodes = numNodes;

            // Counts value changes between neighbouring slots; the run count is changes + 1. For
            // example, F F T T F T has 3 changes, which gives 4 runs.
            bool temp =  _NodesOnOffList[0];
            int tempCount = 0;
            
            for (int i = 0; i < _NodesOnOffList.Length; i++)
            {
                if (_NodesOnOffList[i] != temp)
                {
                    tempCount++;
                }

                temp = _NodesOnOffList[i];
            }

            NumNodes = (tempCount+1);


            // One string for each digit row and each run; GenerateNumberMatrix fills it and Draw
            // reads it.
            NodeStringArray = new string[NumRows, NumNodes];

            // Called after HackingDifficulty is set, because SetTimer reads it.
            SetTimer();
        }

        /// <summary>
        /// Timer = TimeLimit - (difficulty - 1), raised to at least 1, plus a bonus for the highest
        /// Hacking unlock only, because the checks run from 5 down as an else-if chain. For
        /// example, difficulty 4 with Hacking2 and Hacking3 unlocked gives 7 + 3 = 10; difficulty
        /// 12 gives -1, which is clamped to 1, plus any bonus.
        /// </summary>
        public float SetTimer()
        {
            Timer = TimeLimit;

            Timer -= (HackingDifficulty-1);

            if (Timer < 1f)
                Timer = 1f;

            //if not null
            if (Wellalor.Globals.PlayerState.GetSkillUnlock("Hacking5") != null)
                Timer += 5;
            else
            if (Wellalor.Globals.PlayerState.GetSkillUnlock("Hacking4") != null)
                Timer += 4;
            else
            if (Wellalor.Globals.PlayerState.GetSkillUnlock("Hacking3") != null)
                Timer += 3;
            else
            if (Wellalor.Globals.PlayerState.GetSkillUnlock("Hacking2") != null)
                Timer += 2;
            else
            if (Wellalor.Globals.PlayerState.GetSkillUnlock("Hacking1") != null)
                Timer += 1;

            return Timer;
        }

        //helper functions
        public int[] GenerateRandomNumColumn()
        {
            // Twelve random digits from 0 to 9, since the upper bound of Next is exclusive.
            int[] numArray = new int[12];

            for (int i = 0; i < 12; i++)
            {
                numArray[i] = rand.Next(10);
            }

            return numArray;

        }

        /// <summary>
        /// Regenerates every digit column and groups each row's digits into one string per run of
        /// equal on/off slots. It needs NumNodes and NodeStringArray from GenerateNewRandomSet, and
        /// Update calls it at each refresh.
        /// </summary>
        public void GenerateNumberMatrix()
        {
            if (!GeneratedColums)
            {
                // Every slot gets a fresh column on each call.
                for (int i = 0; i < _NodesOnOffList.Length; i++)
                {
                    int[] tempArray = GenerateRandomNumColumn();
                    NumberMatrix[i] = tempArray;
                }


                // temp tracks the on/off value of the run being built, tempString its text, and
                // nodePlace its run index.
                bool temp = _NodesOnOffList[0];
                string tempString = "";
                int nodePlace = 0;

                for (int q = 0; q < NumRows;q++ )
                {
                    for (int i = 0; i < _NodesOnOffList.Length; i++)
                    {


                        // A change of value closes the current run: its text is stored and a new
                        // run starts with this slot's digit. For example, digits 3, 7, 5 over
                        // slots F, F, T give "3 7 " for run 0 and "5 " for run 1.
                        if (_NodesOnOffList[i] != temp)
                        {

                            NodeStringArray[q, nodePlace] = tempString;
                            temp = _NodesOnOffList[i];
                            nodePlace++;


                            // Clamps the run index so it stays inside the array sized by NumNodes.
                            if (nodePlace >= NumNodes)
                                nodePlace = NumNodes - 1;
                            tempString = "";

                            tempString += NumberMatrix[i][q];
                            tempString += " ";
                        }
                        else
                        {
                            tempString += NumberMatrix[i][q];
                            tempString += " ";
                        }
                    }

                    // The last run has no change after it, so it is stored once the slot loop
                    // ends.
                    NodeStringArray[q, nodePlace] = tempString;

                    // Resets the grouping state so each row starts again from slot 0.
                    nodePlace = 0;
                    temp = _NodesOnOffList[0];
                    tempString = "";
                }

                GeneratedColums = true;
            }
            else
            {
                // Refresh branch: new digits are made for every slot, but only runs of off slots
                // are written back.
                for (int i = 0; i < _NodesOnOffList.Length; i++)
                {
                    int[] tempArray = GenerateRandomNumColumn();
                    NumberMatrix[i] = tempArray;
                }


                bool temp = _NodesOnOffList[0];
                string tempString = "";
                int nodePlace = 0;

                for (int q = 0; q < NumRows; q++)
                {
                    for (int i = 0; i < _NodesOnOffList.Length; i++)
                    {


                        if (_NodesOnOffList[i] != temp)
                        {
                            // temp still holds the value of the run being closed. Only off runs
                            // are rewritten, so runs over clear nodes keep the digits from the
                            // first build and stay still while the rest keep changing.
                            if (temp == false)
                            {
                                NodeStringArray[q, nodePlace] = tempString;
                            }
                            temp = _NodesOnOffList[i];
                            nodePlace++;


                            if (nodePlace >= NumNodes)
                                nodePlace = NumNodes - 1;
                            tempString = "";

                            tempString += NumberMatrix[i][q];
                            tempString += " ";
                        }
                        else
                        {
                            tempString += NumberMatrix[i][q];
                            tempString += " ";
                        }
                    }
                    // The final run is written only if it is an off run, by the same rule.
                    if (temp == false)
                    {
                        NodeStringArray[q, nodePlace] = tempString;
                    }
                    nodePlace = 0;
                    temp = _NodesOnOffList[0];
                    tempString = "";
                }
            }

        }
        
        /// <summary>
        /// Each flag is set here only when its condition holds.
        /// </summary>
        public void SetTargetDoor(BEDoor target)
        {
            _TargetDoor = target;
            if (_TargetDoor.Hackable)
                _DoorIsHackable = true;
            // The player holds at least one item matching the door's KeyCode.
            if (Globals.PlayerState.GetItemCount(_TargetDoor.KeyCode) > 0)
                _PlayerHasKey = true;
        }

        /// <summary>
        /// Mod consoles can always be hacked and can never be opened with a key.
        /// </summary>
        public void SetTargetConsole(BEModConsole target)
        {
            _TargetConsole = target;
            _DoorIsHackable = true;
            _PlayerHasKey = false;
        }

        /// <summary>
        /// Same settings for a generic hackable target as for a mod console.
        /// </summary>
        public void SetTargetConsole(BEHackable target)
        {
            _TargetHackable = target;
            _DoorIsHackable = true;
            _PlayerHasKey = false;
        }

        /// <summary>
        /// Failure handling: plays sounds, spawns guards near the target, spends one hack attempt,
        /// then either shows the lockout dialog or marks the interface ready to close.
        /// </summary>
        public void Fail()
        {

            if (Globals.HackingFailure != null)
                Globals.HackingFailure.Play();
            if (Globals.HackingBackgroundSFX != null)
                Globals.HackingBackgroundSFX.Stop();

            List<CGameObject> enemySpawns = new List<CGameObject>();
            // Holder whose Scene hosts the spawned guards; it is replaced below by the target's
            // GameObject when a target is set.
            CGameObject usedScene = new CGameObject(Globals.PlayerGameObject.Scene);

            if (_TargetDoor != null)
            {
                usedScene = _TargetDoor.GameObject;
                // Collects every object named EnemySpawn in the target's scene as a possible guard
                // position.
                foreach (CGameObject gameObject in _TargetDoor.GameObject.Scene.GameObjectList)
                {
                    if (gameObject.Name == "EnemySpawn")
                        enemySpawns.Add(gameObject);
                }
            }
            else if (_TargetConsole != null)
            {
                usedScene = _TargetConsole.GameObject;
                foreach (CGameObject gameObject in _TargetConsole.GameObject.Scene.GameObjectList)
                {
                    if (gameObject.Name == "EnemySpawn")
                        enemySpawns.Add(gameObject);
                }
            }
            else if (_TargetHackable != null)
            {
                usedScene = _TargetHackable.GameObject;
                foreach (CGameObject gameObject in _TargetHackable.GameObject.Scene.GameObjectList)
                {
                    if (gameObject.Name == "EnemySpawn")
                        enemySpawns.Add(gameObject);
                }
            }


            // The guard prefab is opened once and reused for every guard; spawning is skipped when
            // the stream is null.
            Stream stream = Globals.FileManager.OpenFile("Prefabs\\" + _GuardType + ".prefab");
            if (stream != null)
            {
                // The target's remaining spawn allowance; 0 when there is no target, which stops
                // the loop at once.
                int limit = CheckSpawnLimit();

                // Stops when the guards are used up, the spawn points run out, or the allowance
                // reaches zero. For example, 3 guards with 2 spawn points and an allowance of 5
                // spawn 2 guards.
                while (_NumberOfGuards > 0 && enemySpawns.Count > 0 && limit > 0)
                {
                    // Spawn Guards
                    int rngSpawn = rand.Next(enemySpawns.Count);
                    CGameObject spawnedEnemy = new CGameObject(usedScene.Scene);

                    // Rewinds the stream because each Load reads it from the current position.
                    stream.Position = 0;
                    spawnedEnemy.Load(stream, null);
                    spawnedEnemy.Location = enemySpawns[rngSpawn].Location;
                    spawnedEnemy.Start();
                    // Removing the used point means no two guards share a spawn point within one
                    // failure.
                    enemySpawns.Remove(enemySpawns[rngSpawn]);
                    // Lowers the target's stored allowance, so later failures spawn fewer guards.
                    limit = UpdateSpawnLimit();
                    _NumberOfGuards--;
                }
                stream.Close();
            }

            // -1 means no counted attempt was spent. Targets whose limit is already 0 or negative
            // skip the decrement and end up here.
            int hackingLimit = -1;

            if (_TargetConsole != null && _TargetConsole.HackAttemptLimit > 0)
            {
                _TargetConsole.HackAttemptLimit -= 1;
                hackingLimit = _TargetConsole.HackAttemptLimit;
            }
            else if (_TargetDoor != null && _TargetDoor.HackAttemptLimit > 0)
            {
                _TargetDoor.HackAttemptLimit -= 1;
                hackingLimit = _TargetDoor.HackAttemptLimit;
            }
            else if (_TargetHackable != null && _TargetHackable.HackAttemptLimit > 0)
            {
                _TargetHackable.HackAttemptLimit -= 1;
                hackingLimit = _TargetHackable.HackAttemptLimit;
            }

            // When this failure used the last attempt, the lockout dialog opens and takes over
            // Update until a selection closes the interface. Otherwise the interface closes at
            // once.
            if (hackingLimit == 0)
            {
                _ConsoleMenu.OpenLockoutMessage(_BevelLoc, this);
            }
            else
            {
                ReadyToClose = true;
            }


            // A generic hackable target is told of the failure after the guards and attempts are
            // handled.
            if (_TargetHackable != null)
            {
                _TargetHackable.FailHack();
                
            }
            

        }

        /// <summary>
        /// Lowers and returns the spawn allowance of the first target found, in the order console,
        /// door, hackable; returns 0 with no target so the spawn loop ends.
        /// </summary>
        public int UpdateSpawnLimit()
        {
            if (_TargetConsole != null)
            {
                _TargetConsole.EnemySpawnLimit -= 1;
                return _TargetConsole.EnemySpawnLimit;
            }
            else if (_TargetDoor != null)
            {
                _TargetDoor.EnemySpawnLimit -= 1;
                return _TargetDoor.EnemySpawnLimit;
            }
            else if (_TargetHackable != null)
            {
                _TargetHackable.EnemySpawnLimit -= 1;
                return _TargetHackable.EnemySpawnLimit;
            }
            return 0;
        }

        /// <summary>
        /// Reads the same allowance without changing it, in the same target order.
        /// </summary>
        public int CheckSpawnLimit()
        {
            if (_TargetConsole != null)
            {
                return _TargetConsole.EnemySpawnLimit;
            }
            else if (_TargetDoor != null)
            {
                return _TargetDoor.EnemySpawnLimit;
            }
            else if (_TargetHackable != null)
            {
                return _TargetHackable.EnemySpawnLimit;
            }
            return 0;
        }

        /// <summary>
        /// Routes input to the prompt screen, the result dialog or the minigame, checked in that
        /// order.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (_ShowingMessage)
            {
                // Key path: jump with a key unlocks the door, uses one key, asks the door's scene
                // to move to the connected room and closes. Only SetTargetDoor sets _PlayerHasKey,
                // so _TargetDoor is set here.
                if (Wellalor.Globals.ControlManager.GetInputPressed(CControlManager.EInput.ButtonJump) && _PlayerHasKey)
                {
                    _TargetDoor.DoorLocked = false;
                    Wellalor.Globals.PlayerState.RemoveItem(_TargetDoor.KeyCode, 1);
                    _TargetDoor.GameObject.Scene.SetNextRoom(_TargetDoor.ConnectedRoom, _TargetDoor.ConnectedSpawnPoint, Vector2.Zero, Vector2.Zero, false);
                    _ReadyToClose = true;
                    
                }
                // Starts the minigame only if the target can be hacked.
                if (Wellalor.Globals.ControlManager.GetInputPressed(CControlManager.EInput.ButtonWeaponSwitch) && _DoorIsHackable)
                {
                    _ShowingMessage = false;
                    
                    if (Wellalor.Globals.HackingStart != null)
                        Wellalor.Globals.HackingStart.Play();
                    if (Wellalor.Globals.HackingBackgroundSFX != null)
                        Wellalor.Globals.HackingBackgroundSFX.Play();
                }

                // Cancelling closes the interface without spending an attempt.
                if (Wellalor.Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuBack))
                {
                    _ReadyToClose = true;
                    if (Wellalor.Globals.HackingCancel != null)
                        Wellalor.Globals.HackingCancel.Play();
                }
            }
            else if (_ConsoleMenu.Showing == true)
            {
                // While the dialog shows, the minigame is paused and only the dialog gets input.
                _ConsoleMenu.Update(gameTime);
            }
            else
            {
                //Gen New Rand
                if (HackingTimer <= 0)
                {
                    // HackingTimer starts at 0, so the digits are built on the first minigame
                    // frame and then every HackingTime seconds.
                    HackingTimer = HackingTime;
                    GenerateNumberMatrix();
                }
                else
                {
                    HackingTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                }


                if (Timer > 0)
                {
                    // Counts down by real elapsed seconds.
                    Timer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                }
                else if (Timer <= 0)
                {
                    // On timeout the timer is clamped for display and Fail runs; returning skips
                    // movement and input for this frame.
                    Timer = 0;

                    Fail();

                    return;
                }

                // Movement is per Update call and is not scaled by elapsed time.
                _CurrentPosition += _CurrentDirection;

                // The right limit is checked only while moving right, so the direction flips once
                // instead of every frame while past the limit. The flip happens when the marker's
                // right edge reaches 10 pixels past the bevel's width from the node row's left
                // edge.
                if(_CurrentDirection.X > 0)
                if (_CurrentPosition.X + _PositionMarker.Width >= _NodeLocation.X + _InterfaceBevel.Width + 10)
                    _CurrentDirection.X = -_CurrentDirection.X;

                // The left limit flips when the marker's centre reaches the node row's left edge.
                if (_CurrentDirection.X < 0)
                if (_CurrentPosition.X + _PositionMarker.Width * 0.5f <= _NodeLocation.X)
                    _CurrentDirection.X = -_CurrentDirection.X;

                if (Wellalor.Globals.ControlManager.GetInputPressed(CControlManager.EInput.ButtonAction))
                {
                    bool FailCondition = true;
                    // The hit point is the horizontal centre of the scanner bar.
                    float locationOfScanner = _CurrentPosition.X + _PositionMarker.Width / 2;

                    // Slot i covers node left + i * NodeSize to node left + (i + 1) * NodeSize,
                    // with both ends inclusive, so a centre on a shared edge tests two slots. For
                    // example, with left 100 and NodeSize 30, a centre of 175 falls in slot 2 (160
                    // to 190).
                    for (int i = 0; i < _NodesOnOffList.Length; i++)
                    {
                        //Is the location of the middle of the scanner inside of the node?
                        if (locationOfScanner >= _NodeLocation.X + (i * _NodeSize) && locationOfScanner <= _NodeLocation.X + ((i + 1) * _NodeSize))
                        {
                            //The node is on
                            if (_NodesOnOffList[i] == true)
                            {
                                //hack success!

                                if (_TargetDoor != null)
                                {
                                    // Door success unlocks the door and shows the Door Unlocked
                                    // dialog; unlike the key path, no room change is requested
                                    // here.
                                    _ConsoleMenu = new CConsoleMenu();
                                    _ConsoleMenu.Open(_BevelLoc, _TargetDoor, this);

                                    
                                    _TargetDoor.DoorLocked = false;
                                    FailCondition = false;
                                    if (Globals.HackingSuccess != null)
                                        Globals.HackingSuccess.Play();
                                    if (Globals.HackingBackgroundSFX != null)
                                        Globals.HackingBackgroundSFX.Stop();

                                }
                                else if (_TargetConsole != null)
                                {
                                    // Console success opens the three-option dialog; the console
                                    // is changed only once an option is chosen.
                                    _ConsoleMenu = new CConsoleMenu();
                                    _ConsoleMenu.Open(_BevelLoc, _TargetConsole, this);

                                    FailCondition = false;
                                    if (Globals.HackingSuccess != null)
                                        Globals.HackingSuccess.Play();
                                    if (Globals.HackingBackgroundSFX != null)
                                        Globals.HackingBackgroundSFX.Stop();

                                }
                                else if (_TargetHackable != null)
                                {
                                    // Hackable success opens a single Complete Hack option that is
                                    // passed to the hackable when selected.
                                    _ConsoleMenu = new CConsoleMenu();
                                    _ConsoleMenu.Open(_BevelLoc, _TargetHackable, this);

                                    FailCondition = false;
                                    if (Globals.HackingSuccess != null)
                                        Globals.HackingSuccess.Play();
                                    if (Globals.HackingBackgroundSFX != null)
                                        Globals.HackingBackgroundSFX.Stop();

                                }
                            }
                        }
                    }

                    // Pressing while the centre is outside the slots, or only over off slots,
                    // counts as a failure.
                    if (FailCondition)
                    {
                        Fail();
                    }

                }
            }
        }

        /// <summary>
        /// Draws the prompt or minigame screen in one batch, then the dialog in a second batch.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Begin();
            if (_ShowingMessage)
            {
                spriteBatch.Draw(_HackBackground, _BGLoc, Color.White);
                spriteBatch.Draw(_InterfaceBevel, _BevelLoc, Color.White);

                // Prompt text starts 60 pixels below the bevel's top and, after the shift below,
                // 200 pixels right of its left edge.
                Vector2 messageLoc = new Vector2(_BevelLoc.X, _BevelLoc.Y + 60f);
                string message = "This is locked!";
                if (_TargetDoor != null)
                    message = "The Door is Locked!";
                else if (_TargetConsole != null)
                    message = "The Mod Console is Locked!";
                else if (_TargetHackable != null)
                    message = "The Hackable Console is Locked!";
                Vector2 measureMessage = Wellalor.Globals.FontBold.MeasureString(message);

                messageLoc.X += 200;

                // Centre origin of the title; later prompt strings reuse it, so they are centred
                // by the title's size too.
                Vector2 origin = new Vector2(measureMessage.X / 2, measureMessage.Y / 2);
                spriteBatch.DrawString(Wellalor.Globals.FontBold, message, messageLoc, Color.White, 0, origin, 0.5f, SpriteEffects.None, 1);
 
                // A positive count is shown in red and a negative one as unlimited; 0 shows
                // nothing.
                int attempts = 0;
                if (_TargetConsole != null)
                    attempts = _TargetConsole.HackAttemptLimit;
                else if (_TargetDoor != null)
                    attempts = _TargetDoor.HackAttemptLimit;
                else if (_TargetHackable != null)
                    attempts = _TargetHackable.HackAttemptLimit;

                if (attempts > 0)
                {
                    spriteBatch.DrawString(Wellalor.Globals.FontNormalOutline, "~ Attempts Remaining: " + attempts.ToString() + " ~ " , messageLoc + new Vector2(measureMessage.X*0.5f + 10, 0), Color.Red, 0, origin, 0.5f, SpriteEffects.None, 1);
                }
                else if (attempts < 0)
                {
                    spriteBatch.DrawString(Wellalor.Globals.FontNormalOutline, "- Unlimited Attempts -", messageLoc + new Vector2(measureMessage.X * 0.5f + 10, 0), Color.SkyBlue, 0, origin, 0.5f, SpriteEffects.None, 1);
                }


                float scaleIt = 0.5f;

                float adjustableX = 0;
                Vector2 tempLoc = new Vector2(200, 200);
                // When the background sits more than 200 pixels from the top, the prompts move up
                // and left and are drawn smaller.
                if (_BGLoc.Y > 200)
                {
                    tempLoc.Y = 140;
                    tempLoc.X = 140;
                    scaleIt = 0.4f;
                    adjustableX = -20;
                }
                else
                    tempLoc.Y = 200;


                // Prompt spacing and icon offsets differ between controller and keyboard input.
                if (!Wellalor.Globals.ControlManager.KeyboardHasInputPriority)
                {
                    InterfaceDrawer.DrawInput(spriteBatch, tempLoc, Color.White, scaleIt, CControlManager.EInput.ButtonWeaponSwitch, Vector2.Zero, "Hack");
                    tempLoc.Y += 70 + adjustableX;
                    InterfaceDrawer.DrawInput(spriteBatch, tempLoc, Color.White, scaleIt, CControlManager.EInput.MenuBack, Vector2.Zero, "Cancel");

                }
                else
                {
                    InterfaceDrawer.DrawInput(spriteBatch, tempLoc, Color.White, scaleIt, CControlManager.EInput.ButtonWeaponSwitch, new Vector2(0, -15), "Hack");
                    tempLoc.Y += 50;
                    InterfaceDrawer.DrawInput(spriteBatch, tempLoc, Color.White, scaleIt, CControlManager.EInput.MenuBack, new Vector2(0, -15), "Cancel");

                }
                

                messageLoc.Y += 50;
                messageLoc.X -= 40;

                if (_PlayerHasKey)
                {

                    spriteBatch.DrawString(Globals.FontBold, "A: Use A Key", messageLoc, Color.White, 0, origin, 0.5f, SpriteEffects.None, 1);
                }

                messageLoc.X += 80;


                // The key-required overlay shows only when the target can be neither opened with a
                // key nor hacked.
                if (!_PlayerHasKey && !_DoorIsHackable)
                    spriteBatch.Draw(_KeyRequiredMessage, _BevelLoc, Color.White);

                messageLoc.Y += 50f;
                string hackingDif = "Hacking Difficulty Level: " + HackingDifficulty;

                spriteBatch.DrawString(Globals.FontBold, hackingDif, messageLoc, Color.White, 0, origin, 0.5f, SpriteEffects.None, 1);

                // Places Security Level to the right of the difficulty text by half its measured
                // width (it is drawn at scale 0.5) plus 20, then moves back for the misc line.
                messageLoc.X += (Globals.FontBold.MeasureString(hackingDif).X * 0.5f+20) ;
                string gaurdLevel = "Security Level: " + _NumberOfGuards;
                spriteBatch.DrawString(Globals.FontBold, gaurdLevel, messageLoc, Color.White, 0, origin, 0.5f, SpriteEffects.None, 1);

                messageLoc.X -= (Globals.FontBold.MeasureString(hackingDif).X * 0.5f + 20);
                messageLoc.Y += 80f;

                spriteBatch.DrawString(Globals.FontBold, MiscInfo ,messageLoc, Color.White, 0, origin, 0.5f, SpriteEffects.None, 1);                
            }
            else
            {
                
                // Minigame screen.
                float opac = 0.5f;
                spriteBatch.Draw(_HackBackground, _BGLoc, Color.White);
                spriteBatch.Draw(_InterfaceBevel, _BevelLoc, Color.White);

                // Remaining time in fixed-point format, placed 100 pixels left and 50 up from the
                // background's bottom-right corner.
                string message = Timer.ToString("F");
                Vector2 timerLoc = _BGLoc + new Vector2(_HackBackground.Width, _HackBackground.Height) - new Vector2(100, 50);

                spriteBatch.DrawString(Globals.FontBold, message, timerLoc, Color.White);

                string message2 = "Complete Hack in Column of static numbers";
                Vector2 message2Loc = _BGLoc + new Vector2(125, 75);

                spriteBatch.DrawString(Globals.FontBold, message2, message2Loc, Color.White, 0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0);

                // Clear nodes are drawn at half opacity; locked nodes are multiplied by zero, so
                // they are invisible and leave gaps.
                for (int i = 0; i < _NodesOnOffList.Length; i++)
                {
                    Vector2 tempNodeLoc = _NodeLocation;
                    tempNodeLoc.X += i * _NodeSize;
                    tempNodeLoc.Y += 13;
                    if (_NodesOnOffList[i] == true)
                        spriteBatch.Draw(_HackingClearNode, tempNodeLoc, Color.White*opac);
                    else
                        spriteBatch.Draw(_HackingLockedNode, tempNodeLoc, Color.White*0);
                }

                bool temp = _NodesOnOffList[0];

                // tempTest holds the X offset of the current run's first slot, and asubk the run
                // index into NodeStringArray.
                Vector2 numberLoc = new Vector2(_NodeLocation.X, _NodeLocation.Y + YOffset - 5);
                int tempTest = 0;

                if (NodeStringArray != null)
                {
                    // Digits are skipped until GenerateNumberMatrix has filled the array at least
                    // once.
                    if (NodeStringArray[0, 0] != null)
                    {
                        int asubk = 0;

                        for (int q = 0; q < NumRows; q++)
                        {
                            for (int i = 0; i < _NodesOnOffList.Length; i++)
                            {
                                Vector2 tempNumberLoc = numberLoc;

                                // At each change the run that just ended is drawn at its start
                                // offset, and then the new run's start, i * NodeSize, is recorded.
                                if (_NodesOnOffList[i] != temp)
                                {
                                    temp = _NodesOnOffList[i];
                                    tempNumberLoc.X += tempTest;
                                    tempTest = i * _NodeSize;
                                    Color tempCol = Color.Cyan * 0.8f;
                                    if (temp == false)
                                        tempCol = Color.Black * 0.8f;

                                    spriteBatch.DrawString(Globals.FontBoldGlow, NodeStringArray[q, asubk], tempNumberLoc, tempCol, 0, Vector2.Zero, 0.6f, SpriteEffects.None, 1f);
                                    asubk++;
                                }
                            }
                            Color tempCol2 = Color.Cyan * 0.8f;
                            if (temp == false)
                                tempCol2 = Color.Black * 0.8f;

                            Vector2 tempNumberLoc2 = numberLoc;
                            tempNumberLoc2.X += tempTest;

                            // The last run of the row is drawn after the slot loop.
                            spriteBatch.DrawString(Globals.FontBoldGlow, NodeStringArray[q, asubk], tempNumberLoc2, tempCol2, 0, Vector2.Zero, 0.6f, SpriteEffects.None, 1f);

                            // Digit rows are 25 pixels apart; the run state resets for the next
                            // row.
                            numberLoc.Y += 25;
                            asubk = 0;
                            tempTest = 0;
                            temp = _NodesOnOffList[0];
                        }
                    }
                }

                spriteBatch.Draw(_PositionMarker, _CurrentPosition, Color.White);

                // Places the Complete Hack prompt, moved up and left when the background sits more
                // than 200 pixels from the top.
                message2Loc = new Vector2(150, -200);
                if (_BGLoc.Y > 200)
                {
                    message2Loc.X -= 25;
                    message2Loc.Y = 150;
                }
                else
                    message2Loc.Y = 250;
                message2Loc.X -= 100;

                if (Globals.ControlManager.KeyboardHasInputPriority)
                {
                    InterfaceDrawer.DrawInput(spriteBatch, message2Loc, Color.White, 0.5f, CControlManager.EInput.ButtonAction, new Vector2(8, -15), "Complete Hack");
                }
                else
                {
                    InterfaceDrawer.DrawInput(spriteBatch, message2Loc, Color.White, 0.4f, CControlManager.EInput.ButtonAction, new Vector2(0, 0), "Complete Hack");
                }
            }

            spriteBatch.End();

            // Drawn in its own batch over the minigame, in the order it draws: frame, selector,
            // then text.
            if (_ConsoleMenu != null)
            {
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
                _ConsoleMenu.Draw(spriteBatch);
                spriteBatch.End();
            }
        }

        /// <summary>
        /// Result dialog opened after a successful hack or a lockout. It lists options, moves a
        /// wrapping selection, and on select passes the index to a linked console or hackable, then
        /// marks the owning interface ready to close.
        /// </summary>
        public class CConsoleMenu
        {
            bool _Show = false;
            /// <summary>
            /// Goes from 0 to 1 at 10 per second, so the dialog is fully open after about 0.1
            /// seconds.
            /// </summary>
            float _Opacity = 0;

            Vector2 _Position;
            Texture2D _Texture_Frame;
            Texture2D _Texture_Selector;
            CHackingInterface _Interface;

            string[] _Options;
            int _CurrentSelection;

            BEModConsole _LinkedConsole;
            BEHackable _LinkedHackable;

            /// <summary>
            /// A lockout message gets a wider box.
            /// </summary>
            bool _LockoutMessage = false;

            public bool Showing
            {
                get { return _Show; }
            }
            public float Opacity
            {
                get { return _Opacity; }
            }
            public CConsoleMenu()
            {
                _Show = false;
            }
            /// <summary>
            /// Single-line lockout notice; setting _Show makes CHackingInterface.Update route input
            /// here, and selecting closes the interface.
            /// </summary>
            public void OpenLockoutMessage(Vector2 Position, CHackingInterface interFace)
            {
                _CurrentSelection = 0;
                _Options = new string[1];
                _Options[0] = "You Have Been Locked Out!";

                _Texture_Frame = Globals.ResourceManager.LoadTexture2D("Interface\\DialogFrame");
                _Texture_Selector = Globals.ResourceManager.LoadTexture2D("Interface\\Pixel");

                _Show = true;
                _Interface = interFace;
                _LockoutMessage = true;
            }

            /// <summary>
            /// No object is linked, so selecting only closes the interface.
            /// </summary>
            public void Open(Vector2 Position, BEDoor LinkedDoor, CHackingInterface interFace)
            {
                _CurrentSelection = 0;
                _Options = new string[1];
                _Options[0] = "Door Unlocked!";

                _Texture_Frame = Globals.ResourceManager.LoadTexture2D("Interface\\DialogFrame");
                _Texture_Selector = Globals.ResourceManager.LoadTexture2D("Interface\\Pixel");

                _Show = true;
                _Interface = interFace;
            }
            /// <summary>
            /// Three options; the selected index is passed to the console's UnlockConsole.
            /// </summary>
            public void Open(Vector2 Position, BEModConsole LinkedConsole, CHackingInterface interFace)
            {
                _CurrentSelection = 0;
                _Options = new string[3];
                _Options[0] = "Save Point";
                _Options[1] = "Nano Supply";
                _Options[2] = "Intel";

                _Texture_Frame = Globals.ResourceManager.LoadTexture2D("Interface\\DialogFrame");
                _Texture_Selector = Globals.ResourceManager.LoadTexture2D("Interface\\Pixel");

                _Show = true;
                _LinkedConsole = LinkedConsole;
                _Interface = interFace;
            }
            public void Open(Vector2 Position, BEHackable LinkedHackable, CHackingInterface interFace)
            {
                _CurrentSelection = 0;
                _Options = new string[1];
                _Options[0] = "Complete Hack";

                _Texture_Frame = Globals.ResourceManager.LoadTexture2D("Interface\\DialogFrame");
                _Texture_Selector = Globals.ResourceManager.LoadTexture2D("Interface\\Pixel");

                _Show = true;
                _LinkedHackable = LinkedHackable;
                _Interface = interFace;
            }
            public void Update(GameTime gameTime)
            {
                if (_Show)
                {
                    // Saturate keeps opacity between 0 and 1; for example, a 16 ms frame adds
                    // 0.16.
                    _Opacity = MathHelper.Saturate(_Opacity + (float)gameTime.ElapsedGameTime.TotalSeconds * 10f);
                }
                else
                {
                    // When hidden, the dialog fades out and ignores input.
                    _Opacity = MathHelper.Saturate(_Opacity - (float)gameTime.ElapsedGameTime.TotalSeconds * 10f);
                    return;
                }


                if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuDown))
                {
                    // The selection wraps; for example, with 3 options, moving down from index 2
                    // returns to 0.
                    _CurrentSelection++;
                    if (_CurrentSelection >= _Options.Length)
                        _CurrentSelection = 0;
                    if (Globals.HackingSelect != null)
                        Globals.HackingSelect.Play();
                }
                if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuUp))
                {
                    _CurrentSelection--;
                    if (_CurrentSelection < 0)
                        _CurrentSelection = _Options.Length - 1;
                    if (Globals.HackingSelect != null)
                        Globals.HackingSelect.Play();
                }
                if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuSelect))
                {
                    // Door and lockout dialogs link nothing, so selecting only closes the
                    // interface.
                    if (_LinkedConsole != null)
                        _LinkedConsole.UnlockConsole(_CurrentSelection);
                    else if (_LinkedHackable != null)
                        _LinkedHackable.UnlockConsole(_CurrentSelection);
                    

                    _Interface.ReadyToClose = true;
                    if (Globals.HackingConfirm != null)
                        Globals.HackingConfirm.Play();
                }
            }
            public void Draw(SpriteBatch spriteBatch)
            {
                // Nothing is drawn until Update has raised the opacity above zero.
                if (_Opacity == 0)
                    return;


                // Region of the frame texture passed to DrawNinePatch.
                Rectangle framePatch;
                framePatch.X = 100;
                framePatch.Y = 50;
                framePatch.Width = 100;
                framePatch.Height = 50;

                Rectangle optionsRect;
                // Options are inset 20 pixels inside the frame, with 40 pixels per option row.
                optionsRect.X = (int)_Position.X + 20;
                optionsRect.Y = (int)_Position.Y + 20;
                optionsRect.Width = 200;
                optionsRect.Height = _Options.Length * 40;

                if (_LockoutMessage)
                {
                    optionsRect.Width = 300;
                }

                Rectangle MenuBackRect;
                MenuBackRect.X = optionsRect.X - 20;
                MenuBackRect.Y = optionsRect.Y - 20;
                MenuBackRect.Width = optionsRect.Width + 40;
                MenuBackRect.Height = optionsRect.Height + 40;
                
                // Frame height scales with opacity, so the box unrolls vertically as it fades in.
                // For example, 3 options give 120 + 40 = 160 pixels, which is 80 at opacity 0.5.
                MenuBackRect.Height = (int)(MenuBackRect.Height * _Opacity);

                InterfaceDrawer.DrawNinePatch(spriteBatch, _Texture_Frame, MenuBackRect, Color.Multiply(Color.White, _Opacity), framePatch, 0.5f);

                for (int i = 0; i < _Options.Length; i++)
                {
                    Vector2 tempLoc;
                    tempLoc.X = optionsRect.X;
                    tempLoc.Y = optionsRect.Y + i * 40;

                    // The selected row gets a full-width highlight bar behind its text.
                    if (i == _CurrentSelection)
                    {
                        Rectangle ShowSelectRect;
                        ShowSelectRect.X = MenuBackRect.X;
                        ShowSelectRect.Y = (int)tempLoc.Y;
                        ShowSelectRect.Width = MenuBackRect.Width;
                        ShowSelectRect.Height = 40;
                        InterfaceDrawer.Draw(spriteBatch, _Texture_Selector, ShowSelectRect, Color.DarkCyan);
                    }
                    InterfaceDrawer.DrawString(spriteBatch, Globals.FontBoldGlow, _Options[i], tempLoc, i == _CurrentSelection ? Color.White : Color.Cyan, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);
                }
            }
        }
    }
}
