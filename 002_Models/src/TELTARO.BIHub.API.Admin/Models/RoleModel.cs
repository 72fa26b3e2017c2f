/*
 * A role with identifier, name, four permission flags and an IsEditable flag.
 */
namespace TELTARO.BIHub.API.Admin.Models
{
    public class RoleModel
    {
        public Guid RoleId { get; set; }
        public string RoleName { get; set; }
        public bool CanCreate { get; set; }
        public bool CanEdit { get; set; }
        public bool CanExport { get; set; }
        public bool CanView { get; set; }
        public bool IsEditable { get; set; }
    }
}
