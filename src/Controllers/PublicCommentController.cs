/*
 * Public HTTP endpoints for listing published comments and posting new ones, built on the comment
 * and user services. Both actions run inside the base class's ExecuteFunction, which passes in an
 * application id, and both return default when that id is the empty Guid. Listing builds a
 * CommentQueryModel from JSON query text plus the other query parameters, fetches a page of
 * comments, then copies each comment into a response model and looks up its creator to attach an
 * avatar. Creating maps the request onto a CommentEntity, marks it unpublished and saves it under
 * the anonymous user.
 */
using System;
using System.Threading.Tasks;
using AutoMapper;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using GALREVAN.CommentService.PublicApis.Controllers.Models;
using GALREVAN.Communication.Business;
using GALREVAN.Communication.Entities;
using GALREVAN.Framework.ApiUtils.Controllers;
using GALREVAN.Framework.ApiUtils.Responses;
using System.Text.Json;
using GALREVAN.Framework.ApiUtils.Utils;
using GALREVAN.Framework.Common;
using GALREVAN.Identity.Business;
using GALREVAN.Framework.Constants;
using GALREVAN.Framework.Models;
using GALREVAN.Identity.Common;

namespace GALREVAN.CommentService.PublicApis.Controllers
{
    [ApiVersion("1.0")]
    [Route("v{api-version:apiVersion}/public-comments")]
    [Route("api/v{api-version:apiVersion}/public-comments")]
    [ApiController]
    public class PublicCommentController : ApiControllerBase
    {
        private readonly ICommentService _commentService;
        private readonly IUserService _userService;

        public PublicCommentController(ICommentService commentService,
                                       IUserService userService,
                                       IHttpRequestHelper httpRequestHelper,
                                       ILogger<PublicCommentController> logger) : base(httpRequestHelper, logger)
        {
            _commentService = commentService;
            _userService = userService;
        }

        [HttpGet]
        [ProducesResponseType(typeof(ResponsePagination<CommentResponseModel>), StatusCodes.Status200OK)]
        public virtual async Task<IActionResult> GetAll([FromQuery] Guid? objectId,
                                                        [FromQuery] string relatedObjIds,
                                                        [FromQuery] int? page = 1,
                                                        [FromQuery] int? size = 20,
                                                        [FromQuery] string sort = "",
                                                        [FromQuery] string queryString = "{ }",
                                                        [FromQuery] string filter = "")
        {
            return await ExecuteFunction(async (Guid? applicationId) =>
            {
                if (applicationId.HasValue && applicationId.Value == Guid.Empty)
                {
                    return default;
                }
                // The default "{ }" deserializes to a query holding only property defaults. A
                // non-blank filter replaces that query entirely, so when both are given,
                // queryString is ignored.
                var query = JsonSerializer.Deserialize<CommentQueryModel>(queryString);
                if (!string.IsNullOrWhiteSpace(filter))
                {
                    query = JsonSerializer.Deserialize<CommentQueryModel>(filter);
                }
                // ObjectId and RelatedObjIds are always overwritten, even with null, so values for
                // them in the JSON never survive. Sort replaces the JSON value only when it is
                // non-blank.
                query.ObjectId = objectId;
                query.RelatedObjIds = relatedObjIds;
                if (!string.IsNullOrWhiteSpace(sort))
                {
                    query.Sort = sort;
                }

                // Without these query parameters, page 1 and size 20 apply. For example, ?page=3
                // alone gives CurrentPage 3 and PageSize 20.
                if (size.HasValue)
                {
                    query.PageSize = size;
                }

                if (page.HasValue)
                {
                    query.CurrentPage = page;
                }

                // Set to true whatever the JSON said, so this endpoint never passes a request for
                // unpublished comments to the service.
                query.IsPublish = true;
                var result = await _commentService.GetAllAsync(applicationId.Value, query);
                return new Pagination<CommentResponseModel>
                {
                    CurrentPage = result.CurrentPage,
                    PageSize = result.PageSize,
                    TotalPages = result.TotalPages,
                    TotalRecords = result.TotalRecords,
                    NumberOfRecords = result.NumberOfRecords,
                    Content = await result.Content.SelectAsync(async x =>
                    {
                        // Each comment with a creator id costs one user lookup. A missing creator
                        // id or an unknown user leaves UserAvatarUrl unset.
                        var commentResponseModel = x.AutoMap<CommentEntity, CommentResponseModel>(); 
                        if(x.CreatedByUserId != null ){
                            var user = await _userService.FindAsync((applicationId ?? new Guid()), (Guid)x.CreatedByUserId);
                            if(user != null){
                                commentResponseModel.UserAvatarUrl = user.AvatarUrl;
                            }
                        }
                        return commentResponseModel;
                    })
                };
            });
        }

        [HttpPost]
        [ProducesResponseType(typeof(ResponseObject<CommentEntity>), StatusCodes.Status200OK)]
        public virtual async Task<IActionResult> Create([FromBody] PublicCommentRequestModel model)
        {
            return await ExecuteFunction(async (Guid? applicationId) =>
            {
                if (applicationId.HasValue && applicationId.Value == Guid.Empty)
                {
                    return default;
                }
                // Only a null or empty display name is rejected; a whitespace-only name passes.
                if (string.IsNullOrEmpty(model.Userdisplay))
                {
                    throw new ArgumentException("UserDisplayIsRequired");
                }
                var ignoreMapper = AutoMapperUtils.GetIgnoreNullMapper<PublicCommentRequestModel, CommentEntity>();
                var entity = ignoreMapper.Map<CommentRequestModel, CommentEntity>(model);
                // New comments are stored with IsPublish false, while GetAll always sets IsPublish
                // true on its query.
                entity.IsPublish = false;
                // The save is attributed to the anonymous user constant rather than to any caller
                // identity.
                var requestUser = RequestUserUtils.CreateRequestUser((Guid)applicationId, Constants.UserConstants.AnonymousUserId);
                return await _commentService.SaveAsync((Guid)applicationId, entity, requestUser);
            });
        }
    }
}
