namespace Calmeria.Service.EmailNotifier
{
    /// <summary>
    /// This is used as value for method: "GetOutlookMethodFromString"
    /// </summary>
    public static class OutlookMethod
    {
        /// <summary>
        /// Method names for a meeting invitation: REQUEST sends or updates it, CANCEL withdraws it.
        /// </summary>
        public static string Request { get { return "REQUEST"; } }
        public static string Cancel { get { return "CANCEL"; } }
    }

    /// <summary>
    /// This is values we want to pass to the "SendEmailWithOptionalAttachement" method.           
    /// </summary>    
    public class EmailData
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Content { get; set; }
    }
}
