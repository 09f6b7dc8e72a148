/*
 * Hosting setup for the public comment API. The constructor builds the configuration,
 * ConfigureServices registers framework, communication, Hangfire, Swagger and logging components,
 * and Configure assembles the request pipeline. The runtime calls the constructor first, then
 * ConfigureServices, then Configure, so every registration reads the Configuration built in the
 * constructor.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using GALREVAN.Framework.ApiUtils;
using GALREVAN.Communication.Business;
using System.Reflection;
using GALREVAN.Framework.LoggingConfiguration;
using GALREVAN.Framework.Logging.Business;
using GALREVAN.Framework.Hangfire;
using Hangfire;

namespace GALREVAN.CommentService.PublicApis
{
    public class Startup
    {
        public IConfiguration Configuration { get; }

        public Startup(IWebHostEnvironment env)
        {
            var config = StartupHelpers.CreateDefaultConfigurationBuilder(env)
                .AddLogging();
            // User secrets are added only in Development, after the default sources and the
            // logging settings, so locally they can override values from those earlier sources.
            if (env.IsDevelopment())
            {
                config = config.AddUserSecrets<Startup>();
            }
            Configuration = config.Build();
        }

        public void ConfigureServices(IServiceCollection services)
        {
            services.AddControllers();

            // Register Framework Services
            services.RegisterCommonServiceComponents(Configuration);
            services.RegisterApiVersioningComponents();
            services.AddHttpContextAccessor();

            // Register Communication service
            services.RegisterCommunicationServiceComponents(Configuration);

            // Hangfire config
            services.RegisterHangfireServerComponents(Configuration);
            services.RegisterSwaggerServiceComponents(Configuration, Assembly.GetExecutingAssembly());
            services.RegisterLoggingComponents(Configuration);
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IConfiguration configuration, IRateSummaryService iRateSummaryEntityService, IApplicationBuilder app, IWebHostEnvironment env, IHttpContextAccessor contextAccessor)
        {
            // Added first so that, in Development, it catches exceptions thrown by every
            // middleware added after it.
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }
            app.UseSwaggerConfig(Configuration);
            app.UseFrameworkLogging(Configuration, contextAccessor);
            // Middleware runs in the order it is added, so authentication runs before the Hangfire
            // dashboard and the controllers, and endpoint mapping comes last.
            app.UseAuthenticationMiddleware();
            app.UseHangfireDashboard();
            app.UseCommonConfig();
            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();
            });
        }
    }
}
