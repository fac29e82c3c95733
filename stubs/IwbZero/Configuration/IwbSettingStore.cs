// Stands in for the IwbZero framework: ABP's setting store over SysSetting rows
// (TenantId and UserId empty = application value, TenantId set = tenant value, UserId set = user value).
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Configuration;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Abp.Threading;
using IwbZero.Authorization.Base.SystemInfo;

namespace IwbZero.Configuration
{
    public class IwbSettingStore : ISettingStore
    {
        private readonly IRepository<SysSetting, long> _repository;
        private readonly IUnitOfWorkManager _unitOfWorkManager;
        private readonly ISettingDefinitionManager _definitionManager;

        public IwbSettingStore(IRepository<SysSetting, long> repository, IUnitOfWorkManager unitOfWorkManager, ISettingDefinitionManager definitionManager)
        {
            _repository = repository;
            _unitOfWorkManager = unitOfWorkManager;
            _definitionManager = definitionManager;
        }

        public Task<SettingInfo> GetSettingOrNullAsync(int? tenantId, long? userId, string name) =>
            InUnitOfWork(async () => ToInfo(await FindAsync(tenantId, userId, name)));

        public Task<List<SettingInfo>> GetAllListAsync(int? tenantId, long? userId) =>
            InUnitOfWork(async () => (await _repository.GetAllListAsync(a => a.TenantId == tenantId && a.UserId == userId)).Select(ToInfo).ToList());

        public Task CreateAsync(SettingInfo setting) =>
            InUnitOfWork(() => _repository.InsertAsync(new SysSetting
            {
                TenantId = setting.TenantId,
                UserId = setting.UserId,
                Name = setting.Name,
                Value = setting.Value
            }));

        public Task UpdateAsync(SettingInfo setting) =>
            InUnitOfWork(async () =>
            {
                var row = await FindAsync(setting.TenantId, setting.UserId, setting.Name);
                if (row != null)
                    row.Value = setting.Value;
                return row;
            });

        /// <summary>
        /// Removes a tenant or user value. An application value's row also defines the setting, so it is
        /// kept and set back to the definition's default value instead.
        /// </summary>
        public Task DeleteAsync(SettingInfo setting) =>
            InUnitOfWork(async () =>
            {
                var row = await FindAsync(setting.TenantId, setting.UserId, setting.Name);
                if (row == null)
                    return row;
                if (row.TenantId == null && row.UserId == null)
                    row.Value = _definitionManager.GetSettingDefinition(row.Name).DefaultValue;
                else
                    await _repository.DeleteAsync(row);
                return row;
            });

        public SettingInfo GetSettingOrNull(int? tenantId, long? userId, string name) =>
            AsyncHelper.RunSync(() => GetSettingOrNullAsync(tenantId, userId, name));

        public List<SettingInfo> GetAllList(int? tenantId, long? userId) =>
            AsyncHelper.RunSync(() => GetAllListAsync(tenantId, userId));

        public void Create(SettingInfo setting) => AsyncHelper.RunSync(() => CreateAsync(setting));

        public void Update(SettingInfo setting) => AsyncHelper.RunSync(() => UpdateAsync(setting));

        public void Delete(SettingInfo setting) => AsyncHelper.RunSync(() => DeleteAsync(setting));

        private Task<SysSetting> FindAsync(int? tenantId, long? userId, string name) =>
            _repository.FirstOrDefaultAsync(a => a.TenantId == tenantId && a.UserId == userId && a.Name == name);

        private static SettingInfo ToInfo(SysSetting row) =>
            row == null ? null : new SettingInfo(row.TenantId, row.UserId, row.Name, row.Value);

        /// <summary>Runs <paramref name="action"/> in a unit of work that sees every tenant's rows.</summary>
        private async Task<T> InUnitOfWork<T>(System.Func<Task<T>> action)
        {
            using (var uow = _unitOfWorkManager.Begin())
            {
                T result;
                using (_unitOfWorkManager.Current.DisableFilter(AbpDataFilters.MayHaveTenant))
                {
                    result = await action();
                }
                await uow.CompleteAsync();
                return result;
            }
        }
    }
}
