namespace Assets.Utilities.Pool
{
    public interface IStorable
    {
        /// <summary>
        /// Deactivates the object and returns it to its pool. Storing a stored object does nothing.
        /// </summary>
        void Store();
    }
}
