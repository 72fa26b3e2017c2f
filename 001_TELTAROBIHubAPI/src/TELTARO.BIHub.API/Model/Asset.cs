/*
 * Groups a user's reports, dashboards and datasets, each held as the same ReportsFromDb row type.
 */
namespace TELTARO.BIHub.API.Model
{
    public class Asset
    {
        public List<ReportsFromDb> Reports { get; set; }
        public List<ReportsFromDb> Dashboards { get; set; }
        public List<ReportsFromDb> Datasets { get; set; }
    }
}
