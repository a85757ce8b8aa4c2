/*
 * Holds the client configuration values for a Firebase project as plain settable strings, with no
 * validation or defaults.
 */
namespace ValtaVan.UILibrary.Authentication
{
    public class FirebaseConfig
    {
        public string ApiKey { get; set; }
        public string AuthDomain { get; set; }
        public string ProjectId { get; set; }
        public string StorageBucket { get; set; }
        public string MessagingSenderId { get; set; }
        public string AppId { get; set; }
        public string MeasurementId { get; set; }
    }
}
