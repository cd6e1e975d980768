/*
 * Single shared application description for the accounts layer, created once in the static
 * constructor and reached through Instance. It passes an application name, a false flag, consumer
 * credentials and two nulls to the base, and overrides the password-reset and terms links.
 */
using Lorvinix.Mobile;
using Lorvinix.Mobile.Accounts;


namespace Lorvinix.Flashcards
{
    public sealed class ProductConfiguration : AccountsApplicationInfo
    {
        static readonly ProductConfiguration s_instance;
        public static ProductConfiguration Instance
        {
            get { return s_instance; }
        }

        static ProductConfiguration()
        {
            s_instance = new ProductConfiguration();
        }

        private ProductConfiguration()
            : base("WordListFlashcards", false,
                new ConsumerInfo("YOUR_CONSUMER_TOKEN",
                                 "YOUR_CONSUMER_SECRET"),
                null,
                null)
        {
        }

        public override string LostPasswordUrl { get { return "https://auth.example/oauth/v1/passwordreset"; } }
        public override string TermsAndConditionsUrl { get { return "https://auth.example/oauth/v1/terms"; } }
    }
}
