// Stands in for the Windows Runtime: Windows.Security.Authentication.OnlineId. Signs in the account named by
// the environment variable ONLINEID_ACCOUNT, without a sign-in service.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Windows.Security.Authentication.OnlineId
{
    public enum CredentialPromptType
    {
        PromptIfNeeded,
        RetypeCredentials,
        DoNotPrompt,
    }

    public sealed class OnlineIdServiceTicketRequest
    {
        public OnlineIdServiceTicketRequest(string service, string policy)
        {
            Service = service;
            Policy = policy;
        }

        public string Service { get; }

        public string Policy { get; }
    }

    public sealed class OnlineIdServiceTicket
    {
        internal OnlineIdServiceTicket(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }

    public sealed class UserIdentity
    {
        internal UserIdentity(IReadOnlyList<OnlineIdServiceTicket> tickets)
        {
            Tickets = tickets;
        }

        public IReadOnlyList<OnlineIdServiceTicket> Tickets { get; }
    }

    public sealed class OnlineIdAuthenticator
    {
        /// <summary>One ticket per request whose Value is $ONLINEID_ACCOUNT; none when it is unset.</summary>
        public Task<UserIdentity> AuthenticateUserAsync(IEnumerable<OnlineIdServiceTicketRequest> requests, CredentialPromptType credentialPromptType)
        {
            var account = Environment.GetEnvironmentVariable("ONLINEID_ACCOUNT");
            var tickets = string.IsNullOrEmpty(account)
                ? new List<OnlineIdServiceTicket>()
                : requests.Select(request => new OnlineIdServiceTicket(account)).ToList();
            return Task.FromResult(new UserIdentity(tickets));
        }
    }
}
