/*
 * Reads, creates, edits and deletes report bookmarks, all through the single stored procedure
 * BOOKMARK_SP, with the STATEMENT_TYPE parameter choosing SELECT, INSERT, UPDATE or DELETE. Each
 * method builds a name-to-value dictionary, with ids sent as strings, and hands it to the injected
 * IExecuteProcedure. The read methods map the returned DataTable rows onto Bookmark objects. The
 * write methods return either nothing or the procedure's output string. Every method makes one
 * round trip, so no call order is required between them.
 */
using TELTARO.BIHub.API.Common;
using TELTARO.BIHub.API.Interface;
using TELTARO.BIHub.API.Model;
using Microsoft.AspNetCore.Authentication;
using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Transactions;

namespace TELTARO.BIHub.API.Repository
{
    public class BookmarkRepository : IBookmarkRepository
    {
        /// <summary>
        /// Runs the stored procedure for every method; it is set once in the constructor and never
        /// reassigned.
        /// </summary>
        private readonly IExecuteProcedure _executeProcedure;
        public static List<Bookmark> bookmarks = new List<Bookmark>();

        public BookmarkRepository(IExecuteProcedure executeProcedure)
        {
            _executeProcedure = executeProcedure;
        }

        /// <summary>
        /// Get bookmarks.
        /// </summary>
        /// <param name="reportId">Gets or sets reportId.</param>
        /// <param name="userId">Gets or sets userId.</param>
        [Obsolete]
        public async Task<IEnumerable<Bookmark>> GetBookmarks(Guid reportId, Guid userId)
        {
            DataTable results;
            // No bookmark id is passed, unlike GetBookmark, so the filter handed to the procedure
            // is the report and the user only.
            Dictionary<string, object> param = new Dictionary<string, object>
            {
                {SQLConstants.REPORT_ID, Convert.ToString(reportId)},
                {SQLConstants.MODIFIED_BY_USER_ID, Convert.ToString(userId)},
                {SQLConstants.STATEMENT_TYPE, SQLConstants.SELECT }
            };
            List<Bookmark> bookmarksResult = new List<Bookmark>();
            results = await _executeProcedure.ExecuteReadProcedure(param, SQLConstants.BOOKMARK_SP);
            // Guid.Parse throws on an id column that is not a GUID, and Enum.Parse throws on a
            // Type that is not a BookmarkType name or number, so one bad row fails the whole call.
            // An empty table gives an empty list.
            foreach (DataRow myRow in results.Rows)
            {
                Bookmark bookmark = new Bookmark
                {
                    ReportBookmarkId = Guid.Parse(Convert.ToString(myRow["ReportBookmarkId"])),
                    ReportId = Guid.Parse(Convert.ToString(myRow["ReportId"])),
                    BookmarkState = Convert.ToString(myRow["BookmarkState"]),
                    DisplayName = Convert.ToString(myRow["DisplayName"]),
                    ModifiedByUserId = Convert.ToString(myRow["ModifiedByUserId"]),
                    Type = Enum.Parse<BookmarkType>(Convert.ToString(myRow["Type"]))
                };
                bookmarksResult.Add(bookmark);
            }
            return bookmarksResult;
        }

        /// <summary>
        /// Get bookmark by report and by bookmarkid.
        /// </summary>
        /// <param name="reportId">Gets or sets reportId.</param>
        /// <param name="bookmarkId">Gets or sets bookmarkId.</param>
        /// <param name="userId">Gets or sets userId.</param>
        public async Task<Bookmark> GetBookmark(Guid reportId, Guid bookmarkId, Guid userId)
        {
            // The only signal that tells a found bookmark apart from the empty default object
            // created below.
            bool isExist = false;
            DataTable bookmarkViewResult;
            Dictionary<string, object> param = new Dictionary<string, object>
            {
                {SQLConstants.REPORT_ID, Convert.ToString(reportId)},
                {SQLConstants.MODIFIED_BY_USER_ID, Convert.ToString(userId)},
                {SQLConstants.REPORT_BOOKMARK_ID, bookmarkId.ToString()},
                {SQLConstants.STATEMENT_TYPE, SQLConstants.SELECT }
            };
            Bookmark bookmark = new Bookmark();
            bookmarkViewResult = await _executeProcedure.ExecuteReadProcedure(param, SQLConstants.BOOKMARK_SP);
            // Every row writes into the same object, so if several rows come back, the values from
            // the last row are what is returned.
            foreach (DataRow myRow in bookmarkViewResult.Rows)
            {
                bookmark.ReportBookmarkId = Guid.Parse(Convert.ToString(myRow["ReportBookmarkId"]));
                bookmark.ReportId = Guid.Parse(Convert.ToString(myRow["ReportId"]));
                bookmark.BookmarkState = Convert.ToString(myRow["BookmarkState"]);
                bookmark.DisplayName = Convert.ToString(myRow["DisplayName"]);
                bookmark.ModifiedByUserId = Convert.ToString(myRow["ModifiedByUserId"]);
                bookmark.Type = Enum.Parse<BookmarkType>(Convert.ToString(myRow["Type"]));
                isExist = true;
            }

            // No row covers both a missing bookmark and one the user may not see; both become a
            // 403 Forbidden HttpRequestException instead of a null result.
            if (isExist)
            {
                return bookmark;
            }
            else
            {
                throw new HttpRequestException(MessageConstants.NO_USER_CAN_VIEW_BOOKMARK, null, HttpStatusCode.Forbidden);
            }
        }

