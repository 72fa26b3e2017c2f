/*
 * Report type filter values: all reports, standard reports, or paginated reports.
 */
namespace TELTARO.BIHub.API.Model
{
    public enum ReportTypeEnum
    {
        all,
        report,
        paginated
    }
}
