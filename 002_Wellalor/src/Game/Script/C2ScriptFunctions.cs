/*
 * Exposes engine actions to the C2 script language as named functions. Initialize fills a static
 * dictionary that maps each script-visible name to a static method, and CallFunction looks up a
 * name, swaps a null argument list for an empty List variable, and invokes the match. Every
 * function shares one signature and reads positional arguments from Arguments.ValueList, checking
 * their C2ScriptVariable types, printing a coral console message and returning null when a check
 * fails. Most functions fetch the current CPlayState from Globals.StateManager and do nothing
 * outside play; the rest act on Globals.PlayerState, on the camera and controller behaviors held
 * in Globals, or on the media player. Functions that span frames, such as Wait and ShowMessage,
 * keep their progress in the caller's FunctionProperties, set Caller.Wait, and finish on a later
 * call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Wellalor.State;
using Wellalor.Interface;
using Wellalor.Game;
using Wellalor.Game.Behavior;
using Microsoft.Xna.Framework.Media;

namespace Wellalor.Game.Script
{
    /// <summary>
    /// Static, so one function table is shared by every script in the game. The dictionary starts
    /// empty, so Initialize must run before CallFunction can find anything.
    /// </summary>
    public static class C2ScriptFunctions
    {

        /// <summary>
        /// Signature every script function must match. Arguments is a List-type variable whose
        /// ValueList holds the positional arguments in call order. A null return means no value,
        /// and it is also what CallFunction gives for an unknown name, so a script cannot tell the
        /// two cases apart from the result alone.
        /// </summary>
        public delegate C2ScriptVariable FunctionDelegate(C2Script Caller, C2ScriptVariable Arguments);
        /// <summary>
        /// Maps script-visible names to handlers. It uses the default string comparer, so lookups
        /// are ordinal and case-sensitive: a script calling "print" finds nothing, while "Print"
        /// finds Print. Entries come from Initialize, or from any code that edits the table through
        /// FunctionDictionary.
        /// </summary>
        private static Dictionary<string, FunctionDelegate> _FunctionDictionary = new Dictionary<string, FunctionDelegate>();

        /// <summary>
        /// Dispatches one script call by name. The lookup runs before the argument fix-up, so an
        /// unknown name returns null without allocating anything. A known name always receives a
        /// non-null list, which lets each handler read Arguments.ValueList.Count without a null
        /// check of its own.
        /// </summary>
        public static C2ScriptVariable CallFunction(C2Script Caller, string FunctionName, C2ScriptVariable Arguments)
        {
            // Check if the function exists. If it does, call it and pass the arguments.
            if (_FunctionDictionary.ContainsKey(FunctionName))
            {
                // We always want the parameters to be a list, even if there are not parameters.
                if (Arguments == null)
                {
                    // A call made with no arguments gets a fresh List-type variable with an empty
                    // ValueList, so handlers see a Count of 0 instead of a null reference.
                    Arguments = new C2ScriptVariable();
                    Arguments.Type = C2ScriptVariable.EType.List;
                    Arguments.ValueList = new List<C2ScriptVariable>();
                }
                // The handler's result is passed straight back to the script. Handlers that reject
                // an argument print to the console and return null; they do not throw for a wrong
                // type.
                return _FunctionDictionary[FunctionName](Caller, Arguments);
            }

            // Just return null otherwise.
            return null;
        }

        /// <summary>
        /// Rebuilds the name table from scratch. Clearing first means a second call starts from
        /// nothing. Each entry is set through the indexer, so a repeated name would keep the last
        /// handler assigned instead of throwing as Add would.
        /// </summary>
        public static void Initialize()
        {
            // Clear the function dictionary...
            _FunctionDictionary.Clear();

            // Functions that interact with other scripts.

            // Start executing another script at its starting point.
            _FunctionDictionary["RunScript"] = RunScript;


            // Global function calls.

            // Converts a float into an int.
            _FunctionDictionary["Int"] = Int;

            // Converts an int into a float.
            _FunctionDictionary["Float"] = Float;

            // Converts an int or a float into a string.
            _FunctionDictionary["String"] = String;

            // Prints a message to the console.
            _FunctionDictionary["Print"] = Print;

            // Makes the script wait for the duration specified.
            _FunctionDictionary["Wait"] = Wait;



            // Functions that interact with the state.

            // Pauses the room.
            _FunctionDictionary["PauseRoom"] = PauseRoom;

            // Unpauses the room.
            _FunctionDictionary["UnpauseRoom"] = UnpauseRoom;

            // Sets the global HideHud flag. It does not look at the play state, so it takes effect
            // whatever state is running.
            _FunctionDictionary["HideHUD"] = HideHUD;

            // Clears Globals.HideHud, reversing HideHUD; like HideHUD, it needs no arguments and
            // no play state.
            _FunctionDictionary["ShowHUD"] = ShowHUD;

            // Fades the player to black over the duration specified.
            _FunctionDictionary["FadeOutRoom"] = FadeOutRoom;

            // Fades the player to previously hidden room over the duration specified.
            _FunctionDictionary["FadeInRoom"] = FadeInRoom;

            // Sets the post process effect on the colors.
            _FunctionDictionary["SetRoomPostProcess"] = SetRoomPostProcess;

            // Compatibility function for displaying text without portraits.
            _FunctionDictionary["ShowMessage"] = ShowMessage;

            // Loads character artwork portraits for dialogue.
            _FunctionDictionary["ShowPortrait"] = ShowPortrait;

            // Hides character artwork loaded into the dialogue presenter.
            _FunctionDictionary["HidePortrait"] = HidePortrait;

            // Plays a song.
            _FunctionDictionary["PlaySong"] = PlaySong;
            
            // Stops playing the current song.
            _FunctionDictionary["StopSong"] = StopSong;

            // Sets the volume of the current song.
            _FunctionDictionary["SetSongVolume"] = SetSongVolume;

            // Freezes player movement from input.
            _FunctionDictionary["FreezePlayerMovement"] = FreezePlayerMovement;

            // Allows player input to move the player game object.
            _FunctionDictionary["UnfreezePlayerMovement"] = UnfreezePlayerMovement;

            // Gets quantity of item specified.
            _FunctionDictionary["GetItemCount"] = GetItemCount;

            // Adds an item to the player's inventory.
            _FunctionDictionary["AddItem"] = AddItem;

            // Subtracts set amount of item from player state inventory.
            _FunctionDictionary["RemoveItem"] = RemoveItem;

            // Returns Globals.PlayerState.Health wrapped in a script variable.
            _FunctionDictionary["GetPlayerHealth"] = GetPlayerHealth;

            // Writes the first argument into PlayerState.Health through GetValueFloat, with no
            // range check in this file.
            _FunctionDictionary["SetPlayerHealth"] = SetPlayerHealth;

            // Returns PlayerState.ArmorIntegrity wrapped in a script variable.
            _FunctionDictionary["GetPlayerArmor"] = GetPlayerArmor;

            // Writes the first argument into PlayerState.ArmorIntegrity through GetValueFloat.
            _FunctionDictionary["SetPlayerArmor"] = SetPlayerArmor;

            // Gets the name of the game object the calling script belongs to.
            _FunctionDictionary["GetThisGameObjectName"] = GetThisGameObjectName;

            // Gets the first object that has the given name as a object prop.
            _FunctionDictionary["FindGameObjectWithName"] = FindGameObjectWithName;

            // Gets the first object that has the given tag as a gameobject prop.
            _FunctionDictionary["FindGameObjectWithTag"] = FindGameObjectWithTag;

            // Returns the number of objects with the given name.
            _FunctionDictionary["GetNumberOfGameObjectsWithName"] = GetNumberOfGameObjectsWithName;

            // Returns the number of objects with the given tag.
            _FunctionDictionary["GetNumberOfGameObjectsWithTag"] = GetNumberOfGameObjectsWithTag;

            // Creates a prefab at the position of the given game object.
            _FunctionDictionary["SpawnGameObjectPrefab"] = SpawnGameObjectPrefab;

            // Turns off and deletes game objects with name.
            _FunctionDictionary["DeleteGameObjectsWithName"] = DeleteGameObjectsWithName;

            // Turns off game objects with tag.
            _FunctionDictionary["DeleteGameObjectsWithTag"] = DeleteGameObjectsWithTag;

            // Allows a script to set the position of a game object.
            _FunctionDictionary["SetGameObjectLocation"] = SetGameObjectLocation;

            // Allows a script to set the velocity of a game object.
            _FunctionDictionary["SetGameObjectVelocity"] = SetGameObjectVelocity;

            // Adds and ANMoveGameObject instance to the specified object's animator.
            _FunctionDictionary["AddMoveGameObjectAnimator"] = AddMoveGameObjectAnimator;

            // Adds an ANMoveCharacter instance to the specified object's animator.
            _FunctionDictionary["AddMoveCharacterAnimator"] = AddMoveCharacterAnimator;

            // Adds an ANAnimateCharacter instance to the specified object's animator.
            _FunctionDictionary["AddAnimateCharacterAnimator"] = AddAnimateCharacterAnimator;

            // Attaches an ANWait to a resolved game object, taking a numeric duration as the
            // second argument.
            _FunctionDictionary["AddWaitAnimator"] = AddWaitAnimator;

            // Checks for animators in the list of animators that still need to be ran.
            _FunctionDictionary["WaitForAnimators"] = WaitForAnimators;

            // Clears all of the animators in the specified animator.
            _FunctionDictionary["ClearAnimators"] = ClearAnimators;

            // Disconnects the player camera and stops listening to player movement for camera movement.
            _FunctionDictionary["DisconnectCamera"] = DisconnectCamera;

            // Hooks the player camera up to the specified game object.
            _FunctionDictionary["ConnectCamera"] = ConnectCamera;
                        
            // Reconnects the BECameraController to the player.
            _FunctionDictionary["ResetCamera"] = ResetCamera;

            // Causes the camera to shake for the specified duration.
            _FunctionDictionary["ShakeCamera"] = ShakeCamera;

            // Changes the room that the player is currently in.
            _FunctionDictionary["ChangeRoom"] = ChangeRoom;

            // Plays a sound effect.
            _FunctionDictionary["PlaySoundEffect"] = PlaySoundEffect;

            // Adds a Wellalor map marker.
            _FunctionDictionary["AddMapMarker"] = AddMapMarker;

            // Removes a Wellalor map marker.
            _FunctionDictionary["DeleteMapMarker"] = DeleteMapMarker;

            // Discovers room in Wellalor's map.
            _FunctionDictionary["DiscoverRoom"] = DiscoverRoom;

            // Clears the currently tracked Quest
            _FunctionDictionary["ClearQuest"] = ClearQuest;

            // Sets a new quest that is currently being tracked.
            _FunctionDictionary["SetQuest"] = SetQuest;

            // Adds an objective to the current quest.
            _FunctionDictionary["AddQuestObjective"] = AddQuestObjective;
            
            // Links a map marker with a quest objective.
            _FunctionDictionary["LinkQuestObjective"] = LinkQuestObjective;

            // Marks a quest objective as being done.
            _FunctionDictionary["CompleteQuestObjective"] = CompleteQuestObjective;

            // Checks if a quest objective is complete and returns 1 or 0
            _FunctionDictionary["IsQuestObjectiveCompleted"] = IsQuestObjectiveCompleted;

            // Unlocks a codex entry.
            _FunctionDictionary["UnlockCodexEntry"] = UnlockCodexEntry;

            // Unlocks entire codex list.
            _FunctionDictionary["UnlockAllCodices"] = UnlockAllCodices;

            // Adds an objective and links it with a map marker.
            _FunctionDictionary["AddQuestObjectiveWithMarker"] = AddQuestObjectiveWithMarker;

            // Adds an Wellalor quest.
            _FunctionDictionary["AddQuest"] = AddQuest;

            // Adds an objective to an quest.
            _FunctionDictionary["AddObjectiveToQuest"] = AddObjectiveToQuest;

            // Starts a decision in the player's state.
            _FunctionDictionary["StartDecision"] = StartDecision;

            // Selects a choice of a decision by its ID.
            _FunctionDictionary["SelectChoiceByID"] = SelectChoiceByID;

            // Selects a choice of the current decision.
            _FunctionDictionary["SelectChoice"] = SelectChoice;
                        
            // Checks the most recent choice for a decision.
            _FunctionDictionary["CheckDecision"] = CheckDecision;

            // Checks to see if a particular decision has been made.
            _FunctionDictionary["CheckDecisionByChoice"] = CheckDecisionByChoice;
            
            // Gets a variable from a game object.
            _FunctionDictionary["GetGameObjectVariable"] = GetGameObjectVariable;

            // Sets a variable in a game object.
            _FunctionDictionary["SetGameObjectVariable"] = SetGameObjectVariable;

            // Marks the specified quest as complete.
            _FunctionDictionary["CompleteQuest"] = CompleteQuest;

            // Moves camera closer or farther from it's connected object.
            _FunctionDictionary["CameraZoom"] = CameraZoom;

            // Sets the global brightness post processing.
            _FunctionDictionary["SetPostBrightness"] = SetPostBrightness;

            // Sets the player's shield to the amount provided.
            _FunctionDictionary["SetPlayerShield"] = SetPlayerShield;
            
            // Refills the player's shield to max.
            _FunctionDictionary["RefillShieldMax"] = RefillShieldMax;

            // Gets the player's shield vitality.
            _FunctionDictionary["GetPlayerShieldHealth"] = GetPlayerShieldHealth;

            // Locks a door by its object name.
            _FunctionDictionary["LockDoorByName"] = LockDoorByName;

            // Unlocks a door by its object name.
            _FunctionDictionary["UnlockDoorByName"] = UnlockDoorByName;

            // sets post brightness in pause state
            _FunctionDictionary["SetGlobalPostBrightness"] = SetGlobalPostBrightness;

            // Changes the room a door takes you to.
            _FunctionDictionary["ChangeDoorDestination"] = ChangeDoorDestination;

            // Sets the scene velocity so camera can scroll. Used for scene scroller function.
            _FunctionDictionary["SetSceneVelocity"] = SetSceneVelocity;

            // Plays a video over game.
            _FunctionDictionary["PlayVideo"] = PlayVideo;

            // Stops the currently playing video.
            _FunctionDictionary["StopVideo"] = StopVideo;

            // Clears the scene and returns to the title screen.
            _FunctionDictionary["ReturnToTitle"] = ReturnToTitle;

            // Looks up a named enemy and calls DeployTrigger on each AIMDeploy module in its
            // controller's AI module list.
            _FunctionDictionary["DeployEnemy"] = DeployEnemy;

            // Returns 1 when the player state has an unlock for the given skill ID, otherwise 0.
            _FunctionDictionary["GetSkillUnlocked"] = GetSkillUnlocked;

            // Completes every quest through a single call on the player state.
            _FunctionDictionary["CompleteAllQuests"] = CompleteAllQuests;

            // Sets HideReticle on the HUD overlay, when there is one.
            _FunctionDictionary["HideReticle"] = HideReticle;

            // Clears HideReticle on the HUD overlay, when there is one.
            _FunctionDictionary["ShowReticle"] = ShowReticle;

            // Saves the current game under the slot name AutoSave, using the player's current
            // location and velocity.
            _FunctionDictionary["AutoSave"] = AutoSave;

            // Passes a tag to the scene, which kills the enemies carrying it.
            _FunctionDictionary["KillAllEnemiesWithTag"] = KillAllEnemiesWithTag;

            // Sets HideHealthBar on a named enemy's controller.
            _FunctionDictionary["HideEnemyHealthBar"] = HideEnemyHealthBar;

            // Clears HideHealthBar on a named enemy's controller.
            _FunctionDictionary["ShowEnemyHealthBar"] = ShowEnemyHealthBar;

            // Writes a new team name into a named character's BECharacter behavior.
            _FunctionDictionary["ChangeCharacterTeams"] = ChangeCharacterTeams;

            // Sets the player controller's HideWeapon flag and also hides the reticle.
            _FunctionDictionary["HideWeapon"] = HideWeapon;

            // Clears the player controller's HideWeapon flag and also shows the reticle.
            _FunctionDictionary["ShowWeapon"] = ShowWeapon;

            // Deactivates a named object's sound behavior, but only when its source matches the
            // second argument.
            _FunctionDictionary["StopSoundEffect"] = StopSoundEffect;

            // Marks a named door as hackable.
            _FunctionDictionary["EnableHackableDoorByName"] = EnableHackableDoorByName;

            // Sets DoorHidden on a named door.
            _FunctionDictionary["HideDoorByName"] = HideDoorByName;

            // Clears DoorHidden on a named door.
            _FunctionDictionary["RevealDoorByName"] = RevealDoorByName;

            // Returns a float drawn between two float bounds.
            _FunctionDictionary["GetRandomNumber"] = GetRandomNumber;

            // Replaces the scene's LevelGravity with a float.
            _FunctionDictionary["ChangeRoomGravity"] = ChangeRoomGravity;

            // Sets the ground and air resistance of the scene, capping each at 1.
            _FunctionDictionary["ChangeRoomResistance"] = ChangeRoomResistance;

            // Orders a named enemy or turret to fire at a named object for a duration.
            _FunctionDictionary["FireWeaponAtGameObject"] = FireWeaponAtGameObject;

            // Orders a named enemy or turret to fire at X, Y coordinates for a duration.
            _FunctionDictionary["FireWeaponAtLocation"] = FireWeaponAtLocation;

            // Applies a fixed-form damage unit of the given amount to a named enemy.
            _FunctionDictionary["DamageEnemy"] = DamageEnemy;

            // Returns the Seconds component of the total game time.
            _FunctionDictionary["GetGameTime"] = GetGameTime;

            // Adds a map marker of type Save at a named save point object.
            _FunctionDictionary["CreateSavePointMarker"] = CreateSavePointMarker;

            // Marks an objective as active through the player state.
            _FunctionDictionary["SetActiveQuestObjective"] = SetActiveQuestObjective;

            // Deactivates the game object that owns the calling script.
            _FunctionDictionary["DeleteThisGameObject"] = DeleteThisGameObject;

            // Adds a map marker of type Hacking at a hackable object or mod console.
            _FunctionDictionary["CreateHackingMarker"] = CreateHackingMarker;

            // Spawns a prefab at the calling script's own game object, with an optional centre
            // flag and offset.
            _FunctionDictionary["SpawnPrefabOnThis"] = SpawnPrefabOnThis;

            // Replaces the scene's LevelSize with a rectangle at the origin.
            _FunctionDictionary["ChangeLevelSize"] = ChangeLevelSize;

            // Tells the pause screen map whether a room's path is shown.
            _FunctionDictionary["SetRoomNoPath"] = SetRoomNoPath;

            // Replaces the description of a quest objective.
            _FunctionDictionary["UpdateObjectiveDescription"] = UpdateObjectiveDescription;

            // Returns 1 when the keyboard currently has input priority, otherwise 0.
            _FunctionDictionary["CheckForKeyboard"] = CheckForKeyboard;

            // Asks the resource manager to release its textures.
            _FunctionDictionary["ReleaseTextures"] = ReleaseTextures;
        }

        /// <summary>
        /// Exposes the live dictionary itself rather than a copy, so callers can read, add or
        /// remove entries, and every change is seen by CallFunction.
        /// </summary>
        public static Dictionary<string, FunctionDelegate> FunctionDictionary
        {
            // Returns the same instance every time; Initialize clears and refills it in place, so
            // a reference taken earlier stays valid.
            get { return _FunctionDictionary; }
        }

        // Returns the game object with the given name or object. If NameOrObject is invalid
        // or nothing is found, returns null. Does not use search distances.
        private static CGameObject _GetGameObject(CScene Scene, C2ScriptVariable NameOrObject)
        {
            // Shared resolver for arguments that may hold either a game object or its name.
            // Functions that use it accept both forms in the same argument slot.
            CGameObject Object = null;
            
            // Is it an object?
            if (NameOrObject.Type == C2ScriptVariable.EType.Object)
            {
                // Ensure it's the correct CGameObject type.
                Object = NameOrObject.ValueObject as CGameObject;
                // An Object-type argument holding something other than a CGameObject fails the
                // as-cast and resolves to null.
                if (Object == null)
                {
                    return null;
                }
            }
            // Is it a string?
            else if (NameOrObject.Type == C2ScriptVariable.EType.String)
            {
                // Try to find a game object with the specified name.
                Object = Scene.FindGameObjectWithName(NameOrObject.ValueString);
                // A name with no match in the scene resolves to null. The lookup is by exact name
                // and returns the object FindGameObjectWithName chooses.
                if (Object == null)
                {
                    return null;
                }
            }
            else
            {
                // Int, Float, List and other types are never treated as names, so a number such as
                // 5 resolves to null.
                return null;
            }
            // Only a resolved object reaches this point, so callers need only the one null check.
            return Object;
        }

        /* C2ScriptFunctions::RunScript() */
        public static C2ScriptVariable RunScript(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Make sure we have at least 1 arguments, Source.
            if (Arguments.ValueList.Count < 1)
            {
                // An empty argument list stops here before ValueList[0] is read, so the index
                // below is always safe.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": Print() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // What do the arguments mean?
            string Source = "";

            // Source (String)
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The source must be a String; a number or an object is rejected before any load
                // is attempted.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": RunScript failed, expected string type for Script Source.", Color.Coral);
                return null;
            }
            // The string goes unchanged to ResourceManager.LoadScript, with no extension added,
            // unlike the room and prefab functions in this file.
            Source = Arguments.ValueList[0].ValueString;
            
            // The returned script is run right away rather than queued. It comes from the resource
            // manager, so its lifetime is managed there and not here.
            C2Script ScriptToExecute = Globals.ResourceManager.LoadScript(Source);
            // A failed load returns quietly, with no console message, so a misspelt source
            // produces no visible error from this function.
            if (ScriptToExecute == null)
            {
                return null;
            }

            // Execute the new script. Assign the caller's game object to the script so it will be able to access the game object
            ScriptToExecute.GameObject = Caller.GameObject;
            // GameObject is assigned before ExecuteNow, so the new script's object-relative
            // functions, such as GetThisGameObjectName and SpawnPrefabOnThis, act on the caller's
            // object from its first statement.
            ScriptToExecute.ExecuteNow();

            // No return value.
            return null;
        }

        
        /* Int() */
        public static C2ScriptVariable Int(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Cast to an int.
            if (Arguments.ValueList.Count == 0)
            {
                // With no arguments Int returns 0 rather than null, so Int() always yields a
                // number.
                return new C2ScriptVariable(0);
            }
            else if (Arguments.ValueList[0].Type == C2ScriptVariable.EType.Int)
            {
                // An Int argument is returned as a new Int variable holding the same value.
                return new C2ScriptVariable(Arguments.ValueList[0].ValueInt);
            }
            else if (Arguments.ValueList[0].Type == C2ScriptVariable.EType.Float)
            {
                // The C# cast truncates toward zero: 2.9 gives 2 and -2.9 gives -2. It does not
                // round.
                return new C2ScriptVariable((int)Arguments.ValueList[0].ValueFloat);
            }
            else if (Arguments.ValueList[0].Type == C2ScriptVariable.EType.String)
            {
                // TryParse sets its out value to 0 on failure, so "12" gives 12 while "abc" or
                // "1.5" gives 0. No error is printed.
                int ValueInt = 0;
                // int.TryParse with no culture argument follows the current culture's integer
                // rules, and its bool result is ignored.
                int.TryParse(Arguments.ValueList[0].ValueString, out ValueInt);
                return new C2ScriptVariable(ValueInt);
            }

            // Types not listed above, such as Object or List, return null.
            return null;
        }

        /* Float() */
        public static C2ScriptVariable Float(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Cast to a float.
            if (Arguments.ValueList.Count == 0)
            {
                // With no arguments Float returns 0.0 rather than null.
                return new C2ScriptVariable(0.0f);
            }
            else if (Arguments.ValueList[0].Type == C2ScriptVariable.EType.Float)
            {
                // A Float argument is wrapped in a new variable built from the original argument
                // variable.
                return new C2ScriptVariable(Arguments.ValueList[0]);
            }
            else if (Arguments.ValueList[0].Type == C2ScriptVariable.EType.Int)
            {
                // An Int becomes a float through a plain cast, so 7 gives 7.0. Ints beyond float's
                // 24-bit mantissa can lose their low digits.
                return new C2ScriptVariable((float)Arguments.ValueList[0].ValueInt);
            }
            else if (Arguments.ValueList[0].Type == C2ScriptVariable.EType.String)
            {
                // Parsing uses the current culture, so whether "1.5" or "1,5" is read as one and a
                // half depends on the machine. A failed parse leaves 0.0.
                float ValueFloat = 0.0f;
                float.TryParse(Arguments.ValueList[0].ValueString, out ValueFloat);
                return new C2ScriptVariable(ValueFloat);
            }

            // Any other type returns null.
            return null;
        }

        /* String() */
        public static C2ScriptVariable String(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Cast to a string.
            if (Arguments.ValueList.Count == 0)
            {
                // With no arguments String returns an empty string variable.
                return new C2ScriptVariable("");
            }
            else if (Arguments.ValueList[0].Type == C2ScriptVariable.EType.Int)
            {
                // An Int is formatted with ToString, so 42 becomes "42".
                return new C2ScriptVariable(Arguments.ValueList[0].ValueInt.ToString());
            }
            else if (Arguments.ValueList[0].Type == C2ScriptVariable.EType.Float)
            {
                // float.ToString uses the current culture, so 1.5 may become "1.5" or "1,5"
                // depending on the machine's settings.
                return new C2ScriptVariable(Arguments.ValueList[0].ValueFloat.ToString());
            }

            // A String argument is not handled by any branch and returns null, as do Object and
            // List arguments.
            return null;
        }
        
        /* Print() */
        public static C2ScriptVariable Print(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Make sure we have at least 1 arguments, Message and Color.
            if (Arguments.ValueList.Count < 1)
            {
                // Only the message argument is required; the colour is optional and checked below.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": Print() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // What do the arguments mean?
            string Message = Arguments.ValueList[0].ValueString;

            // Message (String, Int or Float)
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // Message starts as ValueString, so a String argument is printed as is. Int and
                // Float are converted here, and any other type keeps whatever ValueString held.
                if (Arguments.ValueList[0].Type == C2ScriptVariable.EType.Int)
                {
                    Message = Arguments.ValueList[0].ValueInt.ToString();
                }
                else if (Arguments.ValueList[0].Type == C2ScriptVariable.EType.Float)
                {
                    Message = Arguments.ValueList[0].ValueFloat.ToString();
                }
            }

            // Color (Int)
            Color c = Color.White;
            if (Arguments.ValueList.Count > 1)
            {
                if (Arguments.ValueList[1].Type == C2ScriptVariable.EType.Int)
                {
                    // The script Int is reinterpreted as a uint bit pattern, so a negative script
                    // value such as -16777216 becomes 4278190080 before conversion. This lets
                    // scripts pass colours whose top bit is set.
                    c = MathHelper.ARGBToColor((uint)Arguments.ValueList[1].ValueInt);
                }
                else
                {
                    // A non-Int colour only warns, in a lighter coral; the message is still
                    // printed in white.
                    Globals.Console.Print("Script \"" + Caller.FileName + "\": Print() warning, expected Int for Color.", Color.LightCoral);
                }
            }

            // Console output is the only effect; Print never sets Caller.Wait.
            Globals.Console.Print(Message, c);

            // No return value.
            return null;
        }

        /* Wait() */
        public static C2ScriptVariable Wait(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Make sure we have 1 arguments, Duration.
            if (Arguments.ValueList.Count < 1)
            {
                // The duration argument is required even on later calls, when its value is no
                // longer read.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": Wait() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // Now. We have two states, either the script has just arrived at this function, or it has been
            // waiting for a while. First lets check for properties, they will tell us which state we're in:            
            if (Caller.FunctionProperties.ContainsKey("_Waiting"))
            {
                // Get the waiting value.
                float Waiting = Caller.FunctionProperties["_Waiting"].ValueFloat;
                // The frame's elapsed game time is added before the comparison. A 0.5 second wait
                // with 0.2 second frames reaches 0.2, 0.4 and then 0.6, finishing on the third
                // call after the one that started it.
                Waiting += (float)Globals.TimeManager.ElapsedGameTime.TotalSeconds;

                // It's finished waiting.
                if (Waiting >= Caller.FunctionProperties["_WaitingDuration"].ValueFloat)
                {
                    // Get rid of the properties, scripts will be able to call multipe waits/messages per execution.
                    Caller.FunctionProperties.Remove("_WaitingDuration");
                    // Both keys are removed before returning, so the next Wait the script reaches
                    // starts fresh instead of seeing a finished timer. ShowMessage uses the same
                    // _Waiting key in the same FunctionProperties.
                    Caller.FunctionProperties.Remove("_Waiting");
                    // This return skips the Caller.Wait assignment at the end, which is how the
                    // script learns that the wait is over.
                    return null;
                }

                // Update it.
                Caller.FunctionProperties["_Waiting"].ValueFloat = Waiting;
            }
            else
            {
                // Get the duration.
                float Duration = 0.0f;
                // The type is checked only on the first call. Int and Float are both accepted,
                // since GetValueFloat turns either into a float duration.
                if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.Int &&
                    Arguments.ValueList[0].Type != C2ScriptVariable.EType.Float)
                {
                    Globals.Console.Print("Script \"" + Caller.FileName + "\": Wait() failed, expected Int or Float for Duration.", Color.Coral);
                    // A bad type fails without storing any properties and without setting Wait, so
                    // the script carries on at once.
                    return null;
                }
                Duration = Arguments.ValueList[0].GetValueFloat();

                // Add the wait values.
                Caller.FunctionProperties["_WaitingDuration"] = new C2ScriptVariable(Duration);
                // The accumulated time starts at zero. A duration of 0 or less finishes on the
                // next call, because 0 plus any elapsed time is at least the duration.
                Caller.FunctionProperties["_Waiting"] = new C2ScriptVariable(0.0f);
            }

            // Set the wait flag so the script will stop to wait for this.
            Caller.Wait = true;

            // No return value.
            return null;
        }

        /* PauseRoom() */
        public static C2ScriptVariable PauseRoom(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Outside play nothing happens and no error is printed.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            if (PlayState != null)
            {
                // Contains guards against a second entry, so two PauseRoom calls from one script
                // leave a single registration. UnpauseRoom removes that one entry.
                if (!PlayState.Scene.ActiveScriptList.Contains(Caller))
                {
                    PlayState.Scene.ActiveScriptList.Add(Caller);
                }
                if (PlayState.HudOverlay != null)
                {
                    // The reticle is hidden together with the registration, and UnpauseRoom shows
                    // it again.
                    PlayState.HudOverlay.HideReticle = true;
                }
            }
         
            // No return value.
            return null;
        }

        /* UnpauseRoom() */
        public static C2ScriptVariable UnpauseRoom(C2Script Caller, C2ScriptVariable Arguments)
        {

            // Simple enough.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play UnpauseRoom does nothing, so a registration made during play stays in
            // that scene's list.
            if (PlayState != null)
            {
                // Remove takes out a single occurrence; PauseRoom's Contains check means there is
                // never more than one.
                if (PlayState.Scene.ActiveScriptList.Contains(Caller))
                {
                    PlayState.Scene.ActiveScriptList.Remove(Caller);
                }
                if (PlayState.HudOverlay != null)
                {
                    // This shows the reticle even if HideReticle or HideWeapon hid it separately,
                    // because all of them share one HideReticle flag.
                    PlayState.HudOverlay.HideReticle = false;
                }
            }

            // No return value.
            return null;
        }

        /// <summary>
        /// Sets a plain global flag, with no stack or counter, so one ShowHUD undoes any number of
        /// HideHUD calls.
        /// </summary>
        public static C2ScriptVariable HideHUD(C2Script Caller, C2ScriptVariable Arguments)
        {
            Globals.HideHud = true;

            // No return value.
            return null;
        }

        /// <summary>
        /// Clears the same flag that HideHUD sets.
        /// </summary>
        public static C2ScriptVariable ShowHUD(C2Script Caller, C2ScriptVariable Arguments)
        {
            Globals.HideHud = false;

            // No return value.
            return null;
        }

        /* FadeOutRoom() */
        public static C2ScriptVariable FadeOutRoom(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get the playstate.
            // Get State.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play FadeOutRoom returns silently before looking at its arguments.
            if (PlayState == null)
            {
                return null;
            }

            // Check duration type.
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.Int &&
                Arguments.ValueList[0].Type != C2ScriptVariable.EType.Float)
            {
                // Int and Float are both accepted, so a fade of 2 is read the same as 2.0.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": FadeOutRoom failed, expected Int or Float type for Duration.", Color.Coral);
                return null;
            }
            // Target fade 0.0 is passed below; FadeInRoom passes 1.0 with the same duration
            // handling.
            float Duration = Arguments.ValueList[0].GetValueFloat();

            // Fade out.
            PlayState.Scene.SetFade(0.0f, Duration);

            // No return value.
            return null;
        }

        /* FadeInRoom() */
        public static C2ScriptVariable FadeInRoom(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get the playstate.
            // Get State.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play FadeInRoom returns silently before looking at its arguments.
            if (PlayState == null)
            {
                return null;
            }

            // Check duration type.
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.Int &&
                Arguments.ValueList[0].Type != C2ScriptVariable.EType.Float)
            {
                // Int or Float is accepted for the duration; anything else stops the fade from
                // being set.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": FadeInRoom failed, expected Int or Float type for Duration.", Color.Coral);
                return null;
            }
            // Target 1.0 reverses FadeOutRoom's 0.0 over this duration.
            float Duration = Arguments.ValueList[0].GetValueFloat();

            // Fade in.
            PlayState.Scene.SetFade(1.0f, Duration);

            // No return value.
            return null;
        }

        /* SetRoomPostProcess() */
        public static C2ScriptVariable SetRoomPostProcess(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get the playstate.
            // Get State.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play SetRoomPostProcess returns silently before checking any argument.
            if (PlayState == null)
            {
                return null;
            }

            // Make sure we have at least 7 arguments, Duration, Contrast, Brightness (0.0 - 1.0)
            // Power & Sunlight (float, Multiplier), Highlights(Int, ARGB), Shadows(Int, ARGB), Ambience(Int, ARGB color saturate modifier)
            if (Arguments.ValueList.Count < 7)
            {
                // All seven values are required; a call with six makes no change at all, rather
                // than applying some of them.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": SetRoomPostProcess failed, not enough arguments.", Color.Coral);
                return null;
            }

            // What do the arguments mean?

            // Duration
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.Int &&
                Arguments.ValueList[0].Type != C2ScriptVariable.EType.Float)
            {
                // Duration accepts Int or Float. The three scalar parameters that follow accept
                // Float only, so a Contrast written as 1 is rejected while 1.0 passes.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": SetRoomPostProcess failed, expected Int or Float type for Duration.", Color.Coral);
                return null;
            }
            float Duration = Arguments.ValueList[0].GetValueFloat();

            // Paramter 1 - Contrast
            if (Arguments.ValueList[1].Type != C2ScriptVariable.EType.Float)
            {
                // Checks run in argument order and the first failure returns, so only the earliest
                // bad argument is reported.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": SetRoomPostProcess failed, expected Float type for Contrast.", Color.Coral);
                return null;
            }
            // GetValueFloat receives 1 as its argument here, while Brightness below passes none.
            float Contrast = Arguments.ValueList[1].GetValueFloat(1);

            // Paramter 2 - Brightness
            if (Arguments.ValueList[2].Type != C2ScriptVariable.EType.Float)
            {
                Globals.Console.Print("Script \"" + Caller.FileName + "\": SetRoomPostProcess failed, expected Float type for Brightness.", Color.Coral);
                // Brightness must be written as a Float literal, for example 0.5 rather than 0.
                return null;
            }
            float Brightness = Arguments.ValueList[2].GetValueFloat();

            // Parameter 3 - Power
            if (Arguments.ValueList[3].Type != C2ScriptVariable.EType.Float)
            {
                Globals.Console.Print("Script \"" + Caller.FileName + "\": SetRoomPostProcess failed, expected Float type for Power.", Color.Coral);
                return null;
            }
            // Power, like Contrast, passes 1 to GetValueFloat.
            float Power = Arguments.ValueList[3].GetValueFloat(1);

            // Parameter 4 - Highlights
            if (Arguments.ValueList[4].Type != C2ScriptVariable.EType.Int)
            {
                // The three colours must be script Ints, which are read as ARGB packed values.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": SetRoomPostProcess failed, expected Int type for Highlights.", Color.Coral);
                return null;
            }
            // The uint cast keeps the bit pattern, so negative script Ints map to colours with the
            // top bit set. The constant passed to GetValueInt is the same for all three colours.
            Color HighlightsInt = MathHelper.ARGBToColor((uint)Arguments.ValueList[4].GetValueInt(16777215));

            // Each colour is converted to a Vector4 because SetPostProcess takes vectors rather
            // than Color values.
            Vector4 HighlightsColor = MathHelper.ColorToVector4(HighlightsInt);
            
            // Parameter 5 - Shadows
            if (Arguments.ValueList[5].Type != C2ScriptVariable.EType.Int)
            {
                // Shadows follows the same Int and ARGB rules as Highlights.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": SetRoomPostProcess failed, expected Int type for Shadows.", Color.Coral);
                return null;
            }
            // The Shadows colour goes through the same uint cast and GetValueInt constant as
            // Highlights.
            Color ShadowsInt = MathHelper.ARGBToColor((uint)Arguments.ValueList[5].GetValueInt(16777215));
            
            // Converted to a Vector4 for SetPostProcess.
            Vector4 ShadowsColor = MathHelper.ColorToVector4(ShadowsInt);

            // Parameter 6 - Ambient
            if (Arguments.ValueList[6].Type != C2ScriptVariable.EType.Int)
            {
                // This message names Highlights although it checks the Ambient argument, the
                // seventh value.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": SetRoomPostProcess failed, expected Int type for Highlights.", Color.Coral);
                return null;
            }
            // The Ambient colour is converted the same way as the other two.
            Color AmbientInt = MathHelper.ARGBToColor((uint)Arguments.ValueList[6].GetValueInt(16777215));

            // All seven values are now known, and the change is handed to the scene in a single
            // call.
            Vector4 AmbientColor = MathHelper.ColorToVector4(AmbientInt);

            // Set the values.
            PlayState.Scene.SetPostProcess(Duration, Contrast, Brightness, Power, HighlightsColor, ShadowsColor, AmbientColor);

            // Thats all.
            return null;
        }

        /* ShowMessage() */
        public static C2ScriptVariable ShowMessage(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get State.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play ShowMessage does nothing and never sets Wait, so the script runs
            // straight past it.
            if (PlayState != null)
            {
                // Skipping is global: when GlobalProperties holds Skip with ValueInt 1, every
                // message call returns before showing or waiting, including one already in its
                // waiting phase.
                if (C2Script.GlobalProperties.ContainsKey("Skip"))
                {
                    // Only the value 1 skips; a Skip of 0 or 2 lets messages show normally.
                    if (C2Script.GlobalProperties["Skip"].ValueInt == 1)
                    {
                        // Returning here leaves any _Waiting key in place, so the message is
                        // resumed if Skip is later cleared.
                        return null;
                    }
                }

                // If we have the waiting property, the message is already showing, so we
                // need to wait until it finishes.                
                if (Caller.FunctionProperties.ContainsKey("_Waiting"))
                {
                    // While the dialog is still showing, the script keeps waiting. The first call
                    // after it closes removes the key and returns without Wait, so the script
                    // moves on.
                    if (PlayState.CharacterDialog.Showing)
                    {
                        Caller.Wait = true;
                    }
                    else
                    {
                        Caller.FunctionProperties.Remove("_Waiting");
                    }
                    // The waiting phase never reads the arguments, so a call in this phase shows
                    // nothing new.
                    return null;
                }

                // Show a new message box. Parameters are:
                // SenderName(String), Message(String), Options(String, one per argument), CanChangeChoice(Bool)

                // SenderName (String)
                string SenderName = "";
                // Missing or non-String sender and message arguments become empty strings instead
                // of errors.
                if (Arguments.ValueList.Count > 0)
                {
                    if (Arguments.ValueList[0].Type == C2ScriptVariable.EType.String)
                    {
                        SenderName = Arguments.ValueList[0].ValueString;
                    }
                }

                // Message (String)
                string Message = "";
                if (Arguments.ValueList.Count > 1)
                {
                    if (Arguments.ValueList[1].Type == C2ScriptVariable.EType.String)
                    {
                        Message = Arguments.ValueList[1].ValueString;
                    }
                }

                // Find out how many options there are.
                List<string> Options = new List<string>();
                bool CanChangeChoices = true;
                // Options are read from the third argument on. Collection stops at the first
                // non-String value, which sets CanChangeChoices and ends the loop. For example,
                // ("Guard", "Halt", "Yes", "No", 0) gives the options Yes and No with changes
                // turned off.
                for (int i = 2; i < Arguments.ValueList.Count; ++i)
                {
                    if (Arguments.ValueList[i].Type == C2ScriptVariable.EType.String)
                    {
                        Options.Add(Arguments.ValueList[i].ValueString);
                    }
                    else
                    {
                        // Any arguments after this value are ignored. If none is given,
                        // CanChangeChoices stays true.
                        CanChangeChoices = Arguments.ValueList[i].GetValueBool();
                        break;
                    }
                }

                // Show the message.
                PlayState.CharacterDialog.ShowMessage(UIMessageOverlay.EPosition.Bottom, false, SenderName, Message, Options.ToArray(), CanChangeChoices);

                // Begin waiting.                
                Caller.FunctionProperties.Add("_Waiting", new C2ScriptVariable(0.0f));
                // Waiting starts on the same call that shows the message, so the script stops
                // until a later call finds the dialog closed.
                Caller.Wait = true;
            }

            // No return value.
            return null;
        }

        /// <summary>
        /// Loads a portrait into one of two dialog slots. Only the exact, case-sensitive strings
        /// Left and Right are recognised; they map to slots 0 and 1.
        /// </summary>
        public static C2ScriptVariable ShowPortrait(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get the playstate.
            // Get State.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play ShowPortrait returns silently.
            if (PlayState == null)
            {
                return null;
            }

            // Make sure we have 2 arguments, Location and TextureSource.
            if (Arguments.ValueList.Count < 2)
            {
                // Both location and texture source are required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": ShowPortrait() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // What do the arguments mean?

            // Location
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                Globals.Console.Print("Script \"" + Caller.FileName + "\": ShowPortrait() failed, expected String type for Location.", Color.Coral);
                return null;
            }
            // The location is compared below with exact string equality, so "left" in lower case
            // is not recognised.
            string Location = Arguments.ValueList[0].ValueString;

            // TextureSource
            if (Arguments.ValueList[1].Type != C2ScriptVariable.EType.String)
            {
                Globals.Console.Print("Script \"" + Caller.FileName + "\": ShowPortrait() failed, expected String type for TextureSource.", Color.Coral);
                return null;
            }
            // The texture source goes to the dialog unchanged, with no extension added.
            string TextureSource = Arguments.ValueList[1].ValueString;

            // Tell the portrait to show.
            if (Location == "Left")
            {
                PlayState.CharacterDialog.ShowPortrait(0, TextureSource);
            }
            else if (Location == "Right")
            {
                PlayState.CharacterDialog.ShowPortrait(1, TextureSource);
            }
            else
            {
                // An unknown location prints an error but still returns null like every other
                // path, so the script continues.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": ShowPortrait() failed, unrecognized value sent to Location.", Color.Coral);
            }

            // No return value.
            return null;
        }

        /// <summary>
        /// Hides a portrait by slot. It accepts the same Left and Right names as ShowPortrait plus
        /// All, which hides both slots.
        /// </summary>
        public static C2ScriptVariable HidePortrait(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get the playstate.
            // Get State.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play HidePortrait returns silently.
            if (PlayState == null)
            {
                return null;
            }

            // Make sure we have 1 arguments, Location.
            if (Arguments.ValueList.Count < 1)
            {
                // The location argument is required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": HidePortrait() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // What do the arguments mean?

            // Location
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // This type-check message names MoveCamera although it is printed by HidePortrait.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": MoveCamera() failed, expected String type for Location.", Color.Coral);
                return null;
            }
            string Location = Arguments.ValueList[0].ValueString;

            // Tell the portrait to hide.
            if (Location == "Left")
            {
                PlayState.CharacterDialog.HidePortrait(0);
            }
            else if (Location == "Right")
            {
                PlayState.CharacterDialog.HidePortrait(1);
            }
            else if (Location == "All")
            {
                // All hides both slots in turn, slot 0 and then slot 1.
                PlayState.CharacterDialog.HidePortrait(0);
                PlayState.CharacterDialog.HidePortrait(1);
            }
            else
            {
                // An unrecognised location only prints an error; neither portrait changes.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": HidePortrait() failed, unrecognized value sent to Location.", Color.Coral);
            }

            // No return value.
            return null;
        }

        /// <summary>
        /// Plays a song through the framework's MediaPlayer. It does not need a play state, so it
        /// also runs from scripts outside play.
        /// </summary>
        public static C2ScriptVariable PlaySong(C2Script Caller, C2ScriptVariable Arguments)
        {
            // The song source is required.
            if (Arguments.ValueList.Count < 1)
            {
                Globals.Console.Print("Script \"" + Caller.FileName + "\": PlaySong failed, not enough arguments.", Color.Coral);
                return null;
            }
            
            // Load the song via the ResourceManager. It will be a filename, not the actual source.
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The type warning is printed, and execution then continues to the load with the
                // argument's ValueString.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": PlaySong failed, expected String for SongSource.", Color.Coral);
            }
            // The argument is a resource file name resolved by the resource manager, not song
            // data.
            Song s = Globals.ResourceManager.LoadSong(Arguments.ValueList[0].ValueString);
            if (s == null)
            {
                // The failure message includes the requested name to help trace a wrong path.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": PlaySong failed, could not load song file \"" + Arguments.ValueList[0].ValueString + "\".", Color.Coral);
                return null;
            }

            // Play the song.
            MediaPlayer.Play(s);

            // Nothing is returned; MediaPlayer.Play begins playback of the loaded song.
            return null;
        }

        /// <summary>
        /// MediaPlayer.Stop acts on whatever the framework media player is playing, whichever
        /// script started it.
        /// </summary>
        public static C2ScriptVariable StopSong(C2Script Caller, C2ScriptVariable Arguments)
        {
            MediaPlayer.Stop();

            // No return value.
            return null;
        }

        /// <summary>
        /// Sets volume through the scene of the caller's game object, not the play state. Both
        /// arguments must be Float, and anything else is ignored without a message.
        /// </summary>
        public static C2ScriptVariable SetSongVolume(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Fewer than two arguments makes this a silent no-op.
            if (Arguments.ValueList.Count > 1)
            {
                if (Arguments.ValueList[0].Type == C2ScriptVariable.EType.Float && Arguments.ValueList[1].Type == C2ScriptVariable.EType.Float)
                {
                    // The two floats are passed in script order; their meaning is defined by
                    // Scene.SetSongVolume.
                    Caller.GameObject.Scene.SetSongVolume(Arguments.ValueList[0].ValueFloat, Arguments.ValueList[1].ValueFloat);
                }
            }
            return null;
        }

        /// <summary>
        /// Sets Frozen on the player controller behavior. A missing controller makes this a no-op.
        /// </summary>
        public static C2ScriptVariable FreezePlayerMovement(C2Script Caller, C2ScriptVariable Arguments)
        {
            if (Globals.PlayerControllerBehavior != null)
            {
                Globals.PlayerControllerBehavior.Frozen = true;
            }

            // No return value.
            return null;
        }

        /// <summary>
        /// Clears Frozen on the player controller, reversing FreezePlayerMovement.
        /// </summary>
        public static C2ScriptVariable UnfreezePlayerMovement(C2Script Caller, C2ScriptVariable Arguments)
        {
            if (Globals.PlayerControllerBehavior != null)
            {
                Globals.PlayerControllerBehavior.Frozen = false;
            }

            // No return value.
            return null;
        }

        /// <summary>
        /// Returns the player's count for an item ID. A missing or non-String ID is passed on as
        /// null rather than rejected here.
        /// </summary>
        public static C2ScriptVariable GetItemCount(C2Script Caller, C2ScriptVariable Arguments)
        {
            string ID = null;
            if (Arguments.ValueList.Count > 0)
            {
                if (Arguments.ValueList[0].Type == C2ScriptVariable.EType.String)
                {
                    ID = Arguments.ValueList[0].ValueString;
                }
            }

            // The count is wrapped directly, so the script gets whatever number type
            // PlayerState.GetItemCount returns.
            return new C2ScriptVariable(Globals.PlayerState.GetItemCount(ID));
        }

        /// <summary>
        /// Adds an amount of an item to the player's inventory. ID and Amount are both optional
        /// here: a missing ID is passed as null and a missing or non-Int amount as 0.
        /// </summary>
        public static C2ScriptVariable AddItem(C2Script Caller, C2ScriptVariable Arguments)
        {
            string ID = null;
            if (Arguments.ValueList.Count > 0)
            {
                if (Arguments.ValueList[0].Type == C2ScriptVariable.EType.String)
                {
                    ID = Arguments.ValueList[0].ValueString;
                }
            }

            // A Float amount such as 2.0 is not accepted and leaves Amount at 0.
            int Amount = 0;
            if (Arguments.ValueList.Count > 1)
            {
                if (Arguments.ValueList[1].Type == C2ScriptVariable.EType.Int)
                {
                    Amount = Arguments.ValueList[1].ValueInt;
                }
            }

            // The third argument to AddItem is always true for script calls.
            Globals.PlayerState.AddItem(ID, Amount, true);

            // No return value.
            return null;
        }

        /// <summary>
        /// Removes an amount of an item, with the same defaults as AddItem: a null ID and an amount
        /// of 0 when the arguments are missing or of the wrong type.
        /// </summary>
        public static C2ScriptVariable RemoveItem(C2Script Caller, C2ScriptVariable Arguments)
        {
            string ID = null;
            if (Arguments.ValueList.Count > 0)
            {
                if (Arguments.ValueList[0].Type == C2ScriptVariable.EType.String)
                {
                    ID = Arguments.ValueList[0].ValueString;
                }
            }

            // Amount stays 0 unless the second argument is an Int.
            int Amount = 0;
            if (Arguments.ValueList.Count > 1)
            {
                if (Arguments.ValueList[1].Type == C2ScriptVariable.EType.Int)
                {
                    Amount = Arguments.ValueList[1].ValueInt;
                }
            }

            // Bounds such as removing more than the player holds are left to
            // PlayerState.RemoveItem.
            Globals.PlayerState.RemoveItem(ID, Amount);

            // No return value.
            return null;
        }

        /// <summary>
        /// Returns the name of the object whose script is running. It reads Caller.GameObject
        /// directly and takes no arguments.
        /// </summary>
        public static C2ScriptVariable GetThisGameObjectName(C2Script Caller, C2ScriptVariable Arguments)
        {
            return new C2ScriptVariable(Caller.GameObject.Name);
        }

        /// <summary>
        /// Returns the object with an exact name as an Object-type variable, which other functions
        /// in this file accept wherever _GetGameObject is used.
        /// </summary>
        public static C2ScriptVariable FindGameObjectWithName(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get State.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play FindGameObjectWithName returns null before any lookup.
            if (PlayState == null)
            {
                return null;
            }

            // Make sure we have at least one parameter, ObjectName.
            if (Arguments.ValueList.Count < 1)
            {
                // The name argument is required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": FindGameObjectWithName() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // Get the object name.
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The name must be a String; passing an object here is rejected even though other
                // functions accept both forms.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": FindGameObjectWithName() failed, expected String for Name.", Color.Coral);
                return null;
            }
            string Name = Arguments.ValueList[0].ValueString;

            // Ask the scene for a pointer to the object with the specified name. It might not
            // exist yet, so make sure it exists before doing anything.
            CGameObject GameObject = PlayState.Scene.FindGameObjectWithName(Name);
            if (GameObject == null)
            {
                // Not finding the object is only a warning in lighter coral, because scripts may
                // look up objects that are not spawned yet; the script receives null.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": FindGameObjectWithName() warning, could not find CGameObject with Name.", Color.LightCoral);
                return null;
            }

            // Return it.
            return new C2ScriptVariable( GameObject );
        }

        /// <summary>
        /// Tag counterpart of FindGameObjectWithName, returning the object the scene's tag search
        /// yields.
        /// </summary>
        public static C2ScriptVariable FindGameObjectWithTag(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get State.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play FindGameObjectWithTag returns null.
            if (PlayState == null)
            {
                return null;
            }

            // Make sure we have at least one parameter, Tag.
            if (Arguments.ValueList.Count < 1)
            {
                // The tag argument is required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": FindGameObjectWithTag() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // Get the object tag.
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The tag must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": FindGameObjectWithTag() failed, expected String for Tag.", Color.Coral);
                return null;
            }
            string Tag = Arguments.ValueList[0].ValueString;

            // Ask the scene for a pointer to the object with the specified tag. It might not
            // exist yet, so make sure it exists before doing anything.
            CGameObject GameObject = PlayState.Scene.FindGameObjectWithTag(Tag);
            if (GameObject == null)
            {
                // This warning reuses the FindGameObjectWithName label while reporting a tag
                // search.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": FindGameObjectWithName() warning, could not find CGameObject with Tag.", Color.LightCoral);
                return null;
            }

            // Return it.
            return new C2ScriptVariable(GameObject);
        }

        /// <summary>
        /// Returns how many objects share an exact name. Unlike the single-object search it never
        /// warns, so a count of 0 is an ordinary result.
        /// </summary>
        public static C2ScriptVariable GetNumberOfGameObjectsWithName(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get State.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play the result is null, not 0.
            if (PlayState == null)
            {
                return null;
            }

            // Make sure we have at least one parameter, ObjectName.
            if (Arguments.ValueList.Count < 1)
            {
                // The name argument is required; without it the result is null.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": GetNumberOfGameObjectsWithName() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // Get the object name.
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The name must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": GetNumberOfGameObjectsWithName() failed, expected String for Name.", Color.Coral);
                return null;
            }
            string Name = Arguments.ValueList[0].ValueString;

            // Search for game objects with this name.
            CGameObject[] GameObjects = PlayState.Scene.FindGameObjectsWithName(Name);

            // Length is read directly on the returned array, so a search with no matches gives 0.
            return new C2ScriptVariable(GameObjects.Length);
        }

        /// <summary>
        /// Tag counterpart of GetNumberOfGameObjectsWithName; a tag with no matches gives 0.
        /// </summary>
        public static C2ScriptVariable GetNumberOfGameObjectsWithTag(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get State.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play the result is null rather than 0.
            if (PlayState == null)
            {
                return null;
            }

            // Make sure we have at least one parameter, Tag.
            if (Arguments.ValueList.Count < 1)
            {
                // The tag argument is required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": GetNumberOfGameObjectsWithTag() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // Get the object tag.
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The tag must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": GetNumberOfGameObjectsWithTag() failed, expected String for Tag.", Color.Coral);
                return null;
            }
            string Tag = Arguments.ValueList[0].ValueString;

            // Search for game objects with this tag.
            CGameObject[] GameObjects = PlayState.Scene.FindGameObjectsWithTag(Tag);

            // Return the count.
            return new C2ScriptVariable(GameObjects.Length);
        }

        /// <summary>
        /// Spawns a prefab at another object's world position. The spawn point may be an object
        /// variable or a name, resolved through _GetGameObject.
        /// </summary>
        public static C2ScriptVariable SpawnGameObjectPrefab(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get state.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play SpawnGameObjectPrefab returns silently.
            if (PlayState == null)
            {
                return null;
            }

            // Make sure we have at least 2 arguments, PrefabSource, SpawnPoint.
            if (Arguments.ValueList.Count < 2)
            {
                // Both the prefab source and the spawn point are required; the error messages say
                // SpawnPrefab.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": SpawnPrefab() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // What do the arguments mean?

            // PrefabSource
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The prefab source must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": SpawnPrefab() failed, expected String for PrefabSource.", Color.Coral);
                return null;
            }
            string PrefabSource = Arguments.ValueList[0].ValueString;

            // Make sure the file extension is appended.
            if (!PrefabSource.ToLower().EndsWith(".prefab"))
            {
                // The extension check ignores case, so "Crate.PREFAB" is kept as written while
                // "Crate" becomes "Crate.prefab".
                PrefabSource += ".prefab";
            }

            // SpawnPosition
            CGameObject SpawnPosition = _GetGameObject(PlayState.Scene, Arguments.ValueList[1]);
            if (SpawnPosition == null)
            {
                // An unresolved spawn point stops the spawn entirely; there is no fallback to the
                // caller's position.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": SpawnPrefab() failed, could not resolve TargetGameObject.", Color.Coral);
                return null;
            }

            // Create the prefab.
            CGameObject ObjectCreated = PlayState.Scene.SpawnPrefab(PrefabSource, true, null, null, SpawnPosition.LocationWorld);

            // We really don't want to pass a pointer to a game object to a script since it can mean a lot of things and can cause
            // memory leak problems or other weirdness.
            return null;
        }

        /// <summary>
        /// Deactivates every object with an exact name, and also clears each one's Parent.
        /// </summary>
        public static C2ScriptVariable DeleteGameObjectsWithName(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get state.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play nothing is deleted.
            if (PlayState == null)
            {
                return null;
            }

            // Make sure we have at least 1 argument, Name.
            if (Arguments.ValueList.Count < 1)
            {
                // The name argument is required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": DeleteGameObjectsWithName() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // What do the arguments mean?

            // Name
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The type message says Tag although this function matches by name.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": DeleteGameObjectsWithName() failed, expected String for Tag.", Color.Coral);
                return null;
            }
            string ObjectName = Arguments.ValueList[0].ValueString;

            // Every match is handled, not just the first; a name with no matches leaves the loop
            // empty.
            CGameObject[] Objects = PlayState.Scene.FindGameObjectsWithName(ObjectName);
            for (int i = 0; i < Objects.Length; ++i)
            {
                // Parent is cleared before Active is set false. The tag version below only
                // deactivates and leaves Parent as it was.
                Objects[i].Parent = null;
                Objects[i].Active = false;
            }

            return null;
        }

        /// <summary>
        /// Deactivates every object carrying a tag. Unlike the name version, it does not clear
        /// Parent.
        /// </summary>
        public static C2ScriptVariable DeleteGameObjectsWithTag(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get state.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play nothing is deleted.
            if (PlayState == null)
            {
                return null;
            }

            // Make sure we have at least 1 argument, Tag.
            if (Arguments.ValueList.Count < 1)
            {
                // The tag argument is required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": DeleteGameObjectsWithTag() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // What do the arguments mean?

            // Tag
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The tag must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": DeleteGameObjectsWithTag() failed, expected String for Tag.", Color.Coral);
                return null;
            }
            string ObjectTag = Arguments.ValueList[0].ValueString;

            // Each object returned by the tag search is deactivated; an empty result changes
            // nothing.
            CGameObject[] Objects = PlayState.Scene.FindGameObjectsWithTag(ObjectTag);
            for (int i = 0; i < Objects.Length; ++i)
            {
                Objects[i].Active = false;
            }

            return null;
        }

        /// <summary>
        /// Moves an object, given as an object or a name, either to X, Y values or onto another
        /// object's world position.
        /// </summary>
        public static C2ScriptVariable SetGameObjectLocation(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get state.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play SetGameObjectLocation returns silently.
            if (PlayState == null)
            {
                return null;
            }

            // Get the object.
            CGameObject Object = _GetGameObject(PlayState.Scene, Arguments.ValueList[0]);
            // The first argument is read before any count check, so it must be present.
            if (Object == null)
            {
                Globals.Console.Print("Script \"" + Caller.FileName + "\": SetGameObjectPosition() failed, could not resolve GameObject.", Color.Coral);
                return null;
            }

            // Set the position.
            Vector2 NewPosition = Object.Location;            
            // The type of the second argument picks the mode: values passing IsValueFloat mean
            // coordinates, and anything else is resolved as a target object or name.
            if (Arguments.ValueList[1].IsValueFloat())
            {
                // Make sure we have enough arguments
                if (Arguments.ValueList.Count < 3)
                {
                    // Coordinate mode needs X and Y, so three arguments in all; object mode needs
                    // only two.
                    Globals.Console.Print("Script \"" + Caller.FileName + "\": SetGameObjectPosition() failed, not enough arguments.", Color.Coral);
                    return null;
                }

                // GetValueFloat receives the current coordinate as its argument, for both X and Y.
                NewPosition.X = Arguments.ValueList[1].GetValueFloat(NewPosition.X);
                NewPosition.Y = Arguments.ValueList[2].GetValueFloat(NewPosition.Y);
            }
            else
            {
                CGameObject RelativeObject = _GetGameObject(PlayState.Scene, Arguments.ValueList[1]);
                if (RelativeObject == null)
                {
                    Globals.Console.Print("Script \"" + Caller.FileName + "\": SetGameObjectPosition() failed, could not resolve TargetGameObject.", Color.Coral);
                    return null;
                }
                // The target's LocationWorld is copied into this object's Location on the next
                // step.
                NewPosition = RelativeObject.LocationWorld;
            }
            // The position is written once after either branch, so a failed check above leaves the
            // object where it was.
            Object.Location = NewPosition;

            // No return type.
            return null;
        }

        /// <summary>
        /// Sets an object's velocity from two numbers. When the second argument fails IsValueFloat
        /// the velocity is written back unchanged, without a message.
        /// </summary>
        public static C2ScriptVariable SetGameObjectVelocity(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get state.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play SetGameObjectVelocity returns silently.
            if (PlayState == null)
            {
                return null;
            }

            // Make sure we have enough parameters to continue:
            if (Arguments.ValueList.Count < 3)
            {
                // Object, X and Y are all required before anything is resolved.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": SetGameObjectVelocity() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // Get the object.
            CGameObject Object = _GetGameObject(PlayState.Scene, Arguments.ValueList[0]);
            if (Object == null)
            {
                // The object can be given as an object variable or a name.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": SetGameObjectVelocity() failed, could not resolve GameObject.", Color.Coral);
                return null;
            }

            // Set the velocity.
            Vector2 NewVelocity = Object.Velocity;
            if (Arguments.ValueList[1].IsValueFloat())
            {
                // Both components pass through an int cast, so 2.7 becomes 2 and -0.5 becomes 0
                // before being stored in the float vector.
                NewVelocity.X = (int)Arguments.ValueList[1].GetValueFloat(NewVelocity.X);
                NewVelocity.Y = (int)Arguments.ValueList[2].GetValueFloat(NewVelocity.Y);
            }
            // The vector is assigned back once, after both components are set.
            Object.Velocity = NewVelocity;

            // No return type.
            return null;
        }

        /// <summary>
        /// Creates an ANMoveGameObject that moves an object toward another object's world position
        /// over a duration, with an optional speed.
        /// </summary>
        public static C2ScriptVariable AddMoveGameObjectAnimator(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get state.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play no animator is created.
            if (PlayState == null)
            {
                return null;
            }

            // Make sure we have at least 3 arguments.
            if (Arguments.ValueList.Count < 3)
            {
                // The object, the target and the duration are required; speed is optional.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": AddMoveGameObjectAnimator() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // What do the arguments mean?

            // The object to animate
            CGameObject GameObject = _GetGameObject(PlayState.Scene, Arguments.ValueList[0]);
            if (GameObject == null)
            {
                // The object to move can be given as an object variable or a name.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": AddMoveGameObjectAnimator() failed, could not resolve GameObject.", Color.Coral);
                return null;
            }

            // TargetPosition
            CGameObject TargetPosition = _GetGameObject(PlayState.Scene, Arguments.ValueList[1]);
            if (TargetPosition == null)
            {
                // The target can also be an object or a name; only its LocationWorld at this
                // moment is used.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": AddMoveGameObjectAnimator() failed, could not resolve TargetGameObject.", Color.Coral);
                return null;
            }

            // Duration
            if (Arguments.ValueList[2].Type != C2ScriptVariable.EType.Int &&
                Arguments.ValueList[2].Type != C2ScriptVariable.EType.Float)
            {
                // Int is accepted too, despite the Float wording in the message.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": AddMoveGameObjectAnimator() failed, expected Float for Duration.", Color.Coral);
                return null;
            }
            // GetValueFloat receives 10.0 as its argument for the duration.
            float Duration = Arguments.ValueList[2].GetValueFloat(10.0f);

            // Speed
            float Speed = 0;
            // The optional speed is read only when it is a Float; an Int speed such as 3 leaves
            // Speed at 0.
            if (Arguments.ValueList.Count > 3)
            {
                if (Arguments.ValueList[3].Type == C2ScriptVariable.EType.Float)
                {
                    Speed = Arguments.ValueList[3].ValueFloat;
                }
            }

            // A speed of 0, whether given or defaulted, selects the constructor without a speed,
            // so 0 cannot be passed as a real speed.
            if (Speed == 0)
            {
                // The new animator is not stored here; the object to animate is passed to its
                // constructor.
                new Wellalor.Game.Animator.ANMoveGameObject(GameObject, TargetPosition.LocationWorld, Duration);
            }
            else
            {
                new Wellalor.Game.Animator.ANMoveGameObject(GameObject, TargetPosition.LocationWorld, Duration, Speed);
            }
            
            // No return type.
            return null;
        }

        /// <summary>
        /// Creates an ANMoveCharacter that walks a character to the X coordinate of a target,
        /// playing a named animation, with a stairs flag and a move speed.
        /// </summary>
        public static C2ScriptVariable AddMoveCharacterAnimator(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get state.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play no animator is created.
            if (PlayState == null)
            {
                return null;
            }

            // Make sure we have enough arguments.
            if (Arguments.ValueList.Count < 5)
            {
                // Five arguments are required, so MoveSpeed is always supplied.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": AddMoveCharacterAnimator() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // What do the arguments mean?

            // The object to animate
            CGameObject GameObject = _GetGameObject(PlayState.Scene, Arguments.ValueList[0]);
            if (GameObject == null)
            {
                // The character can be given as an object variable or a name.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": AddMoveCharacterAnimator() failed, could not resolve GameObject.", Color.Coral);
                return null;
            }

            // TargetPosition
            CGameObject TargetPosition = _GetGameObject(PlayState.Scene, Arguments.ValueList[1]);
            if (TargetPosition == null)
            {
                // The target's LocationWorld supplies the destination; its Y value is not used.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": AddMoveCharacterAnimator() failed, could not resolve TargetGameObject.", Color.Coral);
                return null;
            }

            // Target Animation
            if (Arguments.ValueList[2].Type != C2ScriptVariable.EType.String)
            {
                // The animation name must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": AddMoveCharacterAnimator() failed, invalid parameter supplied for Animation, expected a variable of type String.", Color.Coral);
                return null;
            }
            String Animation = Arguments.ValueList[2].ValueString;
            
            // TryToMountStairs
            if (Arguments.ValueList[3].Type != C2ScriptVariable.EType.Int && 
                Arguments.ValueList[3].Type != C2ScriptVariable.EType.Float)
            {
                // The stairs flag must be numeric and is read with GetValueBool.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": AddMoveCharacterAnimator() failed, invalid parameter supplied for TryToMountStairs, expected a variable of type Int or Float.", Color.Coral);
                return null;
            }
            // GetValueBool converts the numeric flag into the stairs setting.
            bool TryToMountStairs = Arguments.ValueList[3].GetValueBool();

            // MoveSpeed
            float MoveSpeed = -1;
            if (Arguments.ValueList.Count > 4)
            {
                if (Arguments.ValueList[4].IsValueFloat() == false)
                {
                    // A MoveSpeed that fails IsValueFloat rejects the whole call; no animator is
                    // made.
                    Globals.Console.Print("Script \"" + Caller.FileName + "\": AddMoveCharacterAnimator() failed, expected Float for MoveSpeed.", Color.Coral);
                    return null;
                }
                // GetValueFloat receives 10.0 as its argument for the speed.
                MoveSpeed = Arguments.ValueList[4].GetValueFloat(10.0f);
            }

            // Only the target's X is passed, so characters are moved horizontally toward it.
            new Wellalor.Game.Animator.ANMoveCharacter(GameObject, TargetPosition.LocationWorld.X, Animation, TryToMountStairs, MoveSpeed);

            // No return type.
            return null;
        }


        /// <summary>
        /// Creates an ANAnimateCharacter that plays a named animation on an object, with an
        /// optional special type number.
        /// </summary>
        public static C2ScriptVariable AddAnimateCharacterAnimator(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get state.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play no animator is created.
            if (PlayState == null)
            {
                return null;
            }

            // Make sure we have at least 2 arguments.
            if (Arguments.ValueList.Count < 2)
            {
                // The object and the animation name are required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": AddAnimateCharacterAnimator() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // What do the arguments mean?

            // The object to animate
            CGameObject GameObject = _GetGameObject(PlayState.Scene, Arguments.ValueList[0]);
            if (GameObject == null)
            {
                // The object can be given as an object variable or a name.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": AddAnimateCharacterAnimator() failed, could not resolve GameObject.", Color.Coral);
                return null;
            }

            // Animation
            if (Arguments.ValueList[1].Type != C2ScriptVariable.EType.String)
            {
                // The animation name must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": AddAnimateCharacterAnimator() failed, expected String for AnimationName.", Color.Coral);
                return null;
            }
            string AnimationName = Arguments.ValueList[1].ValueString;
            
            // Setup the type.
            int SpecialAnimationType = 0;
            // The third argument's type is not checked; GetValueInt converts whatever is given,
            // and a missing argument leaves 0.
            if (Arguments.ValueList.Count > 2)
            {
                SpecialAnimationType = Arguments.ValueList[2].GetValueInt();
            }

            // The animator is constructed with the object, the name and the type; nothing is kept
            // here.
            new Wellalor.Game.Animator.ANAnimateCharacter(GameObject, AnimationName, SpecialAnimationType);

            // No return type.
            return null;
        }

        public static C2ScriptVariable AddWaitAnimator(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get state.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play no animator is created.
            if (PlayState == null)
            {
                return null;
            }

            // Make sure we have at least 2 arguments.
            if (Arguments.ValueList.Count < 2)
            {
                // The object and the duration are required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": AddWaitAnimator() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // What do the arguments mean?

            // The object to animate
            CGameObject GameObject = _GetGameObject(PlayState.Scene, Arguments.ValueList[0]);
            if (GameObject == null)
            {
                // The object can be given as an object variable or a name.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": AddWaitAnimator() failed, could not resolve GameObject.", Color.Coral);
                return null;
            }

            // Duration
            if (Arguments.ValueList[1].IsValueFloat() == false)
            {
                // The duration must pass IsValueFloat.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": AddWaitAnimator() failed, expected Float for Duration.", Color.Coral);
                return null;
            }
            // GetValueFloat receives 1.0 as its argument for the duration.
            float Duration = Arguments.ValueList[1].GetValueFloat(1.0f);

            // The ANWait is constructed with the object and duration and not stored here.
            new Wellalor.Game.Animator.ANWait(GameObject, Duration);

            // No return type.
            return null;
        }

        /// <summary>
        /// Pauses the script while an object still has animators. No state is stored, so each call
        /// simply re-checks the count, and the first call that finds zero lets the script continue.
        /// </summary>
        public static C2ScriptVariable WaitForAnimators(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get state.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play WaitForAnimators never sets Wait, so the script continues.
            if (PlayState == null)
            {
                return null;
            }

            // Make sure we have at least 1 argument.
            if (Arguments.ValueList.Count < 1)
            {
                // The messages name WaitForAnimatorsToFinish, which differs from the registered
                // name WaitForAnimators.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": WaitForAnimatorsToFinish() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // What do the arguments mean?

            // The animated object
            CGameObject GameObject = _GetGameObject(PlayState.Scene, Arguments.ValueList[0]);
            if (GameObject == null)
            {
                // An unresolved object prints an error and does not wait.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": WaitForAnimatorsToFinish() failed, could not resolve GameObject.", Color.Coral);
                return null;
            }

            // If there are animators, tell the script to wait.
            if (GameObject.GetAnimatorCount() > 0)
            {
                // Wait is set only while animators remain; with zero the script moves on during
                // this same call.
                Caller.Wait = true;
            }

            // No return type.
            return null;
        }

        /// <summary>
        /// Removes every animator from an object, so a WaitForAnimators on it finds zero on its
        /// next call.
        /// </summary>
        public static C2ScriptVariable ClearAnimators(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get state.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play ClearAnimators returns silently.
            if (PlayState == null)
            {
                return null;
            }

            // What do the arguments mean?

            // The animated object
            CGameObject GameObject = _GetGameObject(PlayState.Scene, Arguments.ValueList[0]);
            if (GameObject == null)
            {
                // An unresolved object is reported and nothing is cleared.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": ClearAnimators() failed, could not resolve GameObject.", Color.Coral);
                return null;
            }

            // Clear the animators, no turning back now!
            GameObject.ClearAnimators();

            // No return type.
            return null;
        }

        /// <summary>
        /// Stops the player camera following its target by clearing Connected on its
        /// BECameraController. It does not need a play state.
        /// </summary>
        public static C2ScriptVariable DisconnectCamera(C2Script Caller, C2ScriptVariable Arguments)
        {

            // Find the camera behavior.
            BECameraController Camera = Globals.PlayerCameraGameObject.FindBehavior(BECameraController.TypeCode) as BECameraController;
            // A camera object without the controller is skipped silently.
            if (Camera != null)
            {
                Camera.Connected = false;
            }

            // No return type.
            return null;
        }

        /// <summary>
        /// Points the player camera at another object and turns following back on.
        /// </summary>
        public static C2ScriptVariable ConnectCamera(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get state.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play ConnectCamera returns silently.
            if (PlayState == null)
            {
                return null;
            }

            // Make sure we have at least 1 argument, Object
            if (Arguments.ValueList.Count < 1)
            {
                // The target argument is required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": ConnectCamera() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // Find the target.
            CGameObject TargetObject = _GetGameObject(PlayState.Scene, Arguments.ValueList[0]);
            if (TargetObject == null)
            {
                // The target can be an object variable or a name.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": ConnectCamera() failed, could not resolve TargetGameObject.", Color.Coral);
                return null;
            }
                        
            // Find the player camera's object
            BECameraController Behavior = Globals.PlayerCameraGameObject.FindBehavior(BECameraController.TypeCode) as BECameraController;
            if (Behavior == null)
            {
                // A missing controller is reported here, whereas DisconnectCamera skips it
                // silently.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": ConnectCamera() failed, could not find BECameraController.", Color.Coral);
                return null;
            }

            // Connected and TargetGameObject are both set, so this also undoes an earlier
            // DisconnectCamera.
            Behavior.Connected = true;
            Behavior.TargetGameObject = TargetObject;

            // No return type.
            return null;
        }

        /// <summary>
        /// Sets the camera to follow the player game object again, reconnecting it if it was
        /// disconnected.
        /// </summary>
        public static C2ScriptVariable ResetCamera(C2Script Caller, C2ScriptVariable Arguments)
        {            
            // Find the camera behavior.
            BECameraController Camera = Globals.PlayerCameraGameObject.FindBehavior(BECameraController.TypeCode) as BECameraController;
            if (Camera != null)
            {
                // Reset it.
                Camera.Connected = true;
                // The target is Globals.PlayerGameObject as it is at the time of the call.
                Camera.TargetGameObject = Globals.PlayerGameObject;
            }

            // No return type.
            return null;
        }

        /// <summary>
        /// Starts a camera shake. Both values must be Float literals, so 2 is rejected while 2.0 is
        /// accepted.
        /// </summary>
        public static C2ScriptVariable ShakeCamera(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get state.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play no shake starts.
            if (PlayState == null)
            {
                return null;
            }

            // Make sure we have at least 2 arguments, Duration and Strength
            if (Arguments.ValueList.Count < 2)
            {
                // Duration comes first and Strength second in the script call.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": ShakeCamera() failed, not enough arguments.", Color.Coral);
                return null;
            }
            
            // Get duration.
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.Float)
            {
                Globals.Console.Print("Script \"" + Caller.FileName + "\": ShakeCamera() failed, expected float for duration.", Color.Coral);
                return null;
            }
            // The duration is read directly from ValueFloat.
            float Duration = Arguments.ValueList[0].ValueFloat;
            
            // Get shake strength.
            if (Arguments.ValueList[1].Type != C2ScriptVariable.EType.Float)
            {
                Globals.Console.Print("Script \"" + Caller.FileName + "\": ShakeCamera() failed, expected float for strength.", Color.Coral);
                return null;
            }
            // The strength is read directly from ValueFloat.
            float Strength = Arguments.ValueList[1].ValueFloat;

            // Find the player camera's object
            BECameraController Behavior = Globals.PlayerCameraGameObject.FindBehavior(BECameraController.TypeCode) as BECameraController;
            if (Behavior == null)
            {
                // The message here names ConnectCamera although ShakeCamera prints it.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": ConnectCamera() failed, could not find BECameraController.", Color.Coral);
                return null;
            }

            // Shake takes strength first, the reverse of the script's argument order.
            Behavior.Shake(Strength, Duration);

            // No return type.
            return null;
        }

        /// <summary>
        /// Asks the scene to move to another room at a named destination, optionally keeping the
        /// player's speed and velocity.
        /// </summary>
        public static C2ScriptVariable ChangeRoom(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get state.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play ChangeRoom returns silently.
            if (PlayState == null)
            {
                return null;
            }

            // Make sure we have at least 2 arguments, RoomSource and Destination
            if (Arguments.ValueList.Count < 2)
            {
                // The error messages say MoveCharacter although this is ChangeRoom.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": MoveCharacter() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // What do the arguments mean?

            // Room source
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The room source must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": MoveCharacter() failed, expected String for RoomSource.", Color.Coral);
                return null;
            }
            string RoomSource = Arguments.ValueList[0].ValueString;

            // Make sure the file extension is appended.
            if (!RoomSource.ToLower().EndsWith(".room"))
            {
                // The extension check ignores case, so "Lab.ROOM" is kept and "Lab" becomes
                // "Lab.room".
                RoomSource += ".room";
            }

            // Destination
            if (Arguments.ValueList[1].Type != C2ScriptVariable.EType.String)
            {
                // The destination must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": MoveCharacter() failed, expected String for SpawnPoint.", Color.Coral);
                return null;
            }
            string Destination = Arguments.ValueList[1].ValueString;

            // Should we preserve the player speed / velocity? (Default to no)
            bool PreservePlayerState = false;

            // An optional third argument is read with GetValueBool; without it the player state is
            // not preserved.
            if (Arguments.ValueList.Count > 2)
            {
                PreservePlayerState = Arguments.ValueList[2].GetValueBool();
            }

            // Change rooms.
            PlayState.Scene.SetNextRoom(RoomSource, Destination, Vector2.Zero, Vector2.Zero, PreservePlayerState);

            // No return type.
            return null;
        }

        /// <summary>
        /// Plays a loaded sound effect either on a game object or on the scene. Four arguments are
        /// required: source, owner, volume and loop flag.
        /// </summary>
        public static C2ScriptVariable PlaySoundEffect(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get state.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play no sound plays.
            if (PlayState == null)
            {
                return null;
            }

            // Make sure we have at least 4 arguments, Source, Parent, Volume and Loop.
            if (Arguments.ValueList.Count < 4)
            {
                // All four arguments are required, even for a non-looping global sound.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": PlaySoundEffect() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // SoundEffectSource
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The sound source must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": PlaySoundEffect() failed, expected String for SoundEffectSource.", Color.Coral);
                return null;
            }
            string SoundEffectSource = Arguments.ValueList[0].ValueString;

            // Parent can be "Global" or a game object.
            if (Arguments.ValueList[1].Type != C2ScriptVariable.EType.String)
            {
                // The owner is always a String here, so object variables are rejected even though
                // _GetGameObject could resolve them.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": PlaySoundEffect() failed, expected String for GameObject.", Color.Coral);
                return null;
            }
            string ObjectSource = Arguments.ValueList[1].ValueString;
            CGameObject GameObject = null;
            // Global, compared with case-sensitive string equality, skips the lookup. Any other
            // name is resolved, and a name with no match also leaves GameObject null, so the sound
            // falls back to the scene.
            if (ObjectSource != "Global")
            {
                GameObject = _GetGameObject(PlayState.Scene, Arguments.ValueList[1]);
            }
            
            // Volume
            if (Arguments.ValueList[2].IsValueFloat() == false)
            {
                // The volume must pass IsValueFloat.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": PlaySoundEffect() failed, expected Float for Volume.", Color.Coral);
                return null;
            }
            // GetValueFloat receives 1.0 as its argument for the volume.
            float Volume = Arguments.ValueList[2].GetValueFloat(1.0f);

            // Scale it if we need to.
            Volume *= Globals.Configuration.SFXVolume;
            // Only values above 1 are clamped: 0.8 times an SFXVolume of 1.5 gives 1.2 and is
            // clamped to 1, while negative results pass unchanged.
            if (Volume > 1)
            {
                Volume = 1;
            }

            // The loop flag is read with GetValueBool without a type check.
            bool Loop = Arguments.ValueList[3].GetValueBool();
            
            // Load the sound effect.
            SoundEffect SFX = null;
            // Load failures may throw; they are caught so one bad sound does not stop the script.
            try
            {
                SFX = Globals.ResourceManager.LoadSoundEffect(SoundEffectSource);
            }
            catch
            {
                // After a caught failure SFX stays null, and the block below plays nothing.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": PlaySoundEffect() failed, Unable to load SFX.", Color.Coral);
            }

            // Make one.
            if (SFX != null)
            {
                if (GameObject != null)
                {
                    // An object-owned sound is created with the owner; the CSoundEffect is not
                    // stored here.
                    CSoundEffect SoundEffect = new CSoundEffect(GameObject, SFX, Volume, Loop);
                    // Play starts the sound through the SoundEffectInstance that CSoundEffect
                    // exposes.
                    SoundEffect.SoundEffectInstance.Play();
                }
                else
                {
                    // The scene-wide sound uses the caller's game object's scene rather than
                    // PlayState.Scene.
                    CSoundEffect SoundEffect = new CSoundEffect(Caller.GameObject.Scene, SFX, Volume, Loop);
                    // The scene-owned sound starts playing immediately.
                    SoundEffect.SoundEffectInstance.Play();
                }
            }

            // No return value.
            return null;
        }

        /// <summary>
        /// Returns the player's health as a script variable. No play state is needed.
        /// </summary>
        public static C2ScriptVariable GetPlayerHealth(C2Script Caller, C2ScriptVariable Arguments)
        {
            // The health value is read from Globals.PlayerState at the time of the call.
            return new C2ScriptVariable(Globals.PlayerState.Health);
        }

        /// <summary>
        /// Writes the first argument into the player's health. There is no count check, so the
        /// argument must be present.
        /// </summary>
        public static C2ScriptVariable SetPlayerHealth(C2Script Caller, C2ScriptVariable Arguments)
        {
            // GetValueFloat receives the current health as its argument.
            Globals.PlayerState.Health = Arguments.ValueList[0].GetValueFloat(Globals.PlayerState.Health);

            // No return value.
            return null;
        }

        /// <summary>
        /// Returns the player's armor integrity as a script variable.
        /// </summary>
        public static C2ScriptVariable GetPlayerArmor(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Armor integrity is read from Globals.PlayerState at the time of the call.
            return new C2ScriptVariable(Globals.PlayerState.ArmorIntegrity);
        }

        /// <summary>
        /// Writes the first argument into armor integrity. There is no count check, so the argument
        /// must be present.
        /// </summary>
        public static C2ScriptVariable SetPlayerArmor(C2Script Caller, C2ScriptVariable Arguments)
        {
            // GetValueFloat receives the current armor integrity as its argument.
            Globals.PlayerState.ArmorIntegrity = Arguments.ValueList[0].GetValueFloat(Globals.PlayerState.ArmorIntegrity);

            // No return value.
            return null;
        }

        /// <summary>
        /// Adds a map marker with an ID, a room, a position and a marker type string to the player
        /// state.
        /// </summary>
        public static C2ScriptVariable AddMapMarker(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Make sure we have at least 5 arguments, ID, RoomSource, X, Y, MarkerType
            if (Arguments.ValueList.Count < 5)
            {
                // All five arguments are required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": AddMapMarker() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // ID
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The marker ID must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": AddMapMarker() failed, expected String for ID.", Color.Coral);
                return null;
            }
            string ID = Arguments.ValueList[0].ValueString;

            // Room source
            if (Arguments.ValueList[1].Type != C2ScriptVariable.EType.String)
            {
                // The room source must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": AddMapMarker() failed, expected String for RoomSource.", Color.Coral);
                return null;
            }
            string RoomSource = Arguments.ValueList[1].ValueString;

            // Make sure the file extension is appended.
            if (!RoomSource.EndsWith(".room"))
            {
                // This check is case-sensitive, unlike ChangeRoom's, so "Lab.ROOM" becomes
                // "Lab.ROOM.room" while "Lab.room" is kept.
                RoomSource += ".room";
            }

            // X
            if (Arguments.ValueList[2].IsValueFloat() == false)
            {
                // X must pass IsValueFloat.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": AddMapMarker() failed, expected Float for X.", Color.Coral);
                return null;
            }
            // GetValueFloat receives 1.0 as its argument for X.
            float X = Arguments.ValueList[2].GetValueFloat(1.0f);

            // Y
            if (Arguments.ValueList[3].IsValueFloat() == false)
            {
                // Y must pass IsValueFloat.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": AddMapMarker() failed, expected Float for Y.", Color.Coral);
                return null;
            }
            // GetValueFloat receives 1.0 as its argument for Y.
            float Y = Arguments.ValueList[3].GetValueFloat(1.0f);

            // Marker Type
            if (Arguments.ValueList[4].Type != C2ScriptVariable.EType.String)
            {
                // The marker type must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": AddMapMarker() failed, expected String for MarkerType.", Color.Coral);
                return null;
            }
            // The marker type string is passed on as given.
            String MarkerType = Arguments.ValueList[4].ValueString;

            // Add it.
            Globals.PlayerState.AddMapMarker(ID, RoomSource, X, Y, MarkerType);

            // No return value.
            return null;
        }

        /// <summary>
        /// Removes a map marker by ID through the player state.
        /// </summary>
        public static C2ScriptVariable DeleteMapMarker(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Make sure we have at least 1 arguments, ID
            if (Arguments.ValueList.Count < 1)
            {
                // The ID argument is required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": DeleteMapMarker() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // ID
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The ID must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": DeleteMapMarker() failed, expected String for ID.", Color.Coral);
                return null;
            }
            string ID = Arguments.ValueList[0].ValueString;

            // Handling of an ID with no marker is left to PlayerState.DeleteMapMarker.
            Globals.PlayerState.DeleteMapMarker(ID);

            // No return value.
            return null;
        }

        /// <summary>
        /// Marks a room as discovered on the pause screen's map.
        /// </summary>
        public static C2ScriptVariable DiscoverRoom(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Make sure we have at least 1 arguments, RoomSource
            if (Arguments.ValueList.Count < 1)
            {
                // The room source argument is required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": DiscoverRoom() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // RoomSource
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The room source must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": DiscoverRoom() failed, expected String for RoomSource.", Color.Coral);
                return null;
            }
            string RoomSource = Arguments.ValueList[0].ValueString;

            // Make sure the file extension is appended.
            if (!RoomSource.EndsWith(".room"))
            {
                // The extension check is case-sensitive, as in AddMapMarker.
                RoomSource += ".room";
            }

            // Tell the map that the room is being added.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play the room is not discovered, yet no message is printed.
            if (PlayState != null)
            {
                // The room goes to the map screen held by the pause screen, not to the player
                // state.
                PlayState.PauseScreen.MapScreen.DiscoverRoom(RoomSource);
            }

            return null;
        }

        /// <summary>
        /// Clears the tracked quest through the player state. No arguments are read.
        /// </summary>
        public static C2ScriptVariable ClearQuest(C2Script Caller, C2ScriptVariable Arguments)
        {
            Globals.PlayerState.ClearQuest();

            // No return value.
            return null;
        }

        /// <summary>
        /// Adds a quest with an ID, a name, a description and an optional side-quest flag. The
        /// error messages say SetQuest.
        /// </summary>
        public static C2ScriptVariable AddQuest(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Make sure we have at least 3 arguments, ID, Name, Description
            if (Arguments.ValueList.Count < 3)
            {
                // ID, name and description are required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": SetQuest() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // ID
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The quest ID must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": SetQuest() failed, expected String for ID.", Color.Coral);
                return null;
            }
            string ID = Arguments.ValueList[0].ValueString;

            // Name
            if (Arguments.ValueList[1].Type != C2ScriptVariable.EType.String)
            {
                // The quest name must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": SetQuest() failed, expected String for Name.", Color.Coral);
                return null;
            }
            string Name = Arguments.ValueList[1].ValueString;

            // Description
            if (Arguments.ValueList[2].Type != C2ScriptVariable.EType.String)
            {
                // The description must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": SetQuest() failed, expected String for Description.", Color.Coral);
                return null;
            }
            string Desc = Arguments.ValueList[2].ValueString;

            bool SideQuest = false;
            if (Arguments.ValueList.Count > 3)
            {
                // Only an Int exactly equal to 1 marks a side quest; 1.0 as a Float, or 2, leaves
                // it a main quest.
                if (Arguments.ValueList[3].Type == C2ScriptVariable.EType.Int)
                {
                    if (Arguments.ValueList[3].ValueInt == 1)
                        SideQuest = true;
                }
            }

            // Add it.
            Globals.PlayerState.AddQuest(ID, Name, Desc, SideQuest);

            // No return value.
            return null;
        }

        /// <summary>
        /// Sets the single tracked quest from a name and description, with no ID, through
        /// PlayerState.SetQuest.
        /// </summary>
        public static C2ScriptVariable SetQuest(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Make sure we have at least 2 arguments, Name, Description
            if (Arguments.ValueList.Count < 2)
            {
                // Name and description are required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": SetQuest() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // Name
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The quest name must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": SetQuest() failed, expected String for Name.", Color.Coral);
                return null;
            }
            string Name = Arguments.ValueList[0].ValueString;

            // Description
            if (Arguments.ValueList[1].Type != C2ScriptVariable.EType.String)
            {
                // The description must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": SetQuest() failed, expected String for Description.", Color.Coral);
                return null;
            }
            string Desc = Arguments.ValueList[1].ValueString;

            // Set the legacy quest.
            Globals.PlayerState.SetQuest(Name, Desc);

            // No return value.
            return null;
        }

        /// <summary>
        /// Adds an objective to a quest chosen by ID, using the four-argument AddQuestObjective on
        /// the player state. The messages say AddQuestObjective.
        /// </summary>
        public static C2ScriptVariable AddObjectiveToQuest(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Make sure we have at least 4 arguments, QuestID, ObjID, ObjName, Description.
            if (Arguments.ValueList.Count < 4)
            {
                // Quest ID, objective ID, objective name and description are required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": AddQuestObjective() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // QuestID
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The quest ID must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": AddQuestObjective() failed, expected String for ID.", Color.Coral);
                return null;
            }
            string QuestID = Arguments.ValueList[0].ValueString;

            // ObjID
            if (Arguments.ValueList[1].Type != C2ScriptVariable.EType.String)
            {
                // The objective ID must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": AddQuestObjective() failed, expected String for ID.", Color.Coral);
                return null;
            }
            string ObjID = Arguments.ValueList[1].ValueString;

            // ObjName
            if (Arguments.ValueList[2].Type != C2ScriptVariable.EType.String)
            {
                // The objective name must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": AddQuestObjective() failed, expected String for Name.", Color.Coral);
                return null;
            }
            string ObjName = Arguments.ValueList[2].ValueString;

            // Description
            if (Arguments.ValueList[3].Type != C2ScriptVariable.EType.String)
            {
                // The description must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": AddQuestObjective() failed, expected String for Description.", Color.Coral);
                return null;
            }
            string Desc = Arguments.ValueList[3].ValueString;

            // Add it.
            Globals.PlayerState.AddQuestObjective(QuestID, ObjID, ObjName, Desc);

            // No return value.
            return null;
        }

        /// <summary>
        /// Adds an objective to the current quest using the three-argument AddQuestObjective, with
        /// no quest ID given.
        /// </summary>
        public static C2ScriptVariable AddQuestObjective(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Make sure we have at least 3 arguments, ID, ObjName, Description.
            if (Arguments.ValueList.Count < 3)
            {
                // ID, name and description are required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": AddQuestObjective() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // ID
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The objective ID must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": AddQuestObjective() failed, expected String for ID.", Color.Coral);
                return null;
            }
            string ID = Arguments.ValueList[0].ValueString;

            // Name
            if (Arguments.ValueList[1].Type != C2ScriptVariable.EType.String)
            {
                // The objective name must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": AddQuestObjective() failed, expected String for Name.", Color.Coral);
                return null;
            }
            string Name = Arguments.ValueList[1].ValueString;

            // Description
            if (Arguments.ValueList[2].Type != C2ScriptVariable.EType.String)
            {
                // The description must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": AddQuestObjective() failed, expected String for Description.", Color.Coral);
                return null;
            }
            string Desc = Arguments.ValueList[2].ValueString;

            // Add it.
            Globals.PlayerState.AddQuestObjective(ID, Name, Desc);

            // No return value.
            return null;
        }

        /// <summary>
        /// Links an existing map marker to an objective ID. The marker must already exist, so
        /// AddMapMarker has to come first.
        /// </summary>
        public static C2ScriptVariable LinkQuestObjective(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Make sure we have at least 2 arguments, ID, MarkerID.
            if (Arguments.ValueList.Count < 2)
            {
                // The messages here say AddQuestObjective although this is LinkQuestObjective.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": AddQuestObjective() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // ID
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The objective ID must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": AddQuestObjective() failed, expected String for ID.", Color.Coral);
                return null;
            }
            string ID = Arguments.ValueList[0].ValueString;

            // MarkerID
            if (Arguments.ValueList[1].Type != C2ScriptVariable.EType.String)
            {
                // The marker ID must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": AddQuestObjective() failed, expected String for Name.", Color.Coral);
                return null;
            }
            string MarkerID = Arguments.ValueList[1].ValueString;

            // Find the marker.
            CPlayerState.CMapMarker Marker = Globals.PlayerState.GetMapMarker(MarkerID);
            // The link is stored on the marker, which keeps the objective ID.
            Marker.LinkWithObjective(ID);
            
            // No return value.
            return null;
        }

        /// <summary>
        /// Does what AddQuestObjective and LinkQuestObjective do, in one call: it adds an objective
        /// to the current quest, then links an existing marker to it.
        /// </summary>
        public static C2ScriptVariable AddQuestObjectiveWithMarker(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Combines AddQuestObjective with LinkQuestObjective.
            // Make sure we have at least 4 arguments, ID, ObjName, Description, MarkerID.
            if (Arguments.ValueList.Count < 4)
            {
                // ID, name, description and marker ID are required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": AddQuestObjective() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // ID
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The objective ID must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": AddQuestObjective() failed, expected String for ID.", Color.Coral);
                return null;
            }
            string ID = Arguments.ValueList[0].ValueString;

            // Name
            if (Arguments.ValueList[1].Type != C2ScriptVariable.EType.String)
            {
                // The objective name must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": AddQuestObjective() failed, expected String for Name.", Color.Coral);
                return null;
            }
            string ObjName = Arguments.ValueList[1].ValueString;

            // Description
            if (Arguments.ValueList[2].Type != C2ScriptVariable.EType.String)
            {
                // The description must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": AddQuestObjective() failed, expected String for Description.", Color.Coral);
                return null;
            }
            string Desc = Arguments.ValueList[2].ValueString;

            // Marker
            if (Arguments.ValueList[3].Type != C2ScriptVariable.EType.String)
            {
                // The marker ID must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": AddQuestObjective() failed, expected String for MarkerID.", Color.Coral);
                return null;
            }
            string MarkerID = Arguments.ValueList[3].ValueString;

            // Add the objective.
            Globals.PlayerState.AddQuestObjective(ID, ObjName, Desc);

            // Find the marker.
            CPlayerState.CMapMarker Marker = Globals.PlayerState.GetMapMarker(MarkerID);
            // The marker is linked with the same ID just used for the objective.
            Marker.LinkWithObjective(ID);

            // No return value.
            return null;
        }


        /// <summary>
        /// Marks an objective done by ID. Only one argument is read, despite the Required wording
        /// in the comment.
        /// </summary>
        public static C2ScriptVariable CompleteQuestObjective(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Make sure we have 1 arguments : ID, Required.
            if (Arguments.ValueList.Count < 1)
            {
                // The ID argument is required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": CompleteQuestObjective() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // ID
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The ID must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": CompleteQuestObjective() failed, expected String for ID.", Color.Coral);
                return null;
            }
            string ID = Arguments.ValueList[0].ValueString;

            // Set it.
            Globals.PlayerState.CompleteQuestObjective(ID);

            // No return value.
            return null;
        }

        /// <summary>
        /// Returns 1 or 0, ints in place of a bool, so scripts can compare the result with a
        /// number.
        /// </summary>
        public static C2ScriptVariable IsQuestObjectiveCompleted(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Make sure we have 1 arguments : ID, Required.
            if (Arguments.ValueList.Count < 1)
            {
                // The messages say CompleteQuestObjective, although this function only checks
                // completion.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": CompleteQuestObjective() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // ID
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // A non-String ID returns null rather than 0.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": CompleteQuestObjective() failed, expected String for ID.", Color.Coral);
                return null;
            }
            string ID = Arguments.ValueList[0].ValueString;

            // Check it.
            return new C2ScriptVariable((Globals.PlayerState.IsQuestObjectiveCompleted(ID) ? 1 :0 ));
        }

        /// <summary>
        /// Completes a quest by ID and prints an error when the player state reports no such quest.
        /// </summary>
        public static C2ScriptVariable CompleteQuest(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Make sure we have 1 arguments : ID, Required.
            if (Arguments.ValueList.Count < 1)
            {
                // The not-enough-arguments message names CompleteQuestObjective.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": CompleteQuestObjective() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // ID
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The quest ID must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": CompleteQuest() failed, expected String for Quest ID.", Color.Coral);
                return null;
            }
            string ID = Arguments.ValueList[0].ValueString;

            // Set it.
            bool success = Globals.PlayerState.CompleteQuest(ID);

            // The bool result is only used for the console message; the script still gets null
            // either way.
            if(!success)
            {
                Globals.Console.Print("Script \"" + Caller.FileName + "\": CompleteQuest() failed, Could not find Quest ID.", Color.Coral);
            }

            // No return value.
            return null;
        }

        /// <summary>
        /// Unlocks one codex entry by ID through the player state.
        /// </summary>
        public static C2ScriptVariable UnlockCodexEntry(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Make sure we have 1 arguments : ID, Required.
            if (Arguments.ValueList.Count < 1)
            {
                // The ID argument is required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": UnlockCodexEntry() failed, not enoughb arguments.", Color.Coral);
                return null;
            }

            // ID
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The ID must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": UnlockCodexEntry() failed, expected String for ID.", Color.Coral);
                return null;
            }
            string ID = Arguments.ValueList[0].ValueString;

            // Set it.
            Globals.PlayerState.UnlockCodexEntry(ID);

            // No return value.
            return null;
        }

        /// <summary>
        /// Unlocks every codex entry with a single player-state call; no arguments are read.
        /// </summary>
        public static C2ScriptVariable UnlockAllCodices(C2Script Caller, C2ScriptVariable Arguments)
        {
            Globals.PlayerState.UnlockAllCodices();

            // No return value.
            return null;
        }

        /// <summary>
        /// Starts a decision by ID through PlayerState.AddDecision. The messages name AddDecision.
        /// </summary>
        public static C2ScriptVariable StartDecision(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Make sure we have 1 argument : ID, Required.
            if (Arguments.ValueList.Count < 1)
            {
                // The decision ID is required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": AddDecision() failed, not enoughb arguments.", Color.Coral);
                return null;
            }

            // ID
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The decision ID must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": AddDecision() failed, expected String for Decision ID.", Color.Coral);
                return null;
            }
            string ID = Arguments.ValueList[0].ValueString;

            // Set it.
            Globals.PlayerState.AddDecision(ID);

            // No return value.
            return null;
        }

        /// <summary>
        /// Records a choice, given by description, for a decision named by ID.
        /// </summary>
        public static C2ScriptVariable SelectChoiceByID(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Make sure we have 2 arguments : ID, Description.
            if (Arguments.ValueList.Count < 2)
            {
                // The decision ID and the description are required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": SelectChoiceByID() failed, not enoughb arguments.", Color.Coral);
                return null;
            }

            // ID
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The decision ID must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": SelectChoiceByID() failed, expected String for Decision ID.", Color.Coral);
                return null;
            }
            string ID = Arguments.ValueList[0].ValueString;
            
            // Description
            if (Arguments.ValueList[1].Type != C2ScriptVariable.EType.String)
            {
                // The description must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": SelectChoiceByID() failed, expected String for Description.", Color.Coral);
                return null;
            }
            string Description = Arguments.ValueList[1].ValueString;

            // Set it.
            Globals.PlayerState.SelectChoiceByID(ID, Description);

            // No return value.
            return null;
        }

        /// <summary>
        /// Records a choice, given by description, for the current decision, without naming it.
        /// </summary>
        public static C2ScriptVariable SelectChoice(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Make sure we have 1 argument : Description.
            if (Arguments.ValueList.Count < 1)
            {
                // The description argument is required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": SelectChoice() failed, not enoughb arguments.", Color.Coral);
                return null;
            }

            // Description
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The description must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": SelectChoice() failed, expected String for Selected Choice.", Color.Coral);
                return null;
            }
            string Description = Arguments.ValueList[0].ValueString;

            // Set it.
            Globals.PlayerState.SelectChoice(Description);

            // No return value.
            return null;
        }

        /// <summary>
        /// Returns, as a string, the most recent choice recorded for a decision ID.
        /// </summary>
        public static C2ScriptVariable CheckDecision(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Make sure we have 1 argument : DecisionID.
            if (Arguments.ValueList.Count < 1)
            {
                // The decision ID is required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": CheckDecision() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // ID
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The decision ID must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": CheckDecision() failed, expected String for Decision ID.", Color.Coral);
                return null;
            }
            string DecisionID = Arguments.ValueList[0].ValueString;

            // Check it.
            string result = Globals.PlayerState.CheckDecision(DecisionID);

            // The string is wrapped as it comes back from PlayerState.CheckDecision, with no value
            // substituted here.
            return new C2ScriptVariable(result);
        }

        /// <summary>
        /// Returns 1 when a decision's choice matches the given choice ID, otherwise 0.
        /// </summary>
        public static C2ScriptVariable CheckDecisionByChoice(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Make sure we have 2 arguments : DecisionID, OptionID
            if (Arguments.ValueList.Count < 2)
            {
                // Both the decision ID and the choice ID are required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": CheckDecisionByChoice() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // ID
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The messages say CheckDecision although this is CheckDecisionByChoice.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": CheckDecision() failed, expected String for Decision ID.", Color.Coral);
                return null;
            }
            string DecisionID = Arguments.ValueList[0].ValueString;

            // The choice ID must also be a String.
            if (Arguments.ValueList[1].Type != C2ScriptVariable.EType.String)
            {
                Globals.Console.Print("Script \"" + Caller.FileName + "\": CheckDecision() failed, expected String for Choice ID.", Color.Coral);
                return null;
            }
            string DesiredChoiceID = Arguments.ValueList[1].ValueString;

            // Check it.
            return new C2ScriptVariable( (Globals.PlayerState.CheckDecisionByChoice(DecisionID, DesiredChoiceID) ? 1 : 0));
        }

        /// <summary>
        /// Reads a named property from a named object. Every failure, and a missing property,
        /// returns the string "undefined" instead of null, so scripts can test for that one value.
        /// </summary>
        public static C2ScriptVariable GetGameObjectVariable(C2Script Caller, C2ScriptVariable Arguments)
        {
            // One instance is created up front and returned from each failure path.
            C2ScriptVariable ReturnValue = new C2ScriptVariable("undefined");

            // Get state.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play the result is "undefined".
            if (PlayState == null)
            {
                return ReturnValue;
            }

            // Check args
            if (Arguments.ValueList.Count < 2)
            {
                // The object name and the variable name are required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": GetGameObjectVariable() failed, not enough arguments.", Color.Coral);
                return ReturnValue;
            }

            // Args
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The object name must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": GetGameObjectVariable() failed, expected String for GameObject name.", Color.Coral);
                return ReturnValue;
            }
            string GameObjectName = Arguments.ValueList[0].ValueString;

            if (Arguments.ValueList[1].Type != C2ScriptVariable.EType.String)
            {
                // The variable name must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": GetGameObjectVariable() failed, expected String for Variable name.", Color.Coral);
                return ReturnValue;
            }
            string VariableName = Arguments.ValueList[1].ValueString;

            // Get the game object.
            CGameObject GameObject = PlayState.Scene.FindGameObjectWithNameC(GameObjectName);
            if (GameObject == null)
            {
                Globals.Console.Print("Script \"" + Caller.FileName + "\": GetGameObjectVariable() failed, Game object not found.", Color.Coral);
                return ReturnValue;
            }

            // Get the target variable.
            C2ScriptVariable Value;
            // TryGetValue avoids a second lookup.
            if (GameObject.Properties.TryGetValue(VariableName, out Value))
            {
                // The variable instance held in the object's Properties is returned as is, not a
                // new one.
                return Value;
            }

            // A property that was never set gives "undefined", the same as a failed lookup.
            return ReturnValue;
        }

        /// <summary>
        /// Stores a value under a variable name in a named object's Properties, creating or
        /// replacing the entry. The messages say GetGameObjectVariable.
        /// </summary>
        public static C2ScriptVariable SetGameObjectVariable(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get state.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play nothing is stored.
            if (PlayState == null)
            {
                return null;
            }

            // Check args
            if (Arguments.ValueList.Count < 3)
            {
                // The object name, the variable name and the value are required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": GetGameObjectVariable() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // Arg (ObjectName)
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The object name must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": GetGameObjectVariable() failed, expected String for GameObject name.", Color.Coral);
                return null;
            }
            string GameObjectName = Arguments.ValueList[0].ValueString;

            // Arg (VariableName)
            if (Arguments.ValueList[1].Type != C2ScriptVariable.EType.String)
            {
                // The variable name must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": GetGameObjectVariable() failed, expected String for Variable name.", Color.Coral);
                return null;
            }
            string VariableName = Arguments.ValueList[1].ValueString;
                       

            // Get the game object.
            CGameObject GameObject = PlayState.Scene.FindGameObjectWithNameC(GameObjectName);
            // An unknown object is reported and nothing is stored.
            if (GameObject == null)
            {
                Globals.Console.Print("Script \"" + Caller.FileName + "\": GetGameObjectVariable() failed, Game object not found.", Color.Coral);
                return null;
            }
            
            // Set the property.
            GameObject.Properties[VariableName] = new C2ScriptVariable(Arguments.ValueList[2]);

            // No return value.
            return null;
        }

        /// <summary>
        /// Passes an Int zoom level to the player camera's controller. No play state is needed.
        /// </summary>
        public static C2ScriptVariable CameraZoom(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Check args
            if (Arguments.ValueList.Count < 1)
            {
                // The zoom level is required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": CameraZoom() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // Arg (ZoomLevel)
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.Int)
            {
                // A Float zoom such as 1.5 is rejected.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": CameraZoom() failed, expected int for zoom level.", Color.Coral);
                return null;
            }
            // The zoom level is read directly from ValueInt.
            int ZoomLevel = Arguments.ValueList[0].ValueInt;

            // Get the zoom behavior.
            BECameraController Camera = Globals.PlayerCameraGameObject.FindBehavior(BECameraController.TypeCode) as BECameraController;
            if (Camera == null)
            {
                // A missing controller is reported and no zoom happens.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": CameraZoom() failed, could not find BECameraController.", Color.Coral);
                return null;
            }

            // tell it to zoom.
            Camera.Zoom(ZoomLevel);

            // No return value.
            return null;
        }

        /// <summary>
        /// Sets PostBrightness on the player object's scene. It differs from
        /// SetGlobalPostBrightness, which writes to the player state.
        /// </summary>
        public static C2ScriptVariable SetPostBrightness(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Check args
            if (Arguments.ValueList.Count < 1)
            {
                // The brightness argument is required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": SetPostBrightness() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // Arg (PostBrightness)
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.Float)
            {
                // Only Float is accepted, despite the int wording in the message.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": SetPostBrightness() failed, expected int for post brightness level.", Color.Coral);
                return null;
            }
            // The brightness is read directly from ValueFloat.
            float PostBrightness = Arguments.ValueList[0].ValueFloat;

            // Set the level.
            Globals.PlayerGameObject.Scene.PostBrightness = PostBrightness;

            // No return value.
            return null;
        }
        
        /// <summary>
        /// Writes the first argument into the player controller's shield health. There is no count
        /// check, so the argument must be present.
        /// </summary>
        public static C2ScriptVariable SetPlayerShield(C2Script Caller, C2ScriptVariable Arguments)
        {
            // GetValueFloat receives the current shield health as its argument.
            Globals.PlayerControllerBehavior.ShieldHealth = Arguments.ValueList[0].GetValueFloat(Globals.PlayerControllerBehavior.ShieldHealth);

            // No return value.
            return null;
        }

        /// <summary>
        /// Fills the shield to the ShieldStrength stat and clears ShieldBroken.
        /// </summary>
        public static C2ScriptVariable RefillShieldMax(C2Script Caller, C2ScriptVariable Arguments)
        {
            // The maximum comes from the stat's current Value, so stat upgrades are included.
            Globals.PlayerControllerBehavior.ShieldHealth = Globals.PlayerState.GetStat(EStat.ShieldStrength).Value;
            // ShieldBroken is cleared along with the refill.
            Globals.PlayerControllerBehavior.ShieldBroken = false;

            // No return value.
            return null;
        }

        /// <summary>
        /// Returns the controller's current shield health, which SetPlayerShield and
        /// RefillShieldMax write.
        /// </summary>
        public static C2ScriptVariable GetPlayerShieldHealth(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Shield health is read from Globals.PlayerControllerBehavior.
            return new C2ScriptVariable(Globals.PlayerControllerBehavior.ShieldHealth);
        }

        /// <summary>
        /// Returns the HealthMax stat's current Value.
        /// </summary>
        public static C2ScriptVariable GetPlayerHealthMax(C2Script Caller, C2ScriptVariable Arguments)
        {
            // The stat is read through PlayerState.GetStat.
            return new C2ScriptVariable(Globals.PlayerState.GetStat(EStat.HealthMax).Value);
        }

        /// <summary>
        /// Returns the ShieldStrength stat's Value, the same number RefillShieldMax fills to.
        /// </summary>
        public static C2ScriptVariable GetPlayerShieldMax(C2Script Caller, C2ScriptVariable Arguments)
        {
            // The stat is read through PlayerState.GetStat.
            return new C2ScriptVariable(Globals.PlayerState.GetStat(EStat.ShieldStrength).Value);
        }

        /// <summary>
        /// Locks a door found by exact object name. The same lookup and BEDoor check recur in
        /// UnlockDoorByName, EnableHackableDoorByName, HideDoorByName and RevealDoorByName.
        /// </summary>
        public static C2ScriptVariable LockDoorByName(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get state.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play LockDoorByName returns silently.
            if (PlayState == null)
            {
                return null;
            }

            // Check arguments.
            if (Arguments.ValueList.Count < 1)
            {
                // The door name is required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": LockDoorByName() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // Arg (ObjectName)
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The door name must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": LockDoorByName() failed, expected String for door name.", Color.Coral);
                return null;
            }
            string EnemyName = Arguments.ValueList[0].ValueString;

            // Get the game object.
            CGameObject EnemyObj = PlayState.Scene.FindGameObjectWithName(EnemyName);
            if (EnemyObj == null)
            {
                // A missing object is reported and the function returns.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": LockDoorByName() failed, could not find door object.", Color.Coral);
                return null;
            }

            // Make sure it's a door.
            BEDoor DoorBehavior = EnemyObj.FindBehavior(BEDoor.TypeCode) as BEDoor;
            // An object without BEDoor is reported, and nothing changes.
            if (DoorBehavior != null)
            {
                // DoorLocked is set to true on the door's behavior.
                DoorBehavior.DoorLocked = true;
            }
            else
            {
                Globals.Console.Print("Script \"" + Caller.FileName + "\": LockDoorByName() failed, could not find door behavior.", Color.Coral);
            }

            // No return value.
            return null;
        }

        /// <summary>
        /// Unlocks a door by name; the messages reuse LockDoorByName's wording.
        /// </summary>
        public static C2ScriptVariable UnlockDoorByName(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get state.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play UnlockDoorByName returns silently.
            if (PlayState == null)
            {
                return null;
            }

            // Check arguments.
            if (Arguments.ValueList.Count < 1)
            {
                // The door name is required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": LockDoorByName() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // Arg (ObjectName)
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The door name must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": LockDoorByName() failed, expected String for door name.", Color.Coral);
                return null;
            }
            string EnemyName = Arguments.ValueList[0].ValueString;

            // Get the game object.
            CGameObject EnemyObj = PlayState.Scene.FindGameObjectWithName(EnemyName);
            if (EnemyObj == null)
            {
                // A missing object is reported and the function returns.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": LockDoorByName() failed, could not find door object.", Color.Coral);
                return null;
            }

            // Make sure it's a door.
            BEDoor DoorBehavior = EnemyObj.FindBehavior(BEDoor.TypeCode) as BEDoor;
            // An object without BEDoor is reported, and nothing changes.
            if (DoorBehavior != null)
            {
                // DoorLocked is set to false on the door's behavior.
                DoorBehavior.DoorLocked = false;
            }
            else
            {
                Globals.Console.Print("Script \"" + Caller.FileName + "\": LockDoorByName() failed, could not find door behavior.", Color.Coral);
            }

            // No return value.
            return null;
        }

        /// <summary>
        /// Sets GlobalPostBrightness on the player state rather than on a scene, so it does not
        /// depend on the play state.
        /// </summary>
        public static C2ScriptVariable SetGlobalPostBrightness(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get the player state.
            CPlayerState State = Globals.PlayerState;
            // A null player state makes this a silent no-op.
            if (State == null)
            {
                return null;
            }

            // Check args
            if (Arguments.ValueList.Count < 1)
            {
                // The not-enough-arguments message reuses LockDoorByName's label.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": LockDoorByName() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // Arg (Brightness)
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.Float)
            {
                // Only a Float brightness is accepted.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": SetGlobalPostBrightness() failed, expected float for brightness level.", Color.Coral);
                return null;
            }
            // The brightness is read directly from ValueFloat.
            float PostBrightness = Arguments.ValueList[0].ValueFloat;

            // Set the level.
            State.GlobalPostBrightness = PostBrightness;

            // No return value.
            return null;
        }

        /// <summary>
        /// Repoints a named door at another room. The room string is stored exactly as given, with
        /// no .room extension added, unlike ChangeRoom.
        /// </summary>
        public static C2ScriptVariable ChangeDoorDestination(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get state.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play ChangeDoorDestination returns silently.
            if (PlayState == null)
            {
                return null;
            }

            // Check arguments.
            if (Arguments.ValueList.Count < 2)
            {
                // The door name and the destination are required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": ChangeDoorDestination() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // Arg (Door Name)
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The door name must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": ChangeDoorDestination() failed, expected string for door game object name.", Color.Coral);
                return null;
            }
            string Name = Arguments.ValueList[0].ValueString;

            // (Destination)
            if (Arguments.ValueList[1].Type != C2ScriptVariable.EType.String)
            {
                // The destination must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": ChangeDoorDestination() failed, expected string for destination souce.", Color.Coral);
                return null;
            }
            string DestinationRoom = Arguments.ValueList[1].ValueString;

            // Get the game object.
            CGameObject Object = PlayState.Scene.FindGameObjectWithName(Name);
            if (Object == null)
            {
                // A missing door object is reported and the function returns.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": ChangeDoorDestination() failed, could not find door game object.", Color.Coral);
                return null;
            }

            // Make sure it's a door.
            BEDoor Door = Object.FindBehavior(BEDoor.TypeCode) as BEDoor;
            if (Door == null)
            {
                // An object without BEDoor is reported and left unchanged.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": ChangeDoorDestination() failed, could not find door behavior.", Color.Coral);
                return null;
            }
            // ConnectedRoom now holds the destination string as given.
            Door.ConnectedRoom = DestinationRoom;

            // No return value.
            return null;
        }

        /// <summary>
        /// Sets the scene's SceneVelocity from two Float components.
        /// </summary>
        public static C2ScriptVariable SetSceneVelocity(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get state.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play SetSceneVelocity returns silently.
            if (PlayState == null)
            {
                return null;
            }

            // Check args
            if (Arguments.ValueList.Count < 2)
            {
                // Both components are required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": SetSceneVelocity() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // Arg (X velocity)
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.Float)
            {
                // The X velocity must be a Float; 0 as an Int is rejected, so scripts stop
                // scrolling with 0.0.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": SetSceneVelocity() failed, expected float for X velocity.", Color.Coral);
                return null;
            }
            float XVelocity = Arguments.ValueList[0].ValueFloat;

            // Arg (Y velocity)
            if (Arguments.ValueList[1].Type != C2ScriptVariable.EType.Float)
            {
                // The Y velocity must be a Float.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": SetSceneVelocity() failed, expected float for Y velocity.", Color.Coral);
                return null;
            }
            float YVelocity = Arguments.ValueList[1].ValueFloat;

            // Set the velocity.
            PlayState.Scene.SceneVelocity = new Vector2(XVelocity, YVelocity);

            // No return value.
            return null;
        }

        /// <summary>
        /// Asks the scene to load a video from a path; the scene's LoadVideo result tells success
        /// from failure.
        /// </summary>
        public static C2ScriptVariable PlayVideo(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get state.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play no video is loaded.
            if (PlayState == null)
            {
                return null;
            }

            // Check args
            if (Arguments.ValueList.Count < 1)
            {
                // The path argument is required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": PlayVideo() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // Arg (video path)
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The path must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": PlayVideo() failed, expected string for video path.", Color.Coral);
                return null;
            }
            string Path = Arguments.ValueList[0].ValueString;
            
            // The path goes to the scene unchanged.
            if (PlayState.Scene.LoadVideo(Path))
            {
                // Success!
            }
            else
            {
                // A false result from LoadVideo is reported with a hint to check the path.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": PlayVideo() failed, could not load video. Check path.", Color.Coral);
                return null;

            }

            return null;
        }

        /// <summary>
        /// Stops the scene's video. Outside play it does nothing.
        /// </summary>
        public static C2ScriptVariable StopVideo(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get state.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play StopVideo returns silently.
            if (PlayState == null)
            {
                return null;
            }

            // No more video. Sorry.
            PlayState.Scene.StopVideo();

            // No return value.
            return null;
        }

        /// <summary>
        /// Leaves play for the title screen. The steps run in order: clear the scene, switch
        /// screens, reactivate the player object, then reset the camera controller's defaults.
        /// </summary>
        public static C2ScriptVariable ReturnToTitle(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get state.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play ReturnToTitle returns silently.
            if (PlayState == null)
            {
                return null;
            }
                        
            // Nuke the scene!
            PlayState.Scene.Clear();
            // The screen switch runs after the scene is cleared.
            PlayState.GoToMainScreen();
            // The player object is set active again after the scene is cleared.
            Globals.PlayerGameObject.Active = true;
            // The camera controller is reset last, after the player object is active again.
            Globals.PlayerCameraControllerBehavior.ResetDefaults();

            // No return value.
            return null;
        }

        /// <summary>
        /// Triggers deployment on a named enemy by walking its controller's AI modules.
        /// </summary>
        public static C2ScriptVariable DeployEnemy(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get state.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play DeployEnemy returns silently.
            if (PlayState == null)
            {
                return null;
            }

            // Check arguments.
            if (Arguments.ValueList.Count < 1)
            {
                // The enemy name is required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": DeployEnemy() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // Arg (ObjectName)
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The enemy name must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": DeployEnemy failed, expected String for Enemy name.", Color.Coral);
                return null;
            }
            string EnemyName = Arguments.ValueList[0].ValueString;

            // Get the game object.
            CGameObject EnemyObj = PlayState.Scene.FindGameObjectWithName(EnemyName);
            if (EnemyObj == null)
            {
                // A missing enemy is reported and the function returns.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": DeployEnemy() failed, could not find enemy object.", Color.Coral);
                return null;
            }

            // Make sure it's an enemy.
            BEEnemyController EnemyBehavior = EnemyObj.FindBehavior(BEEnemyController.TypeCode) as BEEnemyController;
            if (EnemyBehavior != null)
            {
                // Every module is visited. Each AIMDeploy is triggered, and each module of another
                // kind prints the failure line, so an enemy with three modules, one of them for
                // deploying, deploys once and prints two messages.
                foreach (Wellalor.Game.AI_Modules.IAIModule AIM in EnemyBehavior.AIModuleList)
                {
                    Wellalor.Game.AI_Modules.AIMDeploy DeployModule = AIM as Wellalor.Game.AI_Modules.AIMDeploy;
                    if(DeployModule != null)
                        DeployModule.DeployTrigger(EnemyBehavior);
                    else
                        Globals.Console.Print("Script \"" + Caller.FileName + "\": DeployEnemy() failed, could not find Deploy AI Module.", Color.Coral);
                }
            }
            else
            {
                // An object without BEEnemyController is reported.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": DeployEnemy() failed, could not find enemy behavior.", Color.Coral);
            }

            // No return value.
            return null;
        }


        /// <summary>
        /// Returns 1 or 0 for whether a skill ID is unlocked. Failures return 0, not null, so
        /// scripts can always compare the result.
        /// </summary>
        public static C2ScriptVariable GetSkillUnlocked(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Make default value.
            bool HasUpgrade = false;

            // Check arguments.
            if (Arguments.ValueList.Count < 1)
            {
                // With no argument the result is 0, as HasUpgrade is still false.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": GetSkillUnlocked() failed, not enough arguments.", Color.Coral);
                return new C2ScriptVariable(HasUpgrade ? 1 : 0);
            }

            // Arg (skill id)
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The message mentions a video path although the argument is a skill ID.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": GetSkillUnlocked() failed, expected string for video path.", Color.Coral);
                return new C2ScriptVariable(HasUpgrade ? 1 : 0);
            }
            // The string is passed to GetSkillUnlock as the skill ID.
            string Path = Arguments.ValueList[0].ValueString;
            
            // Check if they have it.
            if (Globals.PlayerState.GetSkillUnlock(Path) != null)
            {
                HasUpgrade = true;
            }

            // The bool is turned into an int for the script.
            return new C2ScriptVariable(HasUpgrade ? 1 : 0);
        }

        /// <summary>
        /// Completes every quest through a single player-state call; no arguments are read.
        /// </summary>
        public static C2ScriptVariable CompleteAllQuests(C2Script Caller, C2ScriptVariable Arguments)
        {
            Globals.PlayerState.CompleteAllQuests();

            // No return value.
            return null;
        }

        public static C2ScriptVariable HideReticle(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Outside play HideReticle does nothing.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            if (PlayState != null)
            {
                if (PlayState.HudOverlay != null)
                {
                    // HideReticle is also set by PauseRoom and HideWeapon, so a later ShowReticle
                    // or UnpauseRoom clears it for all of them.
                    PlayState.HudOverlay.HideReticle = true;
                }
            }

            // No return value.
            return null;
        }

        public static C2ScriptVariable ShowReticle(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Outside play ShowReticle does nothing.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            if (PlayState != null)
            {
                if (PlayState.HudOverlay != null)
                {
                    // Clears the HUD overlay's single HideReticle flag.
                    PlayState.HudOverlay.HideReticle = false;
                }
            }

            // No return value.
            return null;
        }

        public static C2ScriptVariable HideWeapon(C2Script Caller, C2ScriptVariable Arguments)
        {
            if (Globals.PlayerCameraControllerBehavior != null)
            {
                // HideWeapon is set on the player controller behavior.
                Globals.PlayerControllerBehavior.HideWeapon = true;
            }

            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            if (PlayState != null)
            {
                if (PlayState.HudOverlay != null)
                {
                    // The reticle is hidden along with the weapon.
                    PlayState.HudOverlay.HideReticle = true;
                }
            }

            // No return value.
            return null;
        }

        public static C2ScriptVariable ShowWeapon(C2Script Caller, C2ScriptVariable Arguments)
        {
            if (Globals.PlayerCameraControllerBehavior != null)
            {
                // The weapon flag is cleared on the player controller behavior.
                Globals.PlayerControllerBehavior.HideWeapon = false;
            }

            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            if (PlayState != null)
            {
                if (PlayState.HudOverlay != null)
                {
                    // The reticle is shown again along with the weapon.
                    PlayState.HudOverlay.HideReticle = false;
                }
            }

            // No return value.
            return null;
        }

        public static C2ScriptVariable AutoSave(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Save player position and stuff.
            Globals.SaveManager.SaveCurrentGameState("AutoSave", Globals.PlayerCameraGameObject.Scene.CurrentRoom, "", Globals.PlayerGameObject.Location, Globals.PlayerGameObject.Velocity);
            return null;
        }

        /// <summary>
        /// Passes a tag to the scene, which kills the enemies carrying it.
        /// </summary>
        public static C2ScriptVariable KillAllEnemiesWithTag(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get state.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play KillAllEnemiesWithTag returns silently.
            if (PlayState == null)
            {
                return null;
            }

            // Check args
            if (Arguments.ValueList.Count < 1)
            {
                // The tag argument is required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": KillAllEnemiesWithTag() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // Arg (tag name)
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The tag must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": KillAllEnemiesWithTag() failed, expected string for tag.", Color.Coral);
                return null;
            }
            string TagName = Arguments.ValueList[0].ValueString;

            // Which objects count as enemies is decided inside the scene method.
            PlayState.Scene.KillAllEnemiesWithTag(TagName);
            
            return null;
        }

        /// <summary>
        /// Moves a named character to another team. The messages say ChangeEnemyTeams.
        /// </summary>
        public static C2ScriptVariable ChangeCharacterTeams(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get state.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play ChangeCharacterTeams returns silently.
            if (PlayState == null)
            {
                return null;
            }

            // Check args
            if (Arguments.ValueList.Count < 2)
            {
                // The character name and the team name are required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": ChangeEnemyTeams() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // Arg (character name)
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The character name must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": ChangeEnemyTeams failed, expected String for Character name.", Color.Coral);
                return null;
            }
            string CharacterName = Arguments.ValueList[0].ValueString;

            if (Arguments.ValueList[1].Type != C2ScriptVariable.EType.String)
            {
                // The team name must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": ChangeEnemyTeams failed, expected String for new team name.", Color.Coral);
                return null;
            }
            string TeamName = Arguments.ValueList[1].ValueString;

            // Get the game object.
            CGameObject EnemyObj = PlayState.Scene.FindGameObjectWithNameC(CharacterName);
            if (EnemyObj == null)
            {
                Globals.Console.Print("Script \"" + Caller.FileName + "\": ChangeEnemyTeams failed, could not find game object.", Color.Coral);
                return null;
            }

            // Make sure it's a character.
            BECharacter CharacterBehavior = EnemyObj.FindBehavior("BECharacter") as BECharacter;
            if (CharacterBehavior != null)
            {
                // Team is replaced with the given name.
                CharacterBehavior.Team = TeamName;
            }
            else
            {
                Globals.Console.Print("Script \"" + Caller.FileName + "\": ChangeEnemyTeams failed, could not find character behavior", Color.Coral);
            }

            return null;
        }

        /// <summary>
        /// Shows a named enemy's health bar by clearing HideHealthBar.
        /// </summary>
        public static C2ScriptVariable ShowEnemyHealthBar(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get state.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play ShowEnemyHealthBar returns silently.
            if (PlayState == null)
            {
                return null;
            }

            // Check args
            if (Arguments.ValueList.Count < 1)
            {
                // The character name is required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": ShowEnemyHealthBar() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // Arg (character name)
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The character name must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": ShowEnemyHealthBar failed, expected String for Character name.", Color.Coral);
                return null;
            }
            string CharacterName = Arguments.ValueList[0].ValueString;

            // Get the game object.
            CGameObject EnemyObj = PlayState.Scene.FindGameObjectWithName(CharacterName);
            if (EnemyObj == null)
            {
                // A missing object is reported.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": ShowEnemyHealthBar failed, could not find game object.", Color.Coral);
                return null;
            }

            // Make sure it's an enemy.
            BEEnemyController EnemyChar = EnemyObj.FindBehavior("BEEnemyController") as BEEnemyController;
            if (EnemyChar != null)
            {
                EnemyChar.HideHealthBar = false;
            }
            else
            {
                // An object without BEEnemyController is reported.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": ShowEnemyHealthBar failed, could not find character behavior", Color.Coral);
            }

            return null;
        }

        /// <summary>
        /// Hides a named enemy's health bar by setting HideHealthBar.
        /// </summary>
        public static C2ScriptVariable HideEnemyHealthBar(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get state.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play HideEnemyHealthBar returns silently.
            if (PlayState == null)
            {
                return null;
            }

            // Check args
            if (Arguments.ValueList.Count < 1)
            {
                // The character name is required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": HideEnemyHealthBar() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // Arg (character name)
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The character name must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": HideEnemyHealthBar failed, expected String for Character name.", Color.Coral);
                return null;
            }
            string CharacterName = Arguments.ValueList[0].ValueString;

            // Get the game object.
            CGameObject EnemyObj = PlayState.Scene.FindGameObjectWithName(CharacterName);
            if (EnemyObj == null)
            {
                // A missing object is reported.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": HideEnemyHealthBar failed, could not find game object.", Color.Coral);
                return null;
            }

            // Make sure it's an enemy.
            BEEnemyController EnemyChar = EnemyObj.FindBehavior("BEEnemyController") as BEEnemyController;
            if (EnemyChar != null)
            {
                EnemyChar.HideHealthBar = true;
            }
            else
            {
                // An object without BEEnemyController is reported.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": HideEnemyHealthBar failed, could not find character behavior", Color.Coral);
            }

            return null;
        }

        /// <summary>
        /// Deactivates a named object's sound behavior when its source matches. The object is found
        /// before the source argument is checked.
        /// </summary>
        public static C2ScriptVariable StopSoundEffect(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get state.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play StopSoundEffect returns silently.
            if (PlayState == null)
            {
                return null;
            }

            // Check args
            if (Arguments.ValueList.Count < 2)
            {
                // The object name and the source are required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": StopSoundEffect() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // Object Name
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The object name must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": StopSoundEffect() failed, expected String for object name.", Color.Coral);
                return null;
            }
            string ObjectName = Arguments.ValueList[0].ValueString;

            // Get the game object.
            CGameObject Object = PlayState.Scene.FindGameObjectWithName(ObjectName);
            if (Object == null)
            {
                // A missing object is reported.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": StopSoundEffect() failed, could not find game object.", Color.Coral);
                return null;
            }

            // Source
            if (Arguments.ValueList[1].Type != C2ScriptVariable.EType.String)
            {
                // The source must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": StopSoundEffect() failed, expected String for source.", Color.Coral);
                return null;
            }
            string Source = Arguments.ValueList[1].ValueString;
            
            // Make sure it has a sound effect.
            BESoundEffect SoundBehaviorScript = Object.FindBehavior(BESoundEffect.TypeCode) as BESoundEffect;
            if (SoundBehaviorScript != null)
            {
                // The match uses exact, case-sensitive string equality, so the source must be
                // written exactly as the behavior stores it.
                if (SoundBehaviorScript.SoundEffectSource == Source)
                {
                    SoundBehaviorScript.Deactivate();
                }
                else
                {
                    // A source mismatch leaves the sound playing and reports the mismatch.
                    Globals.Console.Print("Script \"" + Caller.FileName + "\": StopSoundEffect() failed, sound source did not match.", Color.Coral);
                }
            }
            else
            {
                // An object without BESoundEffect is reported.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": StopSoundEffect() failed, could not sound behavior.", Color.Coral);
            }

            return null;
        }

        /// <summary>
        /// Marks a named door as hackable. No function here clears the flag again.
        /// </summary>
        public static C2ScriptVariable EnableHackableDoorByName(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get state.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play EnableHackableDoorByName returns silently.
            if (PlayState == null)
            {
                return null;
            }

            // Check arguments.
            if (Arguments.ValueList.Count < 1)
            {
                // The door name is required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": EnableHackableDoorByName() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // Arg (ObjectName)
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The door name must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": EnableHackableDoorByName() failed, expected String for door name.", Color.Coral);
                return null;
            }
            string EnemyName = Arguments.ValueList[0].ValueString;

            // Get the game object.
            CGameObject EnemyObj = PlayState.Scene.FindGameObjectWithName(EnemyName);
            if (EnemyObj == null)
            {
                // A missing object is reported.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": EnableHackableDoorByName() failed, could not find door object.", Color.Coral);
                return null;
            }

            // Make sure it's a door.
            BEDoor DoorBehavior = EnemyObj.FindBehavior(BEDoor.TypeCode) as BEDoor;
            // An object without BEDoor is reported.
            if (DoorBehavior != null)
            {
                // Hackable is set on the door's behavior.
                DoorBehavior.Hackable = true;
            }
            else
            {
                Globals.Console.Print("Script \"" + Caller.FileName + "\": EnableHackableDoorByName() failed, could not find door behavior.", Color.Coral);
            }

            // No return value.
            return null;
        }

        /// <summary>
        /// Hides a named door by setting DoorHidden; RevealDoorByName clears it.
        /// </summary>
        public static C2ScriptVariable HideDoorByName(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get state.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play HideDoorByName returns silently.
            if (PlayState == null)
            {
                return null;
            }

            // Check arguments.
            if (Arguments.ValueList.Count < 1)
            {
                // The door name is required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": HideDoorByName() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // Arg (ObjectName)
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The door name must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": HideDoorByName() failed, expected String for door name.", Color.Coral);
                return null;
            }
            string EnemyName = Arguments.ValueList[0].ValueString;

            // Get the game object.
            CGameObject EnemyObj = PlayState.Scene.FindGameObjectWithName(EnemyName);
            if (EnemyObj == null)
            {
                // A missing object is reported.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": HideDoorByName() failed, could not find door object.", Color.Coral);
                return null;
            }

            // Make sure it's a door.
            BEDoor DoorBehavior = EnemyObj.FindBehavior(BEDoor.TypeCode) as BEDoor;
            // An object without BEDoor is reported.
            if (DoorBehavior != null)
            {
                DoorBehavior.DoorHidden = true;
            }
            else
            {
                Globals.Console.Print("Script \"" + Caller.FileName + "\": HideDoorByName() failed, could not find door behavior.", Color.Coral);
            }

            // No return value.
            return null;
        }

        /// <summary>
        /// Reveals a named door by clearing DoorHidden. The messages reuse HideDoorByName's
        /// wording.
        /// </summary>
        public static C2ScriptVariable RevealDoorByName(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get state.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play RevealDoorByName returns silently.
            if (PlayState == null)
            {
                return null;
            }

            // Check arguments.
            if (Arguments.ValueList.Count < 1)
            {
                // The door name is required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": HideDoorByName() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // Arg (ObjectName)
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The door name must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": HideDoorByName() failed, expected String for door name.", Color.Coral);
                return null;
            }
            string EnemyName = Arguments.ValueList[0].ValueString;

            // Get the game object.
            CGameObject EnemyObj = PlayState.Scene.FindGameObjectWithName(EnemyName);
            if (EnemyObj == null)
            {
                // A missing object is reported.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": HideDoorByName() failed, could not find door object.", Color.Coral);
                return null;
            }

            // Make sure it's a door.
            BEDoor DoorBehavior = EnemyObj.FindBehavior(BEDoor.TypeCode) as BEDoor;
            // An object without BEDoor is reported.
            if (DoorBehavior != null)
            {
                DoorBehavior.DoorHidden = false;
            }
            else
            {
                Globals.Console.Print("Script \"" + Caller.FileName + "\": HideDoorByName() failed, could not find door behavior.", Color.Coral);
            }

            // No return value.
            return null;
        }

        /// <summary>
        /// Returns a uniform float between two bounds. It needs no play state, but both bounds must
        /// be Float literals.
        /// </summary>
        public static C2ScriptVariable GetRandomNumber(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Make sure we have at least 2 arguments for bounds.
            if (Arguments.ValueList.Count < 2)
            {
                // Both bounds are required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": GetRandomNumber() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // What are the arguments?
            // Lower limit.
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.Float)
            {
                // The lower limit must be a Float; 0 as an Int is rejected.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": GetRandomNumber() failed, expected float for lower limit.", Color.Coral);
                return null;
            }
            float LowerLimit = Arguments.ValueList[0].ValueFloat;

            // Upper limit.
            if (Arguments.ValueList[1].Type != C2ScriptVariable.EType.Float)
            {
                // The upper limit must be a Float.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": GetRandomNumber() failed, expected float for lower upper limit.", Color.Coral);
                return null;
            }
            float UpperLimit = Arguments.ValueList[1].ValueFloat;

            // A new System.Random is created on every call.
            System.Random rn = new System.Random();
            // NextDouble lies in [0, 1), so the result is at least Lower and below Upper. With
            // bounds 2.0 and 5.0 and a draw of 0.5, the result is 0.5 × 3 + 2 = 3.5. Reversed
            // bounds give a value above Upper and up to Lower.
            float ReturnValue = (float)rn.NextDouble() * (UpperLimit - LowerLimit) + LowerLimit;

            return new C2ScriptVariable(ReturnValue);
        }

        /// <summary>
        /// Replaces the scene's LevelGravity with a Float.
        /// </summary>
        public static C2ScriptVariable ChangeRoomGravity(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get state.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play ChangeRoomGravity returns silently.
            if (PlayState == null)
            {
                return null;
            }

            // Make sure we have at least 1 argument.
            if (Arguments.ValueList.Count < 1)
            {
                // The gravity argument is required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": ChangeRoomGravity() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // What are the arguments?
            // New gravity.
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.Float)
            {
                // The gravity must be a Float.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": ChangeRoomGravity() failed, expected float for new gravity.", Color.Coral);
                return null;
            }
            float NewGravity = Arguments.ValueList[0].ValueFloat;

            // LevelGravity is replaced outright; there is no clamp or sign check.
            PlayState.Scene.LevelGravity = NewGravity;

            // No return value.
            return null;
        }

        /// <summary>
        /// Sets ground and air resistance on the scene, capping each at 1.0 but leaving low values
        /// as given.
        /// </summary>
        public static C2ScriptVariable ChangeRoomResistance(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get state.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play ChangeRoomResistance returns silently.
            if (PlayState == null)
            {
                return null;
            }

            // Make sure we have at least 2 arguments.
            if (Arguments.ValueList.Count < 2)
            {
                // Both resistances are required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": ChangeRoomResistance() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // What are the arguments?
            // Resistance.
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.Float)
            {
                // The ground resistance must be a Float.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": ChangeRoomResistance() failed, expected float for new resistance.", Color.Coral);
                return null;
            }
            float NewResistance = Arguments.ValueList[0].ValueFloat;
            // Only the upper bound is enforced: 1.4 becomes 1.0, while -0.2 is kept.
            if (NewResistance > 1.0f)
                NewResistance = 1.0f;

            // Air resistance.
            if (Arguments.ValueList[1].Type != C2ScriptVariable.EType.Float)
            {
                // The air resistance must be a Float.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": ChangeRoomResistance() failed, expected float for new air resistance.", Color.Coral);
                return null;
            }
            float NewAirResistance = Arguments.ValueList[1].ValueFloat;
            // The same upper cap of 1.0 applies to air resistance.
            if (NewAirResistance > 1.0f)
                NewAirResistance = 1.0f;

            // Both values are assigned only after both have passed their checks.
            PlayState.Scene.LevelResistance = NewResistance;
            PlayState.Scene.LevelAirResistance = NewAirResistance;

            // No return value.
            return null;
        }

        /// <summary>
        /// Orders an object, named exactly, to fire a weapon ID at a target object, named exactly,
        /// for a Float duration.
        /// </summary>
        public static C2ScriptVariable FireWeaponAtGameObject(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get state.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play FireWeaponAtGameObject returns silently.
            if (PlayState == null)
            {
                return null;
            }

            // Make sure we have at least 4 arguments for object name, weapon id,target name, and duration.
            if (Arguments.ValueList.Count < 4)
            {
                // Source name, weapon ID, target name and duration are all required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": FireWeaponAtGameObject() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // What are the arguments?
            // Object name.
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The source object name must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": FireWeaponAtGameObject() failed, expected string for source object.", Color.Coral);
                return null;
            }
            string ObjectName = Arguments.ValueList[0].ValueString;
            
            // Weapon id.
            if (Arguments.ValueList[1].Type != C2ScriptVariable.EType.String)
            {
                // The weapon ID must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": FireWeaponAtGameObject() failed, expected string for weapon ID.", Color.Coral);
                return null;
            }
            string WeaponID = Arguments.ValueList[1].ValueString;

            // Game object to target
            if (Arguments.ValueList[2].Type != C2ScriptVariable.EType.String)
            {
                // The target name must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": FireWeaponAtGameObject() failed, expected string for targete object.", Color.Coral);
                return null;
            }
            string TargetName = Arguments.ValueList[2].ValueString;


            // Duration
            if (Arguments.ValueList[3].Type != C2ScriptVariable.EType.Float)
            {
                // The duration must be a Float.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": FireWeaponAtGameObject() failed, expected float for firing duration.", Color.Coral);
                return null;
            }
            float FiringDuration = Arguments.ValueList[3].ValueFloat;

            // Get targets.
            CGameObject SourceObject = null;
            CGameObject TargetObject= null;
            // The whole object list is scanned without breaking, so when several objects share a
            // name the last one in the list wins. The same name for source and target picks the
            // same object.
            foreach (CGameObject current in PlayState.Scene.GameObjectList)
            {
                if (current.Name == ObjectName)
                {
                    SourceObject = current;
                }

                if (current.Name == TargetName)
                {
                    TargetObject = current;
                }
            }

            // Fire!
            if (SourceObject != null && TargetObject != null)
            {
                // Every behavior on the source is tested. An object with both an enemy controller
                // and a rotation turret would be told to fire twice.
                foreach (IBehavior current in SourceObject.BehaviorList)
                {
                    BEEnemyController enemy = current as BEEnemyController;
                    if (enemy != null)
                    {
                        // The enemy controller carries out the order with the weapon ID, target
                        // and duration.
                        enemy.FireWeaponAtGameObject(WeaponID, TargetObject, FiringDuration);
                    }

                    BEEnemyRotationTurret turret = current as BEEnemyRotationTurret;
                    if (turret != null)
                    {
                        // A rotation turret receives the same order with the same arguments.
                        turret.FireWeaponAtGameObject(WeaponID, TargetObject, FiringDuration);
                    }
                }
            }

            // No return value.
            return null;
        }

        /// <summary>
        /// Orders a named object to fire a weapon ID at fixed X, Y coordinates for a Float
        /// duration. The messages reuse FireWeaponAtGameObject's labels.
        /// </summary>
        public static C2ScriptVariable FireWeaponAtLocation(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get state.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play FireWeaponAtLocation returns silently.
            if (PlayState == null)
            {
                return null;
            }

            // Make sure we have at least 5 arguments for object name, weapon id, target x, target y and duration.
            if (Arguments.ValueList.Count < 5)
            {
                // Source name, weapon ID, X, Y and duration are all required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": FireWeaponAtGameObject() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // What are the arguments?
            // Object name.
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The source object name must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": FireWeaponAtGameObject() failed, expected string for source object.", Color.Coral);
                return null;
            }
            string ObjectName = Arguments.ValueList[0].ValueString;

            // Weapon id.
            if (Arguments.ValueList[1].Type != C2ScriptVariable.EType.String)
            {
                // The weapon ID must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": FireWeaponAtGameObject() failed, expected string for weapon ID.", Color.Coral);
                return null;
            }
            string WeaponID = Arguments.ValueList[1].ValueString;

            // Location to target
            Vector2 TargetLocation = Vector2.Zero;
            if (Arguments.ValueList[2].Type != C2ScriptVariable.EType.Float)
            {
                // X must be a Float.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": FireWeaponAtGameObject() failed, expected string for targete object.", Color.Coral);
                return null;
            }
            TargetLocation.X = Arguments.ValueList[2].ValueFloat;

            if (Arguments.ValueList[3].Type != C2ScriptVariable.EType.Float)
            {
                // Y must be a Float.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": FireWeaponAtGameObject() failed, expected string for targete object.", Color.Coral);
                return null;
            }
            TargetLocation.Y = Arguments.ValueList[3].ValueFloat;

            // Duration
            if (Arguments.ValueList[4].Type != C2ScriptVariable.EType.Float)
            {
                // The duration must be a Float.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": FireWeaponAtGameObject() failed, expected float for firing duration.", Color.Coral);
                return null;
            }
            float FiringDuration = Arguments.ValueList[4].ValueFloat;

            // Get targets.
            CGameObject SourceObject = null;            
            // As in FireWeaponAtGameObject, the last object with the name is chosen.
            foreach (CGameObject current in PlayState.Scene.GameObjectList)
            {
                if (current.Name == ObjectName)
                {
                    SourceObject = current;
                }
            }

            // Fire!
            if (SourceObject != null )
            {
                // Each enemy controller or rotation turret on the source receives the order.
                foreach (IBehavior current in SourceObject.BehaviorList)
                {
                    BEEnemyController enemy = current as BEEnemyController;
                    if (enemy != null)
                    {
                        // The enemy controller is given the weapon ID, the coordinates and the
                        // duration.
                        enemy.FireWeaponAtLocation(WeaponID, TargetLocation, FiringDuration);
                    }

                    BEEnemyRotationTurret turret = current as BEEnemyRotationTurret;
                    if (turret != null)
                    {
                        // A rotation turret is given the same weapon ID, coordinates and duration.
                        turret.FireWeaponAtLocation(WeaponID, TargetLocation, FiringDuration);
                    }
                }
            }

            // No return value.
            return null;
        }

        /// <summary>
        /// Applies damage to a named enemy's controller through a damage unit built here.
        /// </summary>
        public static C2ScriptVariable DamageEnemy(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get state.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play DamageEnemy returns silently.
            if (PlayState == null)
            {
                return null;
            }

            // Make sure we have at least 2 arguments, enemy name and damage amount.
            if (Arguments.ValueList.Count < 2)
            {
                // The enemy name and the amount are required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": DamageEnemy() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // Arg (ObjectName)
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The enemy name must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": DamageEnemy failed, expected String for Enemy Game Object name.", Color.Coral);
                return null;
            }
            string EnemyName = Arguments.ValueList[0].ValueString;
            
            // Get the game object.
            CGameObject EnemyObj = PlayState.Scene.FindGameObjectWithName(EnemyName);

            // Damage Amount
            if (Arguments.ValueList[1].Type != C2ScriptVariable.EType.Float)
            {
                // The amount is checked after the lookup, so a bad amount returns before a missing
                // object is reported.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": DamageEnemy failed, expected float for damage amount.", Color.Coral);
                return null;
            }
            float DamageAmount = Arguments.ValueList[1].ValueFloat;

            // The missing-object check comes after the amount check.
            if (EnemyObj == null)
            {
                Globals.Console.Print("Script \"" + Caller.FileName + "\": DamageEnemy failed, could not find game object.", Color.Coral);
                return null;
            }

            // Make sure it's an enemy.
            BEEnemyController EnemyDamageBehavior = EnemyObj.FindBehavior("BEEnemyController") as BEEnemyController;
            if (EnemyDamageBehavior != null)
            {
                // The unit has the player's character behavior as its source, fixed team strings,
                // Melee type and zeros for its last two values, so damage from scripts looks like
                // a melee hit from the player.
                CDamageUnit TestDU = new CDamageUnit(Globals.PlayerControllerBehavior.CharacterBehavior, "Wellalor", "Rebels", DamageAmount, EDamageType.Melee, 0, 0);
                // DoDamage on the controller handles the unit from here.
                EnemyDamageBehavior.DoDamage(TestDU);
            }
            else
            {
                // An object without BEEnemyController is reported.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": DamageEnemy failed, could not find character behavior", Color.Coral);
            }

            return null;
        }

        /// <summary>
        /// Returns whole seconds taken from the total game time as an Int.
        /// </summary>
        public static C2ScriptVariable GetGameTime(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get the game time.
            TimeSpan TS = Globals.TimeManager.TotalGameTime;

            // TimeSpan.Seconds is the seconds part of the span, from 0 to 59, not the total; a
            // game time of 125 seconds gives 5.
            return new C2ScriptVariable(TS.Seconds);
        }

        /// <summary>
        /// Adds a Save map marker at a named save point object, using an ID built from the current
        /// room.
        /// </summary>
        public static C2ScriptVariable CreateSavePointMarker(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get state.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play CreateSavePointMarker returns silently.
            if (PlayState == null)
            {
                return null;
            }

            // Make sure we have at least 1 argument, the save point name.
            if (Arguments.ValueList.Count < 1)
            {
                // The save point name is required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": CreateSavePointMarker() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // Object name.
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The save point name must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": CreateSavePointMarker() failed, expected String for save point name.", Color.Coral);
                return null;
            }
            string ObjectName = Arguments.ValueList[0].ValueString;
            
            // Get the game object.
            CGameObject Object = PlayState.Scene.FindGameObjectWithName(ObjectName);
            if (Object == null)
            {
                // A missing object is reported.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": CreateSavePointMarker() failed, could not find save point object.", Color.Coral);
                return null;
            }

            // Make sure it's a save point.
            BESavePoint SaveBehaviorScript = Object.FindBehavior( BESavePoint.TypeCode ) as BESavePoint;
            // The marker is added only when the object has a BESavePoint.
            if (SaveBehaviorScript != null)
            {
                // The ID is CurrentRoom with Save appended, so each room has one save marker ID,
                // and a second call in the same room reuses it.
                string SaveName = PlayState.Scene.CurrentRoom + "Save";
                // The object's Location, not LocationWorld, gives the marker position.
                Globals.PlayerState.AddMapMarker(SaveName, PlayState.Scene.CurrentRoom, Object.Location.X, Object.Location.Y, "Save");
            }
            else
            {
                // An object without BESavePoint is reported.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": CreateSavePointMarker() failed, could not find save behavior.", Color.Coral);
            }

            return null;
        }

        /// <summary>
        /// Makes an objective the active one by ID, through the player state.
        /// </summary>
        public static C2ScriptVariable SetActiveQuestObjective(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Make sure we have 1 arguments: ID.
            if (Arguments.ValueList.Count < 1)
            {
                // The objective ID is required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": SetActiveQuestObjective() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // ID
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The objective ID must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": SetActiveQuestObjective() failed, expected String for objective id.", Color.Coral);
                return null;
            }
            string ID = Arguments.ValueList[0].ValueString;

            // Handling of an unknown ID is left to the player state.
            Globals.PlayerState.SetActiveQuestObjective(ID);
            return null;
        }

        /// <summary>
        /// Deactivates the calling script's own object, without clearing Parent as
        /// DeleteGameObjectsWithName does.
        /// </summary>
        public static C2ScriptVariable DeleteThisGameObject(C2Script Caller, C2ScriptVariable Arguments)
        {
            CGameObject Object = Caller.GameObject;
            // A script with no game object makes this a no-op.
            if (Object != null)
            {
                Object.Active = false;
            }

            // No return value.
            return null;
        }

        /// <summary>
        /// Adds a Hacking map marker for a named object, falling back to an object literally named
        /// ModConsole when the name is not found.
        /// </summary>
        public static C2ScriptVariable CreateHackingMarker(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get state.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play CreateHackingMarker returns silently.
            if (PlayState == null)
            {
                return null;
            }

            // Make sure we have at least 1 argument, the hacking point name.
            if (Arguments.ValueList.Count < 1)
            {
                // The hacking point name is required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": CreateHackingMarker() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // Object name.
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The hacking point name must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": CreateHackingMarker() failed, expected String for hacking point name.", Color.Coral);
                return null;
            }
            string ObjectName = Arguments.ValueList[0].ValueString;

            // Get the game object.
            CGameObject Object = PlayState.Scene.FindGameObjectWithName(ObjectName);
            if (Object == null)
            {
                // The fallback lookup runs only when the given name has no match.
                Object = PlayState.Scene.FindGameObjectWithName("ModConsole");
                if (Object == null)
                {
                    // The message mentions a save point although it reports a failed hacking
                    // lookup.
                    Globals.Console.Print("Script \"" + Caller.FileName + "\": CreateHackingMarker() failed, could not find save point object.", Color.Coral);
                    return null;
                }
            }

            // Make sure it's a hackable object.
            BEHackable HackBehaviorScript = Object.FindBehavior(BEHackable.TypeCode) as BEHackable;
            // BEHackable is checked first; only when it is missing is BEModConsole tried.
            if (HackBehaviorScript != null)
            {
                // A hackable object gets an ID of CurrentRoom plus Hack.
                string SaveName = PlayState.Scene.CurrentRoom + "Hack";
                Globals.PlayerState.AddMapMarker(SaveName, PlayState.Scene.CurrentRoom, Object.Location.X, Object.Location.Y, "Hacking");
            }
            else
            {
                // Objects without BEHackable are checked for a BEModConsole next.
                BEModConsole ModConsoleBehaviorScript = Object.FindBehavior(BEModConsole.TypeCode) as BEModConsole;
                if (ModConsoleBehaviorScript != null)
                {
                    // A mod console's marker ID is CurrentRoom plus Save, the same ID
                    // CreateSavePointMarker builds for that room.
                    string SaveName = PlayState.Scene.CurrentRoom + "Save";
                    // The marker type is Hacking, and the position is taken from the object's
                    // Location.
                    Globals.PlayerState.AddMapMarker(SaveName, PlayState.Scene.CurrentRoom, Object.Location.X, Object.Location.Y, "Hacking");
                }
                else
                {
                    // An object with neither behavior is reported.
                    Globals.Console.Print("Script \"" + Caller.FileName + "\": CreateHackingMarker() failed, could not find hack behavior.", Color.Coral);
                }
            }

            return null;
        }

        /// <summary>
        /// Spawns a prefab at the calling script's own object, optionally at its centre and with an
        /// X, Y offset.
        /// </summary>
        public static C2ScriptVariable SpawnPrefabOnThis(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get state.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play SpawnPrefabOnThis returns silently.
            if (PlayState == null)
            {
                return null;
            }

            // Make sure we have at least 1 arguments.
            if (Arguments.ValueList.Count < 1)
            {
                // Only the prefab source is required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": SpawnPrefabOnThis() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // What do the arguments mean?

            // PrefabSource
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The prefab source must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": SpawnPrefabOnThis() failed, expected String for PrefabSource.", Color.Coral);
                return null;
            }
            string PrefabSource = Arguments.ValueList[0].ValueString;

            // Make sure the file extension is appended.
            if (!PrefabSource.ToLower().EndsWith(".prefab"))
            {
                // The extension check ignores case, as in SpawnGameObjectPrefab.
                PrefabSource += ".prefab";
            }

            // SpawnPosition
            
            CGameObject SpawnPosition = Caller.GameObject;
            // A script with no game object cannot spawn; the message uses SpawnPrefab's wording.
            if (SpawnPosition == null)
            {
                Globals.Console.Print("Script \"" + Caller.FileName + "\": SpawnPrefab() failed, could not resolve TargetGameObject.", Color.Coral);
                return null;
            }
            // The default point is the object's LocationWorld.
            Vector2 SpawnLocation = SpawnPosition.LocationWorld;

            // Spawn at the center of the object.
            // Bool
            if (Arguments.ValueList.Count > 1)
            {
                // Only an Int of exactly 1 in the second argument switches to CenterWorld; 0,
                // other numbers or a Float keep LocationWorld.
                if(Arguments.ValueList[1].Type == C2ScriptVariable.EType.Int)
                {
                    if (Arguments.ValueList[1].ValueInt == 1)
                    {
                        SpawnLocation = SpawnPosition.CenterWorld;
                    }
                }
            }

            // Relative Location
            if (Arguments.ValueList.Count > 3)
            {
                // The offset applies only when there are at least four arguments and both values
                // are Floats. It is added after the centre choice, so LocationWorld (100, 50) with
                // an offset of (8, -4) spawns at (108, 46).
                if (Arguments.ValueList[2].Type == C2ScriptVariable.EType.Float &&
                    Arguments.ValueList[3].Type == C2ScriptVariable.EType.Float)
                {
                    SpawnLocation += new Vector2(Arguments.ValueList[2].ValueFloat, Arguments.ValueList[3].ValueFloat);
                }
            }

            // Create the prefab.
            CGameObject ObjectCreated = PlayState.Scene.SpawnPrefab(PrefabSource, true, null, null, SpawnLocation);

            // We really don't want to pass a pointer to a game object to a script since it can mean a lot of things and can cause
            // memory leak problems or other weirdness.
            return null;
        }

        /// <summary>
        /// Replaces the scene's level bounds with a rectangle at (0, 0) of the given Int width and
        /// height.
        /// </summary>
        public static C2ScriptVariable ChangeLevelSize(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get state.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play ChangeLevelSize returns silently.
            if (PlayState == null)
            {
                return null;
            }

            // Make sure we have at least 2 arguments, width and height.
            if (Arguments.ValueList.Count < 2)
            {
                // The width and the height are required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": ChangeLevelSize() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // What are the arguments?
            // Width.
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.Int)
            {
                // The width must be an Int.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": ChangeLevelSize() failed, expected int for width.", Color.Coral);
                return null;
            }
            int Width = Arguments.ValueList[0].ValueInt;

            // Height.
            if (Arguments.ValueList[1].Type != C2ScriptVariable.EType.Int)
            {
                // The height must be an Int.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": ChangeLevelSize() failed, expected int for height.", Color.Coral);
                return null;
            }
            int Height = Arguments.ValueList[1].ValueInt;
            
            // The origin is always (0, 0), so only the size can change; no check is made on the
            // values.
            PlayState.Scene.LevelSize = new Microsoft.Xna.Framework.Rectangle(0, 0, Width, Height);

            // No return value.
            return null;
        }

        /// <summary>
        /// Tells the pause-screen map whether to show a room's path. The messages call it
        /// SetRoomPathing.
        /// </summary>
        public static C2ScriptVariable SetRoomNoPath(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Get state.
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // Outside play SetRoomNoPath returns silently.
            if (PlayState == null)
            {
                return null;
            }

            // Make sure we have at least 2 arguments 
            if (Arguments.ValueList.Count < 2)
            {
                // The room source and the flag are required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": SetRoomPathing() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // What are the arguments?
            // room source.
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The room source must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": SetRoomPathing() failed, expected string for room source.", Color.Coral);
                return null;
            }
            string RoomSource = Arguments.ValueList[0].ValueString;

            // Make sure the file extension is appended.
            if (!RoomSource.EndsWith(".room"))
            {
                // The extension check is case-sensitive, as in AddMapMarker and DiscoverRoom.
                RoomSource += ".room";
            }

            // true or false.
            if (Arguments.ValueList[1].Type != C2ScriptVariable.EType.Int)
            {
                // The flag must be an Int.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": SetRoomPathing() failed, expected int for true/false.", Color.Coral);
                return null;
            }
            // Any non-zero Int counts as true, so 2 or -1 is the same as 1.
            bool PathVisible = !(Arguments.ValueList[1].ValueInt == 0);

            // Tell the map about the room.
            PlayState.PauseScreen.MapScreen.SetRoomNoPath(RoomSource, PathVisible);

            return null;
        }

        /// <summary>
        /// Replaces an objective's description by ID. The messages say CompleteQuestObjective.
        /// </summary>
        public static C2ScriptVariable UpdateObjectiveDescription(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Make sure we have 2 arguments ObjID, Description.
            if (Arguments.ValueList.Count < 2)
            {
                // The objective ID and the description are required.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": CompleteQuestObjective() failed, not enough arguments.", Color.Coral);
                return null;
            }

            // Objective ID
            if (Arguments.ValueList[0].Type != C2ScriptVariable.EType.String)
            {
                // The objective ID must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": CompleteQuestObjective() failed, expected String for ObjID.", Color.Coral);
                return null;
            }
            string ID = Arguments.ValueList[0].ValueString;

            // Description
            if (Arguments.ValueList[1].Type != C2ScriptVariable.EType.String)
            {
                // The description must be a String.
                Globals.Console.Print("Script \"" + Caller.FileName + "\": CompleteQuestObjective() failed, expected String for description.", Color.Coral);
                return null;
            }
            string Desc = Arguments.ValueList[1].ValueString;
            
            // An unknown ID is handled inside the player state.
            Globals.PlayerState.UpdateObjectiveDescription(ID, Desc);

            // No return value.
            return null;
        }

        /// <summary>
        /// Returns 1 when the control manager says the keyboard has input priority, otherwise 0.
        /// </summary>
        public static C2ScriptVariable CheckForKeyboard(C2Script Caller, C2ScriptVariable Arguments)
        {
            // The bool is turned into an int so scripts can compare it with a number.
            return new C2ScriptVariable (Globals.ControlManager.KeyboardHasInputPriority? 1:0);
        }

        /// <summary>
        /// Calls the resource manager's manual texture release; no arguments are read.
        /// </summary>
        public static C2ScriptVariable ReleaseTextures(C2Script Caller, C2ScriptVariable Arguments)
        {
            // Which textures are released is decided by ReleaseTexturesManually.
            Globals.ResourceManager.ReleaseTexturesManually();
            return null;
        }
    }
}
