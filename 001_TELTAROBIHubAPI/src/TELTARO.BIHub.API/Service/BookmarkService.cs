/*
 * Bookmark operations for a report and user are forwarded to IBookmarkRepository. Reads return the
 * repository's result unchanged. Create and edit build the Bookmark they return from the request
 * values rather than reading the stored record back.
 */
using TELTARO.BIHub.API.Interface;
using TELTARO.BIHub.API.Model;
using TELTARO.BIHub.API.Repository;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TELTARO.BIHub.API.Service
{
    public class BookmarkService : IBookmarkService
    {
        /// <summary>
        /// This repository is the only dependency, and each method awaits it exactly once.
        /// </summary>
        private readonly IBookmarkRepository _bookmarkRepository;

        public BookmarkService(IBookmarkRepository bookmarkRepository)
        {
            _bookmarkRepository = bookmarkRepository;
        }

        public async Task<IEnumerable<Bookmark>> GetBookmarks(Guid reportId, Guid userId)
        {
            var bookmarks = await _bookmarkRepository.GetBookmarks(reportId, userId);
            return bookmarks;
        }

        public async Task<Bookmark> GetBookmark(Guid reportId, Guid reportBookmarkId, Guid userId)
        {
            var bookmark = await _bookmarkRepository.GetBookmark(reportId, reportBookmarkId, userId);
            return bookmark;
        }

        public async Task<Bookmark> CreateBookmark(BookmarkView newBookmark, Guid reportId, Guid userId)
        {
            // The repository returns the new bookmark's ID as a string. Guid.Parse below throws
            // FormatException if it is not a GUID, and this happens after the repository call has
            // already completed.
            var reportBookmarkId = await _bookmarkRepository.CreateBookmark(newBookmark, reportId, userId);
            return new Bookmark
            {
                ReportId = reportId,
                ModifiedByUserId = Convert.ToString(userId),
                BookmarkState = newBookmark.BookmarkState,
                DisplayName = newBookmark.DisplayName,
                ReportBookmarkId = Guid.Parse(reportBookmarkId),
                Type = newBookmark.Type
            };
        }

        public async Task<Bookmark> EditBookmark(Guid reportId, Guid bookmarkId, Guid userId, string bookmarkState, string displayName, BookmarkType type)
        {
            await _bookmarkRepository.EditExistingBookmark(reportId, bookmarkId, userId, bookmarkState, displayName, type);
            // The returned object echoes the arguments, so any value the repository computes
            // during the edit is not reflected here.
            return new Bookmark
            {
                DisplayName = displayName,
                ReportId = reportId,
                ReportBookmarkId = bookmarkId,
                BookmarkState = bookmarkState,
                ModifiedByUserId = Convert.ToString(userId),
                Type = type
            };
        }

        public async Task DeleteBookmark(Guid reportId, Guid bookmarkId, Guid userId)
        {
            await _bookmarkRepository.DeleteBookmark(reportId, bookmarkId, userId);
        }
    }
}
