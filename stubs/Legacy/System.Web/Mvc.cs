// Stands in for classic ASP.NET MVC's System.Web.Mvc (SelectListItem, AllowAnonymousAttribute), not on net10.
using System;
using Abp.Authorization;

namespace System.Web.Mvc
{
    public class SelectListItem
    {
        public string Text { get; set; }
        public string Value { get; set; }
        public bool Selected { get; set; }
    }

    /// <summary>Lets anonymous callers in; honoured by ABP's authorization and by ASP.NET Core's.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
    public class AllowAnonymousAttribute : Attribute, IAbpAllowAnonymousAttribute,
        Microsoft.AspNetCore.Authorization.IAllowAnonymous
    {
    }
}
