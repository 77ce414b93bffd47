using JsonFx.Json;
using OBDALIA.Renrevel;
using OBDALIA.ObjectRegistry;
using OBDALIA.Serialization;

namespace OBDALIA.Renrevel
{
    /// <summary>
    /// Main client for the game client to communicate with the Cards Plugin server.
    /// </summary>
    public abstract class BaseClient<TServerMessage> where TServerMessage : class
    {
        /// <summary>
        /// Filled in by the object registry, not the constructor, so it is null until that
        /// injection has run.
        /// </summary>
        [ObjectRegistryDependency]
        protected IServerConnection<TServerMessage> _connection;

        public BaseClient()
        {
        }
    }
}
