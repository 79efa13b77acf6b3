namespace ELVIRIA.Windows.Client.UI
{
    /// <summary>
    /// App
    /// </summary>
    public partial class App : System.Windows.Application
    {
    }
}
