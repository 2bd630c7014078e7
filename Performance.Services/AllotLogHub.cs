/*
 * Pushes allotment log messages to SignalR clients grouped by a group name, and remembers in the
 * memory cache which group each connection last joined, under "AllotLogGroup_" plus the connection
 * ID. A client calls AddGroup after connecting so that it receives that group's messages.
 * OnDisconnectedAsync reads and clears the same cache entry to take the connection out of the
 * group.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Caching.Memory;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Performance.Services
{
    public class HubGroupInfo
    {
        public DateTime AddTime { get; set; }
        public string ConnectionId { get; set; }
    }
    public class AllotLogHub:Hub
    {
        private readonly ILogger<AllotLogHub> logger;
        private readonly IMemoryCache cache;  

        public AllotLogHub(ILogger<AllotLogHub> logger, IMemoryCache cache)
        {
            this.logger = logger;
            this.cache = cache;
        }        
        //重写连接
        public override Task OnConnectedAsync()
        {
            logger.LogDebug("日志推送 连接"+ Context.ConnectionId);
            return base.OnConnectedAsync();
        }
        //断开连接
        public override Task OnDisconnectedAsync(Exception exception)
        {
            var cId = Context.ConnectionId;
            logger.LogDebug("日志推送 断开连接" + cId); 
            // Same key format as AddGroup, so the group name stored there is found here.
            var key = "AllotLogGroup_" + cId;
            string last;
            if (cache.TryGetValue(key, out last))
            {
                cache.Remove(key);
            }          
            // When no entry is found, because the connection never joined or its one-hour entry
            // expired, last is null and the empty string is used as the group name.
            var groupName = last ?? "";
            logger.LogDebug("日志推送 断开连接" + cId + "-" + groupName);  
            Groups.RemoveFromGroupAsync(cId, groupName);
            return base.OnDisconnectedAsync(exception);
        }
        //添加到组
        public async Task AddGroup(string token,string groupName)
        {
            // Only a signed, unexpired login token may join a group and receive its log.
            if (JwtTokenHelper.GetPrincipal(token) == null)
            {
                throw new HubException("Token无效");
            }
            var conId = Context.ConnectionId;
            var key = "AllotLogGroup_" + conId;
            string last;
            if (cache.TryGetValue(key, out last))
            {
                cache.Remove(key);
            }
            // The entry expires one hour after the join, replacing any earlier name for this
            // connection.
            cache.Set(key,groupName,TimeSpan.FromHours(1));
            logger.LogDebug("日志推送 添加用户组" + conId + "-" + groupName);     
            await Groups.AddToGroupAsync(conId, groupName);
        }
        //发送消息
        public async Task SendMessage(string groupName, string message)
        {
            // Every connection in the group gets ReceiveMessage with the fixed first argument "测试"
            // and the message.
            await Clients.Group(groupName).SendAsync("ReceiveMessage","测试",message);
        }
    }   
}
