using System.Reflection;
using Abp.Modules;
using Abp.AutoMapper;
using Abp.Authorization;
using Abp.Notifications;
using IwbZero.Authorization.Base.Permissions;

namespace WeOnlineApp
{
    [DependsOn(typeof(WeOnlineAppDataModule), typeof(AbpAutoMapperModule))]
    public class WeOnlineAppApplicationModule : AbpModule
    {
        public override void PreInitialize()
        {
        }

        public override void Initialize()
        {
            // Registers this assembly's services by convention; this needs the modules named in
            // DependsOn to be initialized first.
            IocManager.RegisterAssemblyByConvention(Assembly.GetExecutingAssembly());

            // Lets permissions and permission settings map straight to their names (user roles to
            // their role ids), so lists of them can become string lists.
            Configuration.Modules.AbpAutoMapper().Configurators.Add(cfg =>
            {
                cfg.CreateMap<Permission, string>().ConvertUsing(r => r.Name);
                cfg.CreateMap<PermissionSetting, string>().ConvertUsing(r => r.Name);
                cfg.CreateMap<Authorization.Users.UserRole, string>().ConvertUsing(r => r.RoleId.ToString());
                cfg.CreateMap<NotificationDefinition, BaseSystem.Notifications.Dto.NotificationSubscriptionWithDisplayNameDto>();
            });
        }
    }
}
