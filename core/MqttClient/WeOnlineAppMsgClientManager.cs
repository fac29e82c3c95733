using System;
using System.Configuration;
using System.Threading;
using System.Threading.Tasks;
using IwbZero.AppServiceBase;
using Microsoft.AspNet.SignalR;
using MQTTnet;
using WeOnlineApp.Hubs;

namespace WeOnlineApp.MqttClient
{
    /// <summary>
    /// The one MQTT client of the application (broker from appSettings MqttBrokerHost/MqttBrokerPort).
    /// A message on a subscribed topic is pushed to the SignalR group named like the topic
    /// (client method "getPushScene", argument the payload text).
    /// </summary>
    public static class WeOnlineAppMsgClientManager
    {
        private static readonly SemaphoreSlim Lock = new SemaphoreSlim(1, 1);
        private static IMqttClient _client;

        /// <summary>The client id the engine addresses its messages to.</summary>
        public static string GetTargetClient()
        {
            return IwbConsts.ClientName;
        }

        /// <summary>Subscribes to the topic; false when the broker can't be reached.</summary>
        public static bool StartPushScene(string topic)
        {
            try
            {
                Run(async client => await client.SubscribeAsync(new MqttClientSubscribeOptionsBuilder().WithTopicFilter(topic).Build()));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Unsubscribes from the topic (nothing happens when not connected).</summary>
        public static void StopPushScene(string topic)
        {
            try
            {
                Run(async client => await client.UnsubscribeAsync(new MqttClientUnsubscribeOptionsBuilder().WithTopicFilter(topic).Build()));
            }
            catch (Exception)
            {
                // no broker: nothing was subscribed
            }
        }

        private static void Run(Func<IMqttClient, Task> action)
        {
            Lock.Wait();
            try
            {
                var client = ConnectAsync().GetAwaiter().GetResult();
                action(client).GetAwaiter().GetResult();
            }
            finally
            {
                Lock.Release();
            }
        }

        private static async Task<IMqttClient> ConnectAsync()
        {
            if (_client == null)
            {
                _client = new MqttClientFactory().CreateMqttClient();
                _client.ApplicationMessageReceivedAsync += e =>
                    PushAsync(e.ApplicationMessage.Topic, e.ApplicationMessage.ConvertPayloadToString());
            }
            if (!_client.IsConnected)
            {
                var options = new MqttClientOptionsBuilder()
                    .WithTcpServer(ConfigurationManager.AppSettings["MqttBrokerHost"],
                        int.Parse(ConfigurationManager.AppSettings["MqttBrokerPort"]))
                    .WithClientId(GetTargetClient())
                    .WithCleanSession()
                    .Build();
                await _client.ConnectAsync(options);
            }
            return _client;
        }

        private static Task PushAsync(string topic, string payload)
        {
            return GlobalHost.ConnectionManager.GetHubContext<IwbHub>().Clients.Group(topic).getPushScene(payload);
        }
    }
}
