// Namespace that GroupRepository and RoleRepository import, with nothing of theirs referenced.
namespace TELTARO.BIHub.API.Admin.Helpers { }
