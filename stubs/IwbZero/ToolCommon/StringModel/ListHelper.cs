// Stands in for the IwbZero framework: collection helpers (merging, distinct, paging in memory).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using Abp.Application.Services.Dto;
using Abp.AutoMapper;

namespace IwbZero.ToolCommon.StringModel
{
    public static class ListHelper
    {
        /// <summary>A copy of <paramref name="first"/> with the entries of <paramref name="second"/> added
        /// (replacing equal keys when <paramref name="overwrite"/>).</summary>
        public static Hashtable MergeHashtable(this Hashtable first, Hashtable second, bool overwrite)
        {
            var result = first == null ? new Hashtable() : new Hashtable(first);
            if (second != null)
                foreach (DictionaryEntry e in second)
                    if (overwrite || !result.ContainsKey(e.Key))
                        result[e.Key] = e.Value;
            return result;
        }

        /// <summary>The first item of each distinct key, in order.</summary>
        public static IEnumerable<T> IwbDistinct<T, TKey>(this IEnumerable<T> source, Func<T, TKey> key) =>
            source.GroupBy(key).Select(g => g.First());

        /// <summary>Sorts by <paramref name="orderBy"/> and takes one page.</summary>
        public static IwbPageResult<T> GetPageResult<T, TKey>(this IEnumerable<T> source, Func<T, TKey> orderBy, bool isAsc, int maxResultCount, int skipCount)
        {
            var list = source.ToList();
            var sorted = isAsc ? list.OrderBy(orderBy) : list.OrderByDescending(orderBy);
            return new IwbPageResult<T>(list.Count, sorted.Skip(skipCount).Take(maxResultCount).ToList());
        }

        /// <summary>Filters by a dynamic-LINQ predicate when <paramref name="condition"/> holds.</summary>
        public static IQueryable<T> WhereIf<T>(this IQueryable<T> query, bool condition, string predicate) =>
            condition ? query.Where(predicate) : query;
    }

    public class IwbPageResult<T> : PagedResultDto<T>
    {
        public IwbPageResult(int totalCount, IReadOnlyList<T> items) : base(totalCount, items)
        {
        }

        /// <summary>The page with its items mapped to <typeparamref name="TDto"/>.</summary>
        public PagedResultDto<TDto> MapTo<TDto>() => new PagedResultDto<TDto>(TotalCount, Items.MapTo<List<TDto>>());
    }
}
