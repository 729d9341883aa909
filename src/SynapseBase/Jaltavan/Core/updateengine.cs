/*
 * Named plugin hooks: before and after type loading, before exit, invoke and update calls, and a
 * version.
 */
using System;

namespace Jaltavan.Core
{
    public interface UpdateEngine : IPlugin, NamedItem
    {
        void PreTypeLoad();
        void PostTypeLoad();
        void PreExit();
        void UserInvoke();
        void SystemInvoke();
        void CoreUpdate();
        Version EngineVersion { get; }
    }
}
