/*
 * Runs small scripts through the engine. LoadScript writes the text to a .script file in the
 * fixture's data folder and loads it through the resource manager; each test then calls Execute
 * with an empty variable table and calls Update to step the script. Results are read from
 * C2Script.GlobalProperties, the static table that Global.Name in a script reads and writes and
 * that every test in the process shares, so each test clears the names it used in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Wellalor.Game.Script;
using Xunit;

namespace Wellalor.Tests
{
    /// <summary>
    /// Sharing this xUnit collection gives these tests the same EngineFixture and keeps them from
    /// running in parallel with the other engine tests.
    /// </summary>
    [Collection("Engine")]
    public class ScriptTests
    {
        EngineFixture _Engine;

        public ScriptTests(EngineFixture Engine)
        {
            _Engine = Engine;
        }

        /// <summary>
        /// Writes Scripts/Tests/Name.script into the data folder and loads it as triggers do.
        /// </summary>
        C2Script LoadScript(string Name, string Text)
        {
            string Folder = Path.Combine(_Engine.Folder, "Data", "Scripts", "Tests");
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, Name + ".script"), Text);
            return Globals.ResourceManager.LoadScript("Scripts/Tests/" + Name);
        }

        static C2ScriptVariable Global(string Name)
        {
            C2ScriptVariable Variable;
            // Null for a global the script never set, so tests can assert that a statement did not
            // run.
            return C2Script.GlobalProperties.TryGetValue(Name, out Variable) ? Variable : null;
        }

        static void RemoveGlobals()
        {
            // Every global the scripts below write must be listed here, or its value carries into
            // later tests.
            foreach (string Name in new[] { "TestRuns", "TestCount", "TestHalf", "TestText", "TestBranch", "TestDone", "TestBefore", "TestAfter" })
                C2Script.GlobalProperties.Remove(Name);
        }

        [Fact]
        public void ScriptRunsBuiltInsAndBranchesThenPausesOnWaitUntilTimeHasPassed()
        {
            // Traced: Int("4") is 4 and Int(2.9) is 2, so TestCount is 6; Float(3) / 2 is 1.5;
            // TestText is "n6"; 6 is not above 6, so the else-if branch sets "six".
            C2Script Script = LoadScript("Flow",
                "// Runs once; Wait resumes here, not from the top.\n" +
                "Global.TestRuns = Global.TestRuns + 1;\n" +
                "Global.TestCount = Int(\"4\") + Int(2.9);\n" +
                "Global.TestHalf = Float(3) / 2;\n" +
                "Global.TestText = \"n\" + String(Global.TestCount);\n" +
                "if (Global.TestCount > 6) {\n" +
                "    Global.TestBranch = \"big\";\n" +
                "} else if (Global.TestCount == 6) {\n" +
                "    Global.TestBranch = \"six\";\n" +
                "} else {\n" +
                "    Global.TestBranch = \"small\";\n" +
                "}\n" +
                "Wait(0.5);\n" +
                "Global.TestDone = 1;\n");
            GameTime Previous = Globals.TimeManager;
            // TestRuns starts at 0 so the first line's +1 can be seen; ending at 1 shows that Wait
            // resumed in place rather than from the top.
            C2Script.GlobalProperties["TestRuns"] = new C2ScriptVariable(0);
            try
            {
                Script.Execute(new Dictionary<string, C2ScriptVariable>());
                // One Update runs up to Wait(0.5) and pauses there, leaving TestDone unset.
                Script.Update();
                Assert.True(Script.IsRunning);
                Assert.Equal(6, Global("TestCount").ValueInt);
                Assert.Equal(1.5f, Global("TestHalf").ValueFloat);
                Assert.Equal("n6", Global("TestText").ValueString);
                Assert.Equal("six", Global("TestBranch").ValueString);
                Assert.Null(Global("TestDone"));

                // Wait counts game time: 0.3 s is not enough, 0.6 s is.
                Globals.TimeManager = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.3));
                // With 0.3 s elapsed per Update, 0.3 s of the 0.5 s wait has passed after this
                // call and 0.6 s after the next one, so the script then finishes.
                Script.Update();
                Assert.True(Script.IsRunning);
                Script.Update();
                Assert.False(Script.IsRunning);
                Assert.Equal(1, Global("TestDone").ValueInt);
                Assert.Equal(1, Global("TestRuns").ValueInt);
            }
            finally
            {
                Globals.TimeManager = Previous;
                RemoveGlobals();
            }
        }

        [Fact]
        public void UnknownFunctionStopsTheScriptAndMalformedScriptDoesNothing()
        {
            C2Script Unknown = LoadScript("Unknown",
                "Global.TestBefore = 1;\n" +
                "NoSuchFunction(1, 2.0, \"x\");\n" +
                "Global.TestAfter = 1;\n");
            C2Script Malformed = LoadScript("Malformed",
                "Global.TestBefore = 2;\n" +
                "Global.TestAfter = ;\n");
            try
            {
                Unknown.Execute(new Dictionary<string, C2ScriptVariable>());
                Unknown.Update();
                Assert.False(Unknown.IsRunning);
                Assert.Equal(1, Global("TestBefore").ValueInt);
                // The unknown call stops the script, so the line after it never runs.
                Assert.Null(Global("TestAfter"));

                // A script that does not parse still loads (callers only check for null) and
                // runs nothing.
                Assert.NotNull(Malformed);
                Malformed.Execute(new Dictionary<string, C2ScriptVariable>());
                Malformed.Update();
                Assert.False(Malformed.IsRunning);
                // Still 1 from the first script, which shows that the malformed script's valid
                // first line did not run either.
                Assert.Equal(1, Global("TestBefore").ValueInt);
            }
            finally
            {
                RemoveGlobals();
            }
        }
    }
}
