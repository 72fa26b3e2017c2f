/*
 * Data-access contract for report bookmarks, keyed by report, bookmark and user IDs. Creation
 * returns a string, and edit and delete return nothing, whereas the service contract returns
 * Bookmark objects.
 */
using TELTARO.BIHub.API.Model;

namespace TELTARO.BIHub.API.Interface
{
    public interface IBookmarkRepository
    {
        Task<IEnumerable<Bookmark>> GetBookmarks(Guid reportId, Guid userId);
        Task<Bookmark> GetBookmark(Guid reportId, Guid bookmarkId, Guid userId);
        Task<string> CreateBookmark(BookmarkView newBookmark, Guid reportId, Guid userId);
        Task EditExistingBookmark(Guid reportId, Guid bookmarkId, Guid userId, string bookmarkState, string displayName, BookmarkType type);
        Task DeleteBookmark(Guid reportId, Guid bookmarkId, Guid userId);
    }
}
