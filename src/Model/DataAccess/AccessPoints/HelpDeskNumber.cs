namespace ELVIRIA.Windows.Client.Model.DataAccess.AccessPoints
{
    /// <summary>
    /// One help-desk entry of a country: a number and what it is for.
    /// </summary>
    public class HelpDeskNumber
    {
        public string PhoneNumber { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
    }
}
