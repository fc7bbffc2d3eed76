using System.Collections.Generic;

namespace Assets.Game.Scripts.GameLogic
{
    /// <summary>
    /// Instances whose running action (an animation, a spawn) must end before the player may act again.
    /// </summary>
    public static class CriticalInstancesInActionCollection
    {
        private static readonly List<object> Instances = new List<object>(8);

        public static bool HasEntries => Instances.Count > 0;

        public static bool Add(object instance)
        {
            if (Instances.Contains(instance))
            {
                return false;
            }

            Instances.Add(instance);
            return true;
        }

        public static void Remove(object instance)
        {
            Instances.Remove(instance);
        }
    }
}
