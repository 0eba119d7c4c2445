namespace SmartStartInterfaces
{
    /// <summary>
    /// Public contract for user context data
    /// </summary>
    public interface IUserContextData
    {
        /// <summary>
        /// Loads the user context; returns whether this succeeded.
        /// </summary>
        bool Initialize();
    }
}
