// Stands in for the IwbZero framework: an audit-log row (one service method call).
using System;
using Abp.Domain.Entities;

namespace IwbZero.Authorization.Base.SystemInfo
{
    public class SysLog : Entity<long>, IMayHaveTenant
    {
        public int? TenantId { get; set; }

        public long? UserId { get; set; }

        public string UserName { get; set; }

        public string ServiceName { get; set; }

        public string MethodName { get; set; }

        public string Parameters { get; set; }

        public DateTime ExecutionTime { get; set; }

        public int ExecutionDuration { get; set; }

        public string ClientIpAddress { get; set; }

        public string ClientName { get; set; }

        public string BrowserInfo { get; set; }
    }
}
