/*
 * Compile-time settings for the notification hub: its listen connection string and its hub name.
 */
namespace VirtualFidelityCard {
    public static class Constants {
        public const string ListenConnectionString = "Endpoint=sb://notificationhub-namespace.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<listen-shared-access-key>";

        public const string NotificationHubName = "VirtualFidelityCard";
    }
}
