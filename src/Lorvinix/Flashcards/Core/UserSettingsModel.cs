/*
 * Exposes typed user preferences over a UserSettings store. Each property reads or writes one
 * fixed string key through the store's bool or string accessors, so nothing is cached here and
 * every get reads the store again.
 */
using Lorvinix.Mobile;


namespace Lorvinix.Flashcards.Core
{
    public class UserSettingsModel
    {
        private const string c_backgroundImagePathKey = "BackgroundImagePath";
        private const string c_tutorialIsDeletedKey = "TutorialIsDeleted";
        private const string c_useCustomBackgroundKey = "UseCustomBackground";
        private const string c_useSpacedRepetitionKey = "UseSpacedRepetition";
        private const string c_randomizeOrderKey = "RandomizeOrder";

        private readonly UserSettings m_userSettings;

        public UserSettingsModel(UserSettings userSettings)
        {
            m_userSettings = userSettings;
        }

        /// <summary>
        /// Defaults to true when the key has never been set, as does RandomizeOrder; the tutorial
        /// and custom-background flags default to false.
        /// </summary>
        public bool UseSpacedRepetition
        {
            get { return m_userSettings.GetBoolValue(c_useSpacedRepetitionKey, true); }
            set { m_userSettings.SetBoolValue(c_useSpacedRepetitionKey, value); }
        }

        public bool RandomizeOrder
        {
            get { return m_userSettings.GetBoolValue(c_randomizeOrderKey, true); }
            set { m_userSettings.SetBoolValue(c_randomizeOrderKey, value); }
        }

        public bool TutorialIsDeleted
        {
            get { return m_userSettings.GetBoolValue(c_tutorialIsDeletedKey, false); }
            set { m_userSettings.SetBoolValue(c_tutorialIsDeletedKey, value); }
        }

        public bool UseCustomBackground
        {
            get { return m_userSettings.GetBoolValue(c_useCustomBackgroundKey, false); }
            set { m_userSettings.SetBoolValue(c_useCustomBackgroundKey, value); }
        }

        /// <summary>
        /// Null means no path has been stored; this key is read and written separately from
        /// UseCustomBackground.
        /// </summary>
        public string BackgroundImagePath
        {
            get { return m_userSettings.GetStringValue(c_backgroundImagePathKey, null); }
            set { m_userSettings.SetStringValue(c_backgroundImagePathKey, value); }
        }
    }
}
