/*
 * Comment data returned to public readers, extended with the author's avatar URL.
 */
using GALREVAN.Communication.Entities;

namespace GALREVAN.CommentService.PublicApis.Controllers.Models
{
    public class CommentResponseModel : CommentEntity
    {
        public string UserAvatarUrl { get; set; }
    }
}
