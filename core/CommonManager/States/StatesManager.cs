/*
 * Reads the SysState rows of one table and column and shapes them into entities, MVC select items,
 * or an HTML option string. Every public read goes through one private query, which filters by
 * table and column in the repository, applies an optional predicate in memory and orders by Id. A
 * null variant returns empty results, and a static helper blocks on the async list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Mvc;
using Abp.Domain.Repositories;
using Abp.Domain.Services;
using WeOnlineApp.BaseInfo;

namespace WeOnlineApp.CommonManager.States
{
    /// <summary>Dictionary states (SysState rows) of one table column, as lists and select options.</summary>
    public interface IStatesManager
    {
        Task<List<SysState>> GetStateListAsync(string tableName, string columnName);

        Task<List<SelectListItem>> GetSelectListAsync(string tableName, string columnName);

        Task<string> GetSelectListStrAsync(string tableName, string columnName, Func<SysState, bool> predicate = null);
    }

    public class StatesManager : DomainService, IStatesManager
    {
        private readonly IRepository<SysState> _stateRepository;

        public StatesManager(IRepository<SysState> stateRepository)
        {
            _stateRepository = stateRepository;
        }

        public Task<List<SysState>> GetStateListAsync(string tableName, string columnName)
        {
            return GetStatesAsync(tableName, columnName, null);
        }

        public async Task<List<SelectListItem>> GetSelectListAsync(string tableName, string columnName)
        {
            return (await GetStateListAsync(tableName, columnName))
                .Select(s => new SelectListItem { Text = s.DisplayValue, Value = s.CodeValue }).ToList();
        }

        public async Task<string> GetSelectListStrAsync(string tableName, string columnName, Func<SysState, bool> predicate = null)
        {
            // Code and display values are HTML-encoded into the option markup; no rows gives an
            // empty string.
            return string.Concat((await GetStatesAsync(tableName, columnName, predicate)).Select(s =>
                $"<option value=\"{WebUtility.HtmlEncode(s.CodeValue)}\">{WebUtility.HtmlEncode(s.DisplayValue)}</option>"));
        }

        private async Task<List<SysState>> GetStatesAsync(string tableName, string columnName, Func<SysState, bool> predicate)
        {
            // Only the table and column filter runs in the repository query; the predicate is a
            // delegate and so is applied to the loaded list.
            var list = await _stateRepository.GetAllListAsync(s => s.TableName == tableName && s.ColumnName == columnName);
            // Ordering by Id keeps options in insertion order, since the repository returns rows
            // in no set order.
            return (predicate == null ? list : list.Where(predicate)).OrderBy(s => s.Id).ToList();
        }
    }

    /// <summary>
    /// Returns empty lists and an empty string, so callers can render without a database.
    /// </summary>
    public class NullStatesManager : IStatesManager
    {
        public static NullStatesManager Instance { get; } = new NullStatesManager();

        public Task<List<SysState>> GetStateListAsync(string tableName, string columnName) => Task.FromResult(new List<SysState>());

        public Task<List<SelectListItem>> GetSelectListAsync(string tableName, string columnName) => Task.FromResult(new List<SelectListItem>());

        public Task<string> GetSelectListStrAsync(string tableName, string columnName, Func<SysState, bool> predicate = null) => Task.FromResult("");
    }

    public static class StatesManagerEx
    {
        /// <summary>
        /// Blocks the calling thread until the async query finishes, for callers that can't await.
        /// </summary>
        public static List<SysState> GetStateList(IStatesManager manager, string tableName, string columnName)
        {
            return manager.GetStateListAsync(tableName, columnName).GetAwaiter().GetResult();
        }
    }
}
