// Stands in for classic ASP.NET SignalR (Microsoft.AspNet.SignalR): GlobalHost.ConnectionManager.GetHubContext<T>()
// whose Clients.Group(name).anyMethod(args) is sent through ASP.NET Core SignalR's IHubContext<T>.
using System;
using System.Dynamic;
using Microsoft.AspNet.SignalR.Hubs;
using CoreSignalR = Microsoft.AspNetCore.SignalR;

namespace Microsoft.AspNet.SignalR
{
    public interface IHubContext
    {
        IHubConnectionContext<dynamic> Clients { get; }
    }

    public interface IConnectionManager
    {
        IHubContext GetHubContext<T>() where T : CoreSignalR.Hub;
    }

    public static class GlobalHost
    {
        private static IServiceProvider _services;

        /// <summary>The host hands over its services once at start.</summary>
        public static void SetServiceProvider(IServiceProvider services) => _services = services;

        public static IConnectionManager ConnectionManager { get; } = new HubConnectionManager();

        private class HubConnectionManager : IConnectionManager
        {
            public IHubContext GetHubContext<T>() where T : CoreSignalR.Hub => new HubContext<T>();
        }

        private class HubContext<T> : IHubContext, IHubConnectionContext<object> where T : CoreSignalR.Hub
        {
            public IHubConnectionContext<dynamic> Clients => this;

            /// <summary>
            /// Group is the only member offered, and it takes no excluded connection ids; classic
            /// SignalR's Clients also has All, Client, Others and the like.
            /// </summary>
            public object Group(string groupName)
            {
                var services = _services ?? throw new InvalidOperationException("GlobalHost.SetServiceProvider was not called.");
                var context = (CoreSignalR.IHubContext<T>)services.GetService(typeof(CoreSignalR.IHubContext<T>));
                return new ClientProxy(context.Clients.Group(groupName));
            }
        }

        private class ClientProxy : DynamicObject
        {
            private readonly CoreSignalR.IClientProxy _proxy;

            public ClientProxy(CoreSignalR.IClientProxy proxy) => _proxy = proxy;

            public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
            {
                result = _proxy.SendCoreAsync(binder.Name, args);
                return true;
            }
        }
    }
}

namespace Microsoft.AspNet.SignalR.Hubs
{
    public interface IHubConnectionContext<T>
    {
        T Group(string groupName);
    }
}
