/*
 * Tests for the static UserData store: values set, then read back after two private static fields
 * are reset, and a hint unlock that stays per puzzle.
 */
using System.IO;
using Assets.Game.Scripts.Data;
using Assets.Utilities.Types.Encoded;
using Xunit;

namespace Game.Tests
{
    public class UserDataTests
    {
        /// <summary>
        /// Overwrites a non-public static field of UserData by reflection, with null as the target
        /// because the field is static.
        /// </summary>
        private static void ForgetCache(string field, object value) =>
            typeof(UserData).GetField(field, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, value);

        [Fact]
        public void ProgressAndGameDataAreWrittenToFilesAndReadBackAfterAReload()
        {
            Directory.CreateDirectory(StaticData.DirectoryPath);
            // Includes both byte extremes, 0 and 255.
            var progress = new byte[] { 1, 0, 255, 7, 42 };

            UserData.PackedProgress = progress;
            // Exceeds int's 2147483647, so it only round-trips through a long.
            UserData.LastPlayedPuzzle = 1234567890123L;
            ForgetCache("_packedProgress", null);
            ForgetCache("_lastPlayedPuzzle", default(EncodedLong));

            Assert.Equal(progress, UserData.PackedProgress);
            Assert.Equal(1234567890123L, UserData.LastPlayedPuzzle);
        }

        [Fact]
        public void AHintUnlockIsKeptPerPuzzle()
        {
            UserData.HintUnlocked(77);

            // Only 77 was unlocked here, so puzzle 78 must still read false.
            Assert.True(UserData.IsHintUnlocked(77).Value);
            Assert.False(UserData.IsHintUnlocked(78).Value);
        }
    }
}
