/*
 * Enumerations shared by the admin models. Member order sets the numeric values: Owner is 1 in
 * Roles, because All comes first, but 0 in DefaultRoles, so casting between the two shifts the
 * role.
 */
namespace TELTARO.BIHub.API.Admin.Models
{
    public enum AssetType
    {
        Report,
        Dashboard,
        Dataset
    }

    public enum TenantRole
    {
        Owner
    }

    public enum ReportType { PowerBIReport, PaginatedReport }
    public enum IncludeProps { tenants, roles, none }
    public enum OrderByProps { UserId, RoleName }
    public enum OrderProps { ASC, DESC }
    public enum Roles { All, Owner, Contributor, Viewer }
    public enum DefaultRoles { Owner, Contributor, Viewer }
    public enum OnboardUser { disabled, enabled }
    public enum AvailabilityReasonType { None, AlreadyExists, Invalid }
    public enum GroupAssignmentResponseErrorStatus { Success, PartialSuccess, Failure }
    public enum GroupUserAccessRightEnum { None, Member, Admin, Contributor, Viewer }
    public enum PrincipalTypeEnum { None, User, Group, App }
}
