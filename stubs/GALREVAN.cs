// Replaces the maker's GALREVAN.Framework, .Communication and .Identity libraries, which no registry serves.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using AutoMapper;
using Hangfire;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using GALREVAN.Communication.Business;
using GALREVAN.Communication.Entities;
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Framework.ApiUtils.Utils;
using GALREVAN.Framework.Models;
using GALREVAN.Identity.Business;

namespace GALREVAN.Framework.ApiUtils
{
    public static class StartupHelpers
    {
        public static IConfigurationBuilder CreateDefaultConfigurationBuilder(IWebHostEnvironment env) => new ConfigurationBuilder()
            .SetBasePath(env.ContentRootPath)
            .AddJsonFile("appsettings.json", true)
            .AddJsonFile($"appsettings.{env.EnvironmentName}.json", true)
            .AddEnvironmentVariables();

        public static void RegisterCommonServiceComponents(this IServiceCollection services, IConfiguration configuration) => services.AddScoped<IHttpRequestHelper, HttpRequestHelper>();

        public static void RegisterApiVersioningComponents(this IServiceCollection services) => services.AddApiVersioning();

        public static void RegisterSwaggerServiceComponents(this IServiceCollection services, IConfiguration configuration, Assembly assembly) => services.AddSwaggerGen();

        public static void UseSwaggerConfig(this IApplicationBuilder app, IConfiguration configuration) => app.UseSwagger().UseSwaggerUI();

        // Stand-in: sign-in is not rebuilt; every request passes.
        public static void UseAuthenticationMiddleware(this IApplicationBuilder app)
        {
        }

        public static void UseCommonConfig(this IApplicationBuilder app) => app.UseRouting();
    }
}

namespace GALREVAN.Framework.ApiUtils.Controllers
{
    public abstract class ApiControllerBase : ControllerBase
    {
        private readonly IHttpRequestHelper _httpRequestHelper;
        private readonly ILogger _logger;

        protected ApiControllerBase(IHttpRequestHelper httpRequestHelper, ILogger logger) => (_httpRequestHelper, _logger) = (httpRequestHelper, logger);

        protected async Task<IActionResult> ExecuteFunction<T>(Func<Guid?, Task<T>> function)
        {
            try
            {
                return Ok(new ResponseObject<T> { Data = await function(_httpRequestHelper.GetApplicationId(Request)) });
            }
            catch (Exception e)
            {
                _logger.LogError(e, e.Message);
                return StatusCode(e is ArgumentException ? 400 : 500, new ResponseObject<T> { Message = e.Message });
            }
        }
    }
}

namespace GALREVAN.Framework.ApiUtils.Responses
{
    public class ResponseObject<T>
    {
        public string Message { get; set; }
        public T Data { get; set; }
    }

    public class ResponsePagination<T> : ResponseObject<Pagination<T>>
    {
    }
}

namespace GALREVAN.Framework.ApiUtils.Utils
{
    public interface IHttpRequestHelper
    {
        Guid? GetApplicationId(HttpRequest request);
    }

    public class HttpRequestHelper : IHttpRequestHelper
    {
        public Guid? GetApplicationId(HttpRequest request) => Guid.TryParse(request.Headers["ApplicationId"], out var id) ? id : null;
    }

    public static class AutoMapperUtils
    {
        public static IMapper GetIgnoreNullMapper<TSource, TDestination>() => new MapperConfiguration(c => c.CreateMap<TSource, TDestination>()
            .ForAllMembers(o => o.Condition((source, destination, member) => member != null))).CreateMapper();
    }
}

namespace GALREVAN.Framework.Models
{
    public class Pagination<T>
    {
        public int CurrentPage { get; set; }
        public int PageSize { get; set; }
        public int TotalPages { get; set; }
        public int TotalRecords { get; set; }
        public int NumberOfRecords { get; set; }
        public List<T> Content { get; set; }
    }

    public class RequestUser
    {
        public Guid ApplicationId { get; set; }
        public Guid UserId { get; set; }
    }
}

namespace GALREVAN.Framework.Common
{
    public static class Extensions
    {
        public static TDestination AutoMap<TSource, TDestination>(this TSource source) => AutoMapperUtils.GetIgnoreNullMapper<TSource, TDestination>().Map<TDestination>(source);

        public static async Task<List<TResult>> SelectAsync<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, Task<TResult>> selector)
        {
            var results = new List<TResult>();
            foreach (var item in source)
            {
                results.Add(await selector(item));
            }
            return results;
        }
    }
}

namespace GALREVAN.Framework.Constants
{
    public static class Constants
    {
        public static class UserConstants
        {
            public static readonly Guid AnonymousUserId = new("00000000-0000-0000-0000-000000000001");
        }
    }
}

namespace GALREVAN.Framework.LoggingConfiguration
{
    public static class LoggingConfigurationExtensions
    {
        public static IConfigurationBuilder AddLogging(this IConfigurationBuilder builder) => builder.AddJsonFile("logging.json", true);
    }
}

