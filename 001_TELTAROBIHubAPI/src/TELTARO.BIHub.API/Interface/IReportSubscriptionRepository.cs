/*
 * Data-access contract for scheduled email subscriptions to a report, scoped by the user who
 * created them and by the report. Creation returns a string, and update and delete return nothing.
 */
using TELTARO.BIHub.API.Model;

namespace TELTARO.BIHub.API.Interface
{
    public interface IReportSubscriptionRepository
    {
        /// <summary>
        /// Finds which report a subscription belongs to, given the subscription and its creator.
        /// </summary>
        Task<Guid> GetReportId(Guid reportSubscriptionId, Guid createdByUserId);
        Task<List<ReportSubscriptionGet>> GetReportSubscription(Guid createdByUserId, Guid reportId);
        /// <summary>
        /// This overload reads by subscription ID alone, with no user in its signature.
        /// </summary>
        Task<ReportSubscriptionGet> GetReportSubscription(Guid reportSubscriptionId);
        Task<string> CreateReportSubscription(ReportSubscriptionPost reportSubscription, Guid createdByUserId, string createdByUserName, Guid reportId);
        Task UpdateReportSubscription(ReportSubscriptionPost reportSubscription, Guid reportSubscriptionId, Guid createdByUserId, string createdByUserName, Guid reportId);
        Task DeleteReportSubscription(Guid reportSubscriptionId, Guid createdByUserId, Guid reportId);
    }
}
