/*
 * Plain stand-ins for the maker's servers and their clients: the account service (any non-empty
 * email and password signs in), the user-event service, and the sync service's client protocol.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Libronix.Utility.Data;
using Libronix.Utility.Net;

namespace Lorvinix.AccountServices.V1.Client
{
    public sealed class AccountServicesClient
    {
        /// <summary>Signs in, creating the account when there is none: any password is accepted. Gives
        /// the user's id, which stays the same for an email address.</summary>
        public int SignIn(string email, string password)
        {
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(email.Trim().ToLowerInvariant()));
            return BitConverter.ToInt32(hash, 0) & int.MaxValue;
        }
    }
}

namespace Lorvinix.UserEvents.Client
{
    public sealed class UserEventServiceClientSettings
    {
        public WebServiceRequestSettings RequestSettings { get; set; }
    }

    public sealed class UserEventServiceClient
    {
        public UserEventServiceClient(Uri baseUri, UserEventServiceClientSettings settings, object state)
        {
        }
    }
}

namespace Lorvinix.UserEvents.Manager
{
    using Lorvinix.UserEvents.Client;

    /// <summary>Records no events: nothing in the app records any.</summary>
    public sealed class UserEventManager
    {
        public UserEventManager(IConnectorProviderFactory dataFolder, UserEventServiceClient serviceClient)
        {
        }
    }
}

namespace Lorvinix.Sync.Client
{
    /// <summary>A client of the sync service's second protocol: one run of it syncs its data.</summary>
    public interface ISyncClient
    {
        void Sync();
    }
}
