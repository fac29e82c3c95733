// Stands in for ABP's EF async queryable executer, over EF6's async methods (sync for providers that aren't EF6's, e.g. LinqKit's).
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Abp.Linq;

namespace Abp.EntityFramework
{
    public class EfAsyncQueryableExecuter : IAsyncQueryableExecuter
    {
        /// <summary>
        /// Classic ABP's executer always calls EF6's async methods, which throw for providers like
        /// these.
        /// </summary>
        private static bool IsEf<T>(IQueryable<T> queryable) => queryable.Provider is IDbAsyncQueryProvider;

        public Task<int> CountAsync<T>(IQueryable<T> queryable, CancellationToken cancellationToken = default) =>
            IsEf(queryable) ? queryable.CountAsync(cancellationToken) : Task.FromResult(queryable.Count());

        public Task<List<T>> ToListAsync<T>(IQueryable<T> queryable, CancellationToken cancellationToken = default) =>
            IsEf(queryable) ? queryable.ToListAsync(cancellationToken) : Task.FromResult(queryable.ToList());

        public Task<T> FirstOrDefaultAsync<T>(IQueryable<T> queryable, CancellationToken cancellationToken = default) =>
            IsEf(queryable) ? queryable.FirstOrDefaultAsync(cancellationToken) : Task.FromResult(queryable.FirstOrDefault());

        public Task<bool> AnyAsync<T>(IQueryable<T> queryable, CancellationToken cancellationToken = default) =>
            IsEf(queryable) ? queryable.AnyAsync(cancellationToken) : Task.FromResult(queryable.Any());
    }
}
