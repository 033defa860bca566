/*
 * Smoke tests on the shipped data through the shared engine fixture. The first test checks that
 * fonts, configuration, the character database and the play state are loaded, and that two Enter
 * presses bring the main menu to its file-select screen. The theory checks that each effect
 * exposes the techniques and parameters named in its row.
 */
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using Wellalor.State;
using Xunit;

namespace Wellalor.Tests
{
    [Collection("Engine")]
    public class StartTests
    {
        EngineFixture _Engine;

        public StartTests(EngineFixture Engine)
        {
            _Engine = Engine;
        }

        [Fact]
        public void EngineStartsFromShippedDataAndEnterGoesToFileSelect()
        {
            Assert.NotNull(Globals.FontNormal);
            Assert.NotNull(Globals.FontBoldGlow);
            Assert.NotEqual("", Globals.Configuration.FirstRoomSource);
            Assert.NotNull(Globals.CharacterDatabase.FindCharacterEntry("Wellalor"));
            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            Assert.NotNull(PlayState);

            // The splash, then the title; Enter goes on to the file-select screen.
            _Engine.PressKeys(Keys.Enter);
            // Ten frames after each press give the menu time to act on it before the next press.
            for (int i = 0; i < 10; i++) _Engine.Game.RunOneFrame();
            _Engine.PressKeys(Keys.Enter);
            for (int i = 0; i < 10; i++) _Engine.Game.RunOneFrame();

            // These private fields are read by reflection, so renaming _CurrentScreen or
            // _MainMenuScreen makes GetField return null and this test fail.
            FieldInfo Screen = typeof(CPlayState).Assembly.GetType("Wellalor.Interface.UIMainMenuScreen").GetField("_CurrentScreen", BindingFlags.NonPublic | BindingFlags.Instance);
            FieldInfo Menu = typeof(CPlayState).GetField("_MainMenuScreen", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Equal("FileSelect", Screen.GetValue(Menu.GetValue(PlayState)).ToString());
        }

        /// <summary>
        /// Each row gives the effect name, then space-separated technique names and parameter
        /// names; MapEffect lists no techniques.
        /// </summary>
        [Theory]
        [InlineData("SceneEffect", "Sprite SpriteRefract PointLight SpotLight", "CameraPosition CameraRotation CameraScale ScreenResolutionInverse HalfPixel Color2 AmbientLight LightColorEnergy LightPositionRange")]
        [InlineData("PostProcessEffect", "Copy PostProcess PostProcess_Fade PostProcess_CrossFade PostProcess_WipeLtoR PostProcess_WipeRtoL", "Contrast Brightness Power Highlights Shadows Tone TransitionWeight ScreenResolutionInverse")]
        [InlineData("MapEffect", "", "MatrixViewProjection MatrixWorld CameraPosition Color")]
        public void EffectHasEveryTechniqueAndParameterTheCodeNames(string Name, string Techniques, string Parameters)
        {
            Microsoft.Xna.Framework.Graphics.Effect Effect = Globals.ResourceManager.LoadEffect(Name);
            Assert.NotNull(Effect);
            // RemoveEmptyEntries turns an empty technique list into no checks.
            foreach (string Technique in Techniques.Split(' ', System.StringSplitOptions.RemoveEmptyEntries))
                Assert.True(Effect.Techniques[Technique] != null, Name + " lacks technique " + Technique);
            foreach (string Parameter in Parameters.Split(' '))
                Assert.True(Effect.Parameters[Parameter] != null, Name + " lacks parameter " + Parameter);
        }
    }
}
