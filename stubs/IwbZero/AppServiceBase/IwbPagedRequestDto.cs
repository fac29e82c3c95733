// Stands in for the IwbZero framework: paged request of the list queries.
using System.Collections.Generic;
using Abp.Application.Services.Dto;

namespace IwbZero.AppServiceBase
{
    public interface IIwbPagedRequest : IPagedAndSortedResultRequest
    {
        /// <summary>Text searched for in <see cref="KeyField"/>.</summary>
        string KeyWords { get; set; }

        /// <summary>Entity property that <see cref="KeyWords"/> is searched in.</summary>
        string KeyField { get; set; }

        /// <summary>Further conditions, combined with "and".</summary>
        List<KeyValueSearch> SearchList { get; set; }

        /// <summary>A dynamic-LINQ predicate on the entity.</summary>
        string ExtWhere { get; set; }
    }

    public class IwbPagedRequestDto : PagedAndSortedResultRequestDto, IIwbPagedRequest
    {
        public string KeyWords { get; set; }

        public string KeyField { get; set; }

        public List<KeyValueSearch> SearchList { get; set; }

        public string ExtWhere { get; set; }
    }

    /// <summary>One search condition: <see cref="KeyField"/> compared with <see cref="KeyWords"/>.</summary>
    public class KeyValueSearch
    {
        public string KeyField { get; set; }

        public string KeyWords { get; set; }

        /// <summary>Value of <see cref="ToolCommon.Lambda.LambdaFieldType"/>.</summary>
        public int FieldType { get; set; }

        /// <summary>Value of <see cref="ToolCommon.Lambda.LambdaExpType"/>.</summary>
        public int ExpType { get; set; }
    }
}