        /// <summary>
        /// Create bookmark.
        /// </summary>
        /// <param name="reportId">Gets or sets reportId.</param>
        /// <param name="newBookmark">Gets or sets newBookmark.</param>
        /// <param name="userId">Gets or sets userId.</param>
        public async Task<String> CreateBookmark(BookmarkView newBookmark, Guid reportId, Guid userId)
        {
            // Type is sent as its enum member name through Convert.ToString, the same form
            // GetBookmarks later reads back with Enum.Parse.
            Dictionary<string, object> param = new Dictionary<string, object>
            {
                { SQLConstants.BOOKMARK_STATE, newBookmark.BookmarkState },
                { SQLConstants.REPORT_DISPLAY_NAME, newBookmark.DisplayName },
                { SQLConstants.REPORT_BOOKMARK_TYPE, Convert.ToString(newBookmark.Type) },
                { SQLConstants.REPORT_ID, Convert.ToString(reportId) },
                { SQLConstants.MODIFIED_BY_USER_ID, Convert.ToString(userId) },
                { SQLConstants.STATEMENT_TYPE, SQLConstants.INSERT }
            };
            // The procedure's output string is passed to the caller as is, with no parsing or
            // check here.
            return await _executeProcedure.ExecuteOutputWriteProcedure(param, SQLConstants.BOOKMARK_SP);
        }

        /// <summary>
        /// Edit Existing bookmark.
        /// </summary>
        /// <param name="reportId">Gets or sets reportId.</param>
        /// <param name="bookmarkId">Gets or sets bookmarkId.</param>
        /// <param name="userId">Gets or sets userId.</param>
        /// <param name="bookmarkState">Gets or sets bookmarkState.</param>
        /// <param name="displayName">Gets or sets displayName.</param>
        /// <param name="type">Gets or sets Bookmarktype.</param>
        public async Task EditExistingBookmark(Guid reportId, Guid bookmarkId, Guid userId, string bookmarkState, string displayName, BookmarkType type)
        {
            // State, name and type are all sent together, so an edit replaces all three at once.
            Dictionary<string, object> param = new Dictionary<string, object>
            {
                { SQLConstants.REPORT_ID, Convert.ToString(reportId) },
                { SQLConstants.MODIFIED_BY_USER_ID, Convert.ToString(userId) },
                { SQLConstants.REPORT_BOOKMARK_ID, Convert.ToString(bookmarkId) },
                {SQLConstants.BOOKMARK_STATE, bookmarkState },
                { SQLConstants.REPORT_DISPLAY_NAME, displayName },
                { SQLConstants.REPORT_BOOKMARK_TYPE, Convert.ToString(type) },
                { SQLConstants.STATEMENT_TYPE, SQLConstants.UPDATE }
            };
            // The int result of ExecuteWriteProcedure is not inspected, unlike the asset deletes
            // that check for 0 and -1, so this method raises no error of its own when no row
            // matches.
            await _executeProcedure.ExecuteWriteProcedure(param, SQLConstants.BOOKMARK_SP);
        }

        /// <summary>
        /// Delete bookmark.
        /// </summary>
        /// <param name="reportId">Gets or sets reportId.</param>
        /// <param name="bookmarkId">Gets or sets bookmarkId.</param>
        /// <param name="userId">Gets or sets userId.</param>
        public async Task DeleteBookmark(Guid reportId, Guid bookmarkId, Guid userId)
        {
            // The same keys as the update minus the content fields; the procedure's int result is
            // again not inspected.
            Dictionary<string, object> param = new Dictionary<string, object>
            {
                { SQLConstants.REPORT_ID, Convert.ToString(reportId) },
                { SQLConstants.MODIFIED_BY_USER_ID, Convert.ToString(userId) },
                { SQLConstants.REPORT_BOOKMARK_ID, Convert.ToString(bookmarkId) },
                { SQLConstants.STATEMENT_TYPE, SQLConstants.DELETE }
            };
            await _executeProcedure.ExecuteWriteProcedure(param, SQLConstants.BOOKMARK_SP);
        }
    }
}
