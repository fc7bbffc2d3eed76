/*
 * Mutable, serializable integer grid coordinate (I, J). Equality compares both components and the
 * hash combines them, so the struct works as a dictionary or set key.
 */
using System;

namespace Assets.Game.Scripts.PuzzleSystem
{
    [Serializable]
    public struct TemplateCell : IEquatable<TemplateCell>
    {
        public int I;
        public int J;

        public TemplateCell(int i, int j)
        {
            I = i;
            J = j;
        }

        /// <summary>
        /// Because this is a struct, calling this on a copy, such as an element read from a List,
        /// leaves the stored value unchanged.
        /// </summary>
        public void ApplyPosition(int i, int j)
        {
            I = i;
            J = j;
        }

        public void CopyPosition(TemplateCell templateCell)
        {
            I = templateCell.I;
            J = templateCell.J;
        }

        public bool Equals(TemplateCell other)
        {
            return I == other.I && J == other.J;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            return obj is TemplateCell cell && Equals(cell);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Shift binds tighter than XOR, so this computes I ^ (J << 2). For (1, 0) the hash
                // is 1, and for (0, 1) it is 4.
                return I.GetHashCode() ^ J.GetHashCode() << 2;
            }
        }

        public override string ToString()
        {
            return $"({I}, {J})";
        }

        public static bool operator ==(TemplateCell a, TemplateCell b)
        {
            return a.I == b.I && a.J == b.J;
        }

        public static bool operator !=(TemplateCell a, TemplateCell b)
        {
            return a.I != b.I || a.J != b.J;
        }
    }
}
