/*
 * The same name and permission flags as RoleModel, without RoleId and IsEditable.
 */
namespace TELTARO.BIHub.API.Admin.Models
{
    public class RoleView
    {
        public string RoleName { get; set; }
        public bool CanCreate { get; set; }
        public bool CanEdit { get; set; }
        public bool CanExport { get; set; }
        public bool CanView { get; set; }
    }
}
