/*
 * Runs text scenarios through the example host and checks the mod's messages and the bodies'
 * printed end state. Run puts a scenario on standard input, captures standard output and calls the
 * host's entry point, which resets the scene before loading the mod. The constants join into
 * scenarios: Scene sets camera, hand and crate, then Grab, Hold and PressAgain add trigger changes
 * and frames.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

namespace UltimateTelekinesis2.Tests
{
    // One class, since the stand-ins' scene is static. The hand faces the crate 5 m away.
    public sealed class ModTests
    {
        /// <summary>
        /// Through the stub's quaternion product, rotation (0, 1, 0, 0) turns forward (0, 0, 1)
        /// into (0, 0, -1), so the hand points along negative z.
        /// </summary>
        private const string Hand = "hand 0 1 0 0 1 0 0\n";
        private const string Scene = "camera 10 0 0\n" + Hand + "body Crate 10 1 -5";
        private const string Grab = "\ntrigger 1\nrun 1 0.1\n";
        private const string Hold = "\ntrigger 1\nrun 200 0.01\n";
        private const string PressAgain = "trigger 0\nrun 1 0.01\ntrigger 1\n";

        private static string Run(string scenario)
        {
            StringWriter output = new StringWriter();
            Console.SetIn(new StringReader(scenario));
            Console.SetOut(output);
            // The host takes no arguments and reads only standard input, so an empty array is
            // enough, and the output is captured before the call.
            Assembly.Load("Example").EntryPoint.Invoke(null, new object[] { new string[0] });
            return output.ToString().TrimEnd();
        }

        [Fact]
        public void Load()
        {
            Assert.StartsWith("Initialized.", Run(""));
        }

        [Fact]
        public void ControllerWarnsOnceUntilPluggedIn()
        {
            string output = Run("run 3 0.01\n" + Scene + Grab);
            // The first three frames run with no hand plugged in; the warning appears once for all
            // three, and the hand plugged in later still grabs.
            Assert.Single(Regex.Matches(output, "controller not detected"));
            Assert.Contains("Grabbed: Crate", output);
        }

        [Theory]
        [InlineData(Scene)]
        [InlineData("camera 10 0 0 root\n" + Hand + "body Crate 0 1 -5")]
        public void GrabTurnsGravityOff(string scene)
        {
            string output = Run(scene + Grab);
            Assert.Contains("Grabbed: Crate", output);
            Assert.Contains("gravity off", output);
        }

        [Fact]
        public void HoldWhileTheTriggerStaysDown()
        {
            string output = Run(Scene + Hold);
            Assert.Single(Regex.Matches(output, "Grabbed"));
            Assert.Contains("Crate at (10.00, 1.00, -3.50)", output);
        }

        [Theory]
        [InlineData("", "(0.00, -9.81, 0.00) gravity on")]
        [InlineData(" nogravity", "(0.00, 0.00, 0.00) gravity off")]
        public void ReleaseRestoresGravity(string crate, string end)
        {
            string output = Run(Scene + crate + Hold + PressAgain + "run 10 0.1");
            Assert.Contains("Released.", output);
            // One second of frames after release: with gravity back on, ten steps of 0.1 s take
            // the velocity to 10 × -0.981 = -9.81, while a nogravity crate gets its own setting
            // back, not gravity.
            Assert.EndsWith(end, output);
        }

        [Fact]
        public void ThrowAlongTheHand()
        {
            string output = Run(Scene + Hold + "grip 1\nrun 1 0.1");
            Assert.Contains("Thrown.", output);
            // The -0.98 is one simulated 0.1 s step of gravity, 9.81 × 0.1, added after the throw
            // turns gravity back on.
            Assert.EndsWith("moving (0.00, -0.98, -12.00) gravity on", output);
        }

        [Fact]
        public void UnloadRestoresGravity()
        {
            Assert.EndsWith("gravity on", Run(Scene + Grab));
        }

        [Theory]
        [InlineData("camera 0 0 0\nbody Crate 0 1 -19\n", "No object hit.")]
        [InlineData("camera 0 0 0\nbody Pillar 0 1 -5 kinematic\n", "Target has no movable Rigidbody.")]
        [InlineData("body Crate 0 1 -5\n", "Could not read right-hand pose.")]
        public void GrabThatTakesNothingSaysWhy(string scene, string reason)
        {
            Assert.Contains(reason, Run(scene + Hand + Grab));
        }

        [Theory]
        [InlineData("\n")]
        [InlineData(Hold + PressAgain)]
        public void GripThrowsOnlyAHeldBody(string before)
        {
            Assert.DoesNotContain("Thrown.", Run(Scene + before + "grip 1\nrun 1 0.01"));
        }

        [Theory]
        [InlineData("-4", "6.00")]
        [InlineData("-6", "12.00")]
        public void FollowSpeedIsCapped(string crateZ, string speed)
        {
            Assert.Contains($"moving (0.00, 0.00, {speed}) gravity off", Run(Scene.Replace("-5", crateZ) + Grab));
        }
    }
}
