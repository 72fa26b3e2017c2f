/*
 * Service contract for reading, creating, editing and deleting a user's bookmarks on a report.
 * Create and edit return the resulting Bookmark, and BookmarkType separates personal bookmarks
 * from shared ones.
 */
using TELTARO.BIHub.API.Model;

namespace TELTARO.BIHub.API.Interface
{
    public interface IBookmarkService
    {
        Task<IEnumerable<Bookmark>> GetBookmarks(Guid reportId, Guid userId);
        Task<Bookmark> GetBookmark(Guid reportId, Guid reportBookmarkId, Guid userId);
        Task<Bookmark> CreateBookmark(BookmarkView newBookmark, Guid reportId, Guid userId);
        Task<Bookmark> EditBookmark(Guid reportId, Guid bookmarkId, Guid userId, string bookmarkState, string displayName, BookmarkType type);
        Task DeleteBookmark(Guid reportId, Guid bookmarkId, Guid userId);
    }
}
