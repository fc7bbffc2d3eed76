namespace Assets.Utilities.Pool
{
    public interface IPoolableGameObject
    {
        /// <summary>
        /// Called when the object is taken from its pool, before it is activated.
        /// </summary>
        void Init(IStorable storable);

        /// <summary>
        /// Called when the object has been stored, after it is deactivated.
        /// </summary>
        void Deinit();
    }
}
