/*
 * Single shared instance that runs each command's Execute while holding one private lock and
 * returns the result to the caller.
 */
using Torrimex.Navsuite.CommandQueue;

namespace Torrimex.Navsuite.DataCacheServer
{
    /// <summary>
    /// Runs data storage commands synchronously under its own lock.
    /// </summary>
    public class DataCacheServerSingleton
    {
        private static readonly DataCacheServerSingleton _Instance = new DataCacheServerSingleton();
        private readonly object _Lock = new object();

        private DataCacheServerSingleton()
        {
        }

        public static DataCacheServerSingleton Instance
        {
            get { return _Instance; }
        }

        public object ExecuteCommand(ICommand cmd)
        {
            // Commands passed through this method never overlap, so one slow command holds up
            // every other caller.
            lock (_Lock)
            {
                return cmd.Execute();
            }
        }
    }
}
