/*
 * Stand-in for the maker's mobile sync library (Lorvinix.Mobile.Sync): the sync manager that runs
 * its clients off the UI thread, and the app's sync setup.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Libronix.Utility;
using Libronix.Utility.Logging;
using Lorvinix.Mobile.Accounts;
using Lorvinix.Mobile.Lifecycle;
using Lorvinix.Sync.Client;
using Lorvinix.UserEvents.Manager;

namespace Lorvinix.Mobile.Sync
{
    public enum SyncManagerState
    {
        Idle,
        Syncing,
        Error,
    }

    public enum SyncPurpose
    {
        Default,
    }

    /// <summary>What the sync manager runs.</summary>
    public interface ISyncManagerClient
    {
        void Sync();
    }

    /// <summary>Runs a client of the second sync protocol.</summary>
    public sealed class SyncV2Client : ISyncManagerClient
    {
        readonly ISyncClient m_client;

        public SyncV2Client(ISyncClient client)
        {
            m_client = client;
        }

        public void Sync() => m_client.Sync();
    }

    public sealed class SyncManager
    {
        static readonly Logger Log = LogManager.GetLogger("SyncManager");
        readonly List<ISyncManagerClient> m_clients = new List<ISyncManagerClient>();

        public event EventHandler<GenericEventArgs<SyncManagerState>> StateChanged;

        public SyncManagerState State { get; private set; }

        public void AddClient(ISyncManagerClient client) => m_clients.Add(client);

        /// <summary>Goes Syncing, runs the clients on the thread pool, then goes Idle, or Error when a client fails.</summary>
        public void SyncNow(SyncPurpose purpose)
        {
            SetState(SyncManagerState.Syncing);
            Task.Run(() =>
            {
                var state = SyncManagerState.Idle;
                try
                {
                    foreach (var client in m_clients)
                        client.Sync();
                }
                catch (Exception e)
                {
                    Log.Error("Sync failed: {0}", e.Message);
                    state = SyncManagerState.Error;
                }
                SetState(state);
            });
        }

        void SetState(SyncManagerState state)
        {
            State = state;
            StateChanged.Raise(this, state);
        }
    }

    /// <summary>Would sync on the app's lifecycle events; the stand-in syncs only when the app asks.</summary>
    public sealed class AppSyncManager
    {
        public AppSyncManager(IApplicationLifecycle applicationLifecycle, AuthenticationManager authenticationManager,
            Func<SyncManager> getSyncManager, Func<UserEventManager> getUserEventManager)
        {
        }

        public void SetupSyncManager()
        {
        }
    }
}
