using Xunit;

namespace Game.Tests
{
    public class StartTests
    {
        [Fact]
        public void ANewPlayerLandsInPuzzleOneWithTheMovementTutorial()
        {
            using var game = Games.Fresh();

            var screen = game.Screen();

            Assert.Contains("PUZZLE 1 \"First Steps\"", screen);
            Assert.Contains("#y..y#", screen);
            Assert.Contains("mentor: move with the arrow keys", screen);
            Assert.Contains("scheme Gameplay", screen);
        }
    }
}
