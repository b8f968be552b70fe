/*
 * These tests start the game from its splash through typed commands on fresh sessions. They cover
 * the sign-in choice, automatic sign-in on restart, log-out, and the pause and quit menus. Each
 * test builds its own Session, so none of them shares a device or cloud folder with another.
 */
using Example;
using TankBreaker;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Jobs from the start: start-up, sign-in and log-out, pause and quit.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void StartUpGoesFromTheSplashThroughTheSignInChoiceToTheMainMenu()
        {
            // No account is configured here, so signing in is not an option that can succeed.
            var session = new Session();
            session.Type("wait 0.1");
            var logo = SceneBuilder.Get<UnityEngine.UI.Image>(session.Host.Scene.Menus.transform.GetChild(0).gameObject.GetComponent<LerpAlpha>(), "_image");
            // At 0.1 s the splash logo is partway through fading in. By 1.1 s it is fully opaque.
            Assert.InRange(logo.color.a, 0.05f, 0.5f);
            Assert.Contains("[SPLASH_MENU]", session.Type("wait 1", "screen"));
            Assert.Equal(1f, logo.color.a);
            // The sign-in choice appears once the splash has run for about 5 s in total.
            var choice = session.Type("wait 4", "screen");
            Assert.Contains("[LOGIN_MENU]", choice);
            Assert.Contains("[LOGIN]", choice);
            var main = session.Type("click NO", "wait 1", "screen");
            Assert.Contains("[MAIN_MENU]", main);
            Assert.DoesNotContain("[SPLASH_MENU]", main);
            Assert.Contains("(Sound On)", main);
            Assert.Contains("board (3D", main);
        }

        [Fact]
        public void SignInSyncsTheSaveSignsInAtTheNextStartAndLogOutReturnsToTheChoice()
        {
            var session = new Session("alice");
            session.ToMainMenu("LOGIN");
            // Signing in from the choice uploads the save straight away.
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(session.Cloud, "alice", "persistent.bin")));

            // The restart reuses the same device and cloud. Because AutoLogin was remembered, it
            // goes past the splash straight to the main menu.
            var again = session.Restart("alice");
            var start = again.Type("wait 5", "screen", "wait 1", "screen");
            Assert.DoesNotContain("[LOGIN_MENU]", start);
            Assert.Contains("[MAIN_MENU]", start);

            again.Play();
            Assert.Contains("[LOGOUT]", again.Type("click PAUSE", "screen"));
            // Logging out from the pause menu returns the next start to the sign-in choice.
            var choice = again.Type("click LOGOUT", "wait 5", "screen");
            Assert.Contains("[LOGIN_MENU]", choice);
        }

        [Fact]
        public void WithNoAccountSignInFailsAndTheGameGoesOn()
        {
            var session = new Session();
            var output = session.ToMainMenu("LOGIN");
            // With no account the failed sign-in is printed, but the game still reaches the main
            // menu, and the pause menu offers no log-out.
            Assert.Contains("sign-in failed", output);
            Assert.Contains("[MAIN_MENU]", session.Type("screen"));
            session.Play();
            Assert.DoesNotContain("[LOGOUT]", session.Type("click PAUSE", "screen"));
        }

        [Fact]
        public void PauseResumesWithEscapeAndQuitAsksFirst()
        {
            var session = new Session();
            session.ToMainMenu();
            session.Play();
            Assert.Contains("[PAUSE_MENU]", session.Type("click PAUSE", "screen"));
            // Pausing stops time. Escape resumes play and restores a time scale of 1.
            Assert.Equal(0f, UnityEngine.Time.timeScale);
            Assert.Contains("[GAME_MENU]", session.Type("escape", "screen"));
            Assert.Equal(1f, UnityEngine.Time.timeScale);
            // Answering NO to the quit question returns to the pause menu.
            Assert.Contains("[PAUSE_MENU]", session.Type("click PAUSE", "click QUIT", "click NO", "screen"));
            var bye = session.Type("click QUIT", "click YES", "screen");
            Assert.Contains("BYE!", bye);
            // The farewell is shown first, and the quit request is only checked after another
            // second has run.
            session.Type("wait 1");
            Assert.True(UnityEngine.Engine.QuitRequested);
        }
    }
}
