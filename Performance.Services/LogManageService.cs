/*
 * Logs a message for one allotment and pushes it to the SignalR group named after the allotment
 * ID, the group that clients join through AllotLogHub.AddGroup. When isDebug is set, it also
 * stores the message through the log repository.
 */
using System;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using Performance.DtoModels;
using Performance.EntityModels;
using Performance.Repository;

namespace Performance.Services
{    
    public class LogManageService : IAutoInjection
    {
        private readonly ILogger<LogManageService> logger;
        private readonly IHubContext<AllotLogHub> hubContext;
        private PerforLogdbugRepository logdbug;
        
        public LogManageService(ILogger<LogManageService> logger, IHubContext<AllotLogHub> hubContext,PerforLogdbugRepository logdbug)
        {
            this.logger = logger;
            this.hubContext = hubContext;
            this.logdbug = logdbug;
        }
        public void WriteMsg(string tag, string message,int level,int allotId,string method = "ReceiveMessage", bool isDebug = false)
        {
            logger.LogInformation(String.Format("method:{0};tag:{1}; message:{2}; level:{3}", method, tag, message, level));
            // SendAsync is not awaited, so WriteMsg returns without waiting for delivery.
            hubContext.Clients.Group(allotId.ToString()).SendAsync(method, tag, message, level);
            if (isDebug)
            {
                logdbug.Add(allotId, tag, message, level);
            }
        }
    }
}
