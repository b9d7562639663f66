namespace VelraNia.Mobile.Services.Models
{
    public enum MustUseEmployee
    {
        NA,
        ONLY_USER,
        NOT_USER,
        ALL
    }
}
