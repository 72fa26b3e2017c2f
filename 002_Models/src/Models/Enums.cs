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
}
