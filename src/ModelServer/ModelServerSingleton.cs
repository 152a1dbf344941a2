using System;
using System.Collections.Concurrent;
using System.Threading;
using Torrimex.Navsuite.CommandQueue;
using Torrimex.Toolkit.ExceptionManagement;

namespace Torrimex.Navsuite.ModelServer
{
    /// <summary>
    /// Runs commands against the model, one at a time under the model lock.
    /// </summary>
    public class ModelServerSingleton
    {
        #region Private members
        private static readonly ModelServerSingleton _Instance = new ModelServerSingleton();

        private readonly object _ModelLock = new object();
        private readonly BlockingCollection<ICommand> _Queue = new BlockingCollection<ICommand>();
        private Thread _Worker;
        #endregion

        private ModelServerSingleton()
        {
        }

        public static ModelServerSingleton Instance
        {
            get { return _Instance; }
        }

        #region Public methods
        /// <summary>
        /// Runs the command now; its exception (if any) goes to the out value.
        /// </summary>
        public object TryExecuteCommand(ICommand cmd, out Exception exception)
        {
            exception = null;
            lock (_ModelLock)
            {
                try
                {
                    return cmd.Execute();
                }
                catch (Exception ex)
                {
                    exception = ex;
                    return null;
                }
            }
        }

        /// <summary>
        /// Queues the command for the worker thread, which runs queued commands in order.
        /// </summary>
        public void TryBeginExecuteCommand(ICommand cmd, out Exception exception)
        {
            exception = null;
            lock (_Queue)
            {
                if (_Worker == null)
                {
                    _Worker = new Thread(Run);
                    _Worker.IsBackground = true;
                    _Worker.Name = "ModelServer";
                    _Worker.Start();
                }
            }
            _Queue.Add(cmd);
        }
        #endregion

        private void Run()
        {
            foreach (ICommand cmd in _Queue.GetConsumingEnumerable())
            {
                Exception ex;
                TryExecuteCommand(cmd, out ex);
                if (ex != null)
                {
                    ExceptionManager.Publish(ex);
                }
            }
        }
    }
}
