/*
 * Contract for a login provider. Every method receives the TelraraSecurity context, and
 * ParseCommandline also gets the raw command-line arguments.
 */
using System;

namespace Veldetor.Core.Security
{
    public interface IAuthorizationProvider
    {
        User CurrentUser { get; }
        bool IsLoggedIn { get; }
        bool IsAdministrator { get; }
        void ParseCommandline(TelraraSecurity context, string[] args);
        void Initialize(TelraraSecurity context);
        bool UpgradeToAdmin(TelraraSecurity context, Object owner);
        bool ExecutionAllowed(TelraraSecurity context);
    }
}
