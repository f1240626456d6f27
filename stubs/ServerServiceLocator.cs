// Stand-in for the SolleNix VPN service core (SolleNixVpn.Service: the VPN engine with its tunnel
// driver and servers). TalreVia hosts that core but does not hold it, and it is not rebuilt here:
// this file only lets the host's code run, logging what it is asked to do.
using System.ComponentModel.Design;
using SolleNix.Utils.Logging;

namespace SolleNixVpn.Service
{
    public static class ServerServiceLocator
    {
        public static ServiceContainer IoC { get; } = new ServiceContainer();

        public static MessageHub Hub { get; } = new MessageHub();

        public static void Start()
        {
            Logger.Info("VPN service core started");
        }

        public static void Stop()
        {
            Logger.Info("VPN service core stopped");
        }
    }

    public class MessageHub
    {
        public void Publish<T>(T message)
        {
            Logger.Info("Published {0}", typeof(T).Name);
        }
    }
}

namespace SolleNixVpn.Service.Messages
{
    public class ServiceWokeUpMessage
    {
    }
}
