/*
 * Entity Framework 6 context over a SQLite file for the identity, system, question-bank and
 * training-camp entities. The DbConfigurationType attribute makes EF apply the SQLite provider
 * setup before the context is first used. The constructor wraps the given connection string in a
 * new SQLiteConnection; passing true means the context owns that connection and disposes it with
 * itself. Being an AbpDbContext, the context takes part in ABP's unit of work and data filters.
 */
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Data.SQLite;
using Abp.EntityFramework;
using IwbZero.Authorization.Base.Permissions;
using IwbZero.Authorization.Base.SystemInfo;
using IwbZero.Authorization.Base.Users;
using WeOnlineApp.Authorization.Roles;
using WeOnlineApp.Authorization.Users;
using WeOnlineApp.BaseInfo;
using WeOnlineApp.Basic;
using WeOnlineApp.MultiTenancy;
using WeOnlineApp.Question;
using WeOnlineApp.TrainingCamp;

namespace WeOnlineApp.EntityFramework
{
    [DbConfigurationType(typeof(WeOnlineAppDbConfiguration))]
    public class WeOnlineAppDbContext : AbpDbContext
    {
        public DbSet<Tenant> Tenant { get; set; }
        public DbSet<User> User { get; set; }
        public DbSet<Role> Role { get; set; }
        public DbSet<UserRole> UserRole { get; set; }
        public DbSet<SysState> SysState { get; set; }
        public DbSet<SysFunction> SysFunction { get; set; }
        public DbSet<SysHelp> SysHelp { get; set; }
        public DbSet<SysAttachFile> SysAttachFile { get; set; }
        public DbSet<SubjectCategoryInfo> SubjectCategoryInfo { get; set; }
        public DbSet<QuestionInfo> QuestionInfo { get; set; }
        public DbSet<QuestionAnswerInfo> QuestionAnswerInfo { get; set; }
        public DbSet<QuestionFavoriteInfo> QuestionFavoriteInfo { get; set; }
        public DbSet<CampInfo> CampInfo { get; set; }
        public DbSet<CampSceneMapInfo> CampSceneMapInfo { get; set; }
        public DbSet<CampPlayInfo> CampPlayInfo { get; set; }
        public DbSet<CampPlayUserInfo> CampPlayUserInfo { get; set; }
        public DbSet<CampPlayLogInfo> CampPlayLogInfo { get; set; }
        public DbSet<CampPlayScoreInfo> CampPlayScoreInfo { get; set; }
        public DbSet<SysSetting> SysSetting { get; set; }
        public DbSet<UserLoginAttempt> UserLoginAttempt { get; set; }
        public DbSet<PermissionSetting> PermissionSetting { get; set; }

        /// <param name="nameOrConnectionString">a SQLite connection string (the unit of work passes it by this name)</param>
        public WeOnlineAppDbContext(string nameOrConnectionString)
            : base(new SQLiteConnection(nameOrConnectionString), true)
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Keeps the model setup that AbpDbContext does. Skipping this call would lose what the
            // base class registers on the model.
            base.OnModelCreating(modelBuilder);
            // Table names then equal the entity class names, for example CampPlayScoreInfo rather
            // than CampPlayScoreInfoes. The tables created by the data module's scripts have to
            // use these singular names, or queries hit missing tables.
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
        }
    }
}
