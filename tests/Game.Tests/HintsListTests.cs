using Assets.Game.Scripts.Data;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class HintsListTests
    {
        [Fact]
        public void DecodesTwoBitMovesLowBitsFirstAndStopsAtTheCount()
        {
            // Moves: Right, Down, Left, Up | Left  (2 bits each, 4 a byte, least significant first)
            var hints = ScriptableObject.CreateInstance<HintsList>();
            Fields.Set(hints, "_inputs", new byte[] { 0b_00_11_10_01, 0b_11 });
            Fields.Set(hints, "_inputsCount", (byte)5);

            Assert.Equal(HintsList.InputDirection.Right, hints.Get(0));
            Assert.Equal(HintsList.InputDirection.Down, hints.Get(1));
            Assert.Equal(HintsList.InputDirection.Left, hints.Get(2));
            Assert.Equal(HintsList.InputDirection.Up, hints.Get(3));
            Assert.Equal(HintsList.InputDirection.Left, hints.Get(4));
            Assert.Equal(HintsList.InputDirection.Undefined, hints.Get(5));
            Assert.Equal(HintsList.InputDirection.Undefined, hints.Get(-1));
        }
    }
}
