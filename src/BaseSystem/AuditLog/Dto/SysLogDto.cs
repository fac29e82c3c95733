/*
 * Carries audit-log data: a query holding only a service name, and a log record DTO mapped both
 * ways to the SysLog entity. The record describes one logged method call: who made it, which
 * service and method, the request parameters, when it ran and for how long, and the client's
 * address, machine name and browser.
 */
using System;
using Abp.Application.Services.Dto;
using Abp.Runtime.Validation;
using Abp.AutoMapper;
using IwbZero.Authorization.Base.SystemInfo;

namespace WeOnlineApp.BaseSystem.AuditLog.Dto
{
    /// <summary>
    /// Holds a single service name as input, with the same name as SysLogDto.ServiceName.
    /// </summary>
    public class QueryMethodName
    {
        /// <summary>服务名称
        /// 
        /// </summary>
        public string ServiceName { get; set; }
    }

    /// <summary>
    /// With both AutoMapTo and AutoMapFrom, AutoMapper copies values to and from SysLog by property
    /// name, so renaming a property here stops it from being copied. Id comes from
    /// EntityDto&lt;long&gt;.
    /// </summary>
    [AutoMapTo(typeof(SysLog)), AutoMapFrom(typeof(SysLog))]
    public class SysLogDto : EntityDto<long>
    {
        /// <summary>用户ID
        /// 非匿名调用的ID
        /// </summary>
        public long? UserId { get; set; }

        /// <summary>用户名称
        /// 
        /// </summary>
        public string UserName { get; set; }

        /// <summary>服务名称
        /// 
        /// </summary>
        public string ServiceName { get; set; }

        /// <summary>方法名称
        /// 
        /// </summary>
        public string MethodName { get; set; }

        /// <summary>调用参数
        /// 请求的参数（Json字符串）
        /// </summary>
        public string Parameters { get; set; }

        /// <summary>执行时间
        /// 方法执行的时间
        /// </summary>
        public DateTime ExecutionTime { get; set; }

        /// <summary>执行持续时间
        /// 方法执行持续时间
        /// </summary>
        public int ExecutionDuration { get; set; }

        /// <summary>客户端IP地址
        /// 客户端的IP地址
        /// </summary>
        public string ClientIpAddress { get; set; }

        /// <summary>客户端计算机名
        /// 
        /// </summary>
        public string ClientName { get; set; }

        /// <summary>浏览器相关信息
        /// 操作所用浏览器信息
        /// </summary>
        public string BrowserInfo { get; set; }
    }
}
