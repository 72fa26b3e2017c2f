/*
 * Bookmark models. Bookmark is the stored record with its IDs, while BookmarkView and
 * UpdateBookmarkModel carry the state, name and type a caller supplies when creating or updating.
 */
namespace TELTARO.BIHub.API.Model
{
    public class Bookmark
    {
        public Guid ReportBookmarkId { get; set; }
        public Guid ReportId { get; set; }
        public string BookmarkState { get; set; }
        public string DisplayName { get; set; }
        public string ModifiedByUserId { get; set; }
        public BookmarkType Type { get; set; }
    }

    public class BookmarkView
    {
        public string DisplayName { get; set; }
        public string BookmarkState { get; set; }
        public BookmarkType Type { get; set; }
    }

    public class UpdateBookmarkModel
    {
        public string BookmarkState { get; set; }
        public string DisplayName { get; set; }
        public BookmarkType Type { get; set; }
    }

    /// <summary>
    /// The user API registers a string enum converter, so these travel in JSON as "personal" and
    /// "shared".
    /// </summary>
    public enum BookmarkType
    {
        personal,
        shared
    }
}
