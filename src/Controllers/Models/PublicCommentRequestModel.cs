/*
 * Incoming public comment data, plus a display-name string that the create endpoint requires.
 */
using GALREVAN.Communication.Entities;

namespace GALREVAN.CommentService.PublicApis.Controllers.Models
{
    public class PublicCommentRequestModel : CommentRequestModel
    {
        public string Userdisplay { get; set; }
    }
}
