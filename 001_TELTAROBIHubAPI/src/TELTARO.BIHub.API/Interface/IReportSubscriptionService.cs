/*
 * Service contract for managing a user's email subscriptions to a report, where create returns the
 * stored subscription. SendEmailTrigger takes only a subscription ID, with no user or report.
 */
using TELTARO.BIHub.API.Model;

namespace TELTARO.BIHub.API.Interface
{
    public interface IReportSubscriptionService
    {
        Task<ReportSubscriptionGet> CreateReportSubscription(ReportSubscriptionPost reportSubscription, Guid createdByUserId, Guid reportId, string userName);
        Task<List<ReportSubscriptionGet>> GetReportSubscription(Guid createdByUserId, Guid reportId);
        Task UpdateReportSubscription(ReportSubscriptionPost reportSubscription, Guid reportSubscriptionId, Guid createdByUserId, Guid reportId, string userName);
        Task DeleteReportSubscription(Guid reportSubscriptionId, Guid createdByUserId, Guid reportId);
        Task SendEmailTrigger(Guid reportSubscriptionId);
    }
}
