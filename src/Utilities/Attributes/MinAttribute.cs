using UnityEngine;

namespace Assets.Utilities.Attributes
{
    /// <summary>
    /// Keeps a float or int field at or above the minimum in the inspector.
    /// </summary>
    public class MinAttribute : PropertyAttribute
    {
        public readonly float Min;

        public MinAttribute(float min)
        {
            Min = min;
        }
    }
}
