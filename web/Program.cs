using System;
using System.IO;
using Abp.AspNetCore;
using Abp.AspNetCore.Dependency;
using Abp.Dependency;
using Castle.Core.Logging;
using Castle.Facilities.Logging;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using WeOnlineApp.Hubs;

namespace WeOnlineApp.Web
{
    public class Program
    {
        public static void Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);

            // The SQLite file and the files the managers keep live here; the data module creates the
            // database on first start.
            var dataFolder = builder.Configuration["DataFolder"] ?? Path.Combine(builder.Environment.ContentRootPath, "App_Data");
            Directory.CreateDirectory(dataFolder);
            AppDomain.CurrentDomain.SetData("DataDirectory", Path.GetFullPath(dataFolder));

            builder.Host.UseCastleWindsor(IocManager.Instance.IocContainer);
            builder.Services.AddControllers().AddAbpNewtonsoftJson();
            builder.Services.AddSignalR();
            builder.Services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme).AddCookie();
            // ABP logs through Castle: warnings and errors (with their exceptions) go to the console.
            builder.Services.AddAbpWithoutCreatingServiceProvider<WeOnlineAppWebModule>(options =>
                options.IocManager.IocContainer.AddFacility<LoggingFacility>(f => f.LogUsingConsoleLogger().WithLevel(LoggerLevel.Warn)));

            var app = builder.Build();
            // The culture is chosen after sign-in, so a user's language setting applies.
            app.UseAbp(options => options.UseAbpRequestLocalization = false);
            app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(Directory.CreateDirectory(Path.Combine(dataFolder, "Upload")).FullName), RequestPath = "/Upload" });
            app.UseRouting();
            app.UseAuthentication();
            app.UseAbpRequestLocalization();
            app.UseAuthorization();
            app.MapDefaultControllerRoute();
            app.MapHub<IwbHub>("/signalr");
            Microsoft.AspNet.SignalR.GlobalHost.SetServiceProvider(app.Services);
            app.Run();
        }
    }
}