namespace GALREVAN.Framework.Logging.Business
{
    public static class LoggingExtensions
    {
        public static void RegisterLoggingComponents(this IServiceCollection services, IConfiguration configuration) => services
            .AddLogging(builder => builder.AddConfiguration(configuration.GetSection("Logging")))
            .AddHttpLogging(_ => { });

        public static void UseFrameworkLogging(this IApplicationBuilder app, IConfiguration configuration, IHttpContextAccessor contextAccessor) => app.UseHttpLogging();
    }
}

namespace GALREVAN.Framework.Hangfire
{
    public static class HangfireExtensions
    {
        public static void RegisterHangfireServerComponents(this IServiceCollection services, IConfiguration configuration) => services.AddHangfire(c => c.UseInMemoryStorage()).AddHangfireServer();
    }
}

namespace GALREVAN.Communication.Entities
{
    public class CommentRequestModel
    {
        public Guid? ObjectId { get; set; }
        public string RelatedObjIds { get; set; }
        public string Content { get; set; }
    }

    public class CommentEntity : CommentRequestModel
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public string UserDisplay { get; set; }
        public bool IsPublish { get; set; }
        public Guid? CreatedByUserId { get; set; }
        public DateTime CreatedOnDate { get; set; }
    }

    public class CommentQueryModel : CommentRequestModel
    {
        public string Sort { get; set; }
        public int? PageSize { get; set; }
        public int? CurrentPage { get; set; }
        public bool? IsPublish { get; set; }
    }
}

namespace GALREVAN.Communication.Business
{
    public interface ICommentService
    {
        Task<Pagination<CommentEntity>> GetAllAsync(Guid applicationId, CommentQueryModel query);
        Task<CommentEntity> SaveAsync(Guid applicationId, CommentEntity entity, RequestUser requestUser);
    }

    public interface IRateSummaryService
    {
    }

    public class CommentDbContext : DbContext
    {
        public CommentDbContext(DbContextOptions options) : base(options) => Database.EnsureCreated();

        public DbSet<CommentEntity> Comments { get; set; }
        public DbSet<UserEntity> Users { get; set; }
    }

    public class CommentService : ICommentService, IRateSummaryService, IUserService
    {
        private readonly CommentDbContext _context;

        public CommentService(CommentDbContext context) => _context = context;

        public async Task<Pagination<CommentEntity>> GetAllAsync(Guid applicationId, CommentQueryModel query)
        {
            var comments = _context.Comments.Where(c => c.ApplicationId == applicationId
                && (query.ObjectId == null || c.ObjectId == query.ObjectId)
                && (query.IsPublish == null || c.IsPublish == query.IsPublish)
                && (query.RelatedObjIds == null || c.RelatedObjIds.Contains(query.RelatedObjIds)));
            var sort = string.IsNullOrEmpty(query.Sort) ? "-CreatedOnDate" : query.Sort;
            comments = sort[0] == '-' ? comments.OrderByDescending(c => EF.Property<object>(c, sort.Substring(1))) : comments.OrderBy(c => EF.Property<object>(c, sort));
            var page = query.CurrentPage ?? 1;
            var size = query.PageSize ?? 20;
            var total = await comments.CountAsync();
            var content = await comments.Skip((page - 1) * size).Take(size).ToListAsync();
            return new Pagination<CommentEntity> { CurrentPage = page, PageSize = size, TotalPages = (total + size - 1) / size, TotalRecords = total, NumberOfRecords = content.Count, Content = content };
        }

        public Task<UserEntity> FindAsync(Guid applicationId, Guid userId) => _context.Users.FirstOrDefaultAsync(u => u.Id == userId && u.ApplicationId == applicationId);

        public async Task<CommentEntity> SaveAsync(Guid applicationId, CommentEntity entity, RequestUser requestUser)
        {
            entity.ApplicationId = applicationId;
            entity.CreatedByUserId = requestUser.UserId;
            entity.CreatedOnDate = DateTime.UtcNow;
            _context.Comments.Add(entity);
            await _context.SaveChangesAsync();
            return entity;
        }
    }

    public static class CommunicationServiceExtensions
    {
        public static void RegisterCommunicationServiceComponents(this IServiceCollection services, IConfiguration configuration) => services
            .AddDbContext<CommentDbContext>(o => o.UseSqlite(configuration.GetConnectionString("CommentDb")))
            .AddScoped<ICommentService, CommentService>()
            .AddScoped<IRateSummaryService, CommentService>()
            .AddScoped<IUserService, CommentService>();
    }
}

namespace GALREVAN.Identity.Common
{
    public static class RequestUserUtils
    {
        public static RequestUser CreateRequestUser(Guid applicationId, Guid userId) => new RequestUser { ApplicationId = applicationId, UserId = userId };
    }
}

namespace GALREVAN.Identity.Business
{
    public class UserEntity
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public string AvatarUrl { get; set; }
    }

    public interface IUserService
    {
        Task<UserEntity> FindAsync(Guid applicationId, Guid userId);
    }
}
