namespace Dashboards
{
    // Connection and session data of the service manager (filled by AppData.SetLoginSMData).
    public class SMData
    {
        public string Server { get; set; }
        public string APIKey { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Terminal { get; set; }
        public string SessionToken { get; set; }
    }
}
