using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;

namespace WeOnlineApp.Hubs
{
    /// <summary>
    /// The hub browsers connect to; pushes go to the group a client joined (an invitation code,
    /// a topic, or "WeOnlineAppGroup").
    /// </summary>
    public class IwbHub : Hub
    {
        public Task JoinGroup(string groupName)
        {
            return Groups.AddToGroupAsync(Context.ConnectionId, groupName);
        }
    }
}
