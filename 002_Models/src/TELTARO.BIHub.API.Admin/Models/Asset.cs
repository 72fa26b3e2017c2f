/*
 * Groups Power BI report, dashboard and dataset lists into one container object.
 */
using Microsoft.PowerBI.Api.Models;

namespace TELTARO.BIHub.API.Admin.Models
{
    public class Asset
    {
        public IList<Report> Reports { get; set; }
        public IList<Dashboard> Dashboards { get; set; }
        public IList<Dataset> Datasets { get; set; }
    }
}
