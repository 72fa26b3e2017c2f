using System.ComponentModel;

namespace TELTARO.BIHub.API.Admin.Models
{
    /// <summary>
    /// Represents an error response containing an error message and status code.
    /// </summary>
    public class ErrorResponse
    {
        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets the status code.
        /// </summary>
        public int StatusCode { get; set; }
    }

    /// <summary>
    /// Represents an internal server error response containing an error message and status code.
    /// </summary>
    public class InternalServerErrorResponse
    {
        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        [DefaultValue("Internal server error")]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets the status code.
        /// </summary>
        [DefaultValue(500)]
        public int StatusCode { get; set; }
    }

    /// <summary>
    /// Represents a bad request error response containing an error message and status code.
    /// </summary>
    public class BadRequestErrorResponse
    {
        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        [DefaultValue("Bad request")]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets the status code.
        /// </summary>
        [DefaultValue(400)]
        public int StatusCode { get; set; }
    }

    /// <summary>
    /// Represents a forbidden error response containing an error message and status code.
    /// </summary>
    public class ForbiddenErrorResponse
    {
        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        [DefaultValue("Forbidden")]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets the status code.
        /// </summary>
        [DefaultValue(403)]
        public int StatusCode { get; set; }
    }

    /// <summary>
    /// Represents an unauthorized error response containing an error message and status code.
    /// </summary>
    public class UnauthorizedErrorResponse
    {
        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        [DefaultValue("Unauthorized")]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets the status code.
        /// </summary>
        [DefaultValue(401)]
        public int StatusCode { get; set; }
    }

    /// <summary>
    /// Represents a not found error response containing an error message and status code.
    /// </summary>
    public class NotFoundErrorResponse
    {
        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        [DefaultValue("Not found")]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets the status code.
        /// </summary>
        [DefaultValue(404)]
        public int StatusCode { get; set; }
    }

    /// <summary>
    /// Represents a not modified error response containing an error message and status code.
    /// </summary>
    public class NotModifiedErrorResponse
    {
        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        [DefaultValue("Not modified")]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets the status code.
        /// </summary>
        [DefaultValue(304)]
        public int StatusCode { get; set; }
    }

    /// <summary>
    /// Represents a conflict error response containing an error message and status code.
    /// </summary>
    public class ConflictErrorResponse
    {
        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        [DefaultValue("Conflict")]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets the status code.
        /// </summary>
        [DefaultValue(409)]
        public int StatusCode { get; set; }
    }
}
