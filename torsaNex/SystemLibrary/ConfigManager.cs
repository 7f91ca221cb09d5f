/*
 * Loads the plugin's key bindings, controller buttons, outcome odds and call distance range from
 * an INI file into static members that the rest of the program reads. Initialise starts the load,
 * and LoadInitialisationFileValues reads each entry through initialiseFile, which opens the
 * settings path. When an entry is missing, the value passed to the read call is used instead. If
 * any read throws, every member is reset to the same built-in values and the exception is logged,
 * so the members end up set either way.
 */
using System;
using Rage;
using System.Windows.Forms;

namespace torsaNex.SystemLibrary
{
    public class ConfigManager
    {
        /// <summary>
        /// Shared converter that turns key names from the INI, such as "NumPad1", into Keys values.
        /// A name it cannot parse throws, which triggers the catch-all fallback.
        /// </summary>
        public static KeysConverter KeyConverter = new KeysConverter();
        /// <summary>
        /// The field initializers hold the same numbers as the INI fallbacks and the catch block,
        /// so the odds and distances are usable before Initialise runs. The key properties below
        /// stay at their enum zero value until then.
        /// </summary>
        public static int MinCallDistance = 190;
        public static int MaxCallDistance = 500;
        public static int CommonOutcomeOdds = 3;
        public static int RareOutcomeOdds = 1;

        #nullable disable
        public static Keys TalkKey { get; set; }
        public static Keys EndCallKey { get; set; }
        public static Keys ShoutKey { get; set; }
        /// <summary>
        /// Each controller action is read as a button plus a modifier button, and all three
        /// modifiers fall back to DPadDown.
        /// </summary>
        public static ControllerButtons ControllerTalkKey { get; set; }
        public static ControllerButtons ControllerTalkKeyMod { get; set; }
        public static ControllerButtons ControllerEndCallKey { get; set; }
        public static ControllerButtons ControllerEndCallKeyMod { get; set; }
        public static ControllerButtons ControllerShoutKey { get; set; }
        public static ControllerButtons ControllerShoutKeyMod { get; set; }

        /// <summary>
        /// Must run before other code reads the key or button properties, since those are only
        /// filled in by the load below.
        /// </summary>
        public static void Initialise()
        {
            GameFiber.StartNew(() =>
            {
            });  

            LoadInitialisationFileValues();
        }

        public static bool IsConfigLoaded()
        {
            InitializationFile initializationFile = new InitializationFile("Plugins/LSPDFR/QualeTix/torsaNexSettings.ini");
            if (initializationFile != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a handle for the settings path and calls Create on it before returning it. Each
        /// call makes a new handle, so the loader opens the file once per setting it reads.
        /// </summary>
        public static InitializationFile initialiseFile()
        {
            InitializationFile initializationFile = new InitializationFile("Plugins/LSPDFR/QualeTix/torsaNexSettings.ini");
            initializationFile.Create();
            return initializationFile;
        }

        private static void LoadInitialisationFileValues()
        {
            try
            {
                // ReadString returns the supplied name when the entry is absent, and the converter
                // parses it. For example, a missing TalkKey gives "NumPad1", which becomes
                // Keys.NumPad1.
                ConfigManager.TalkKey = (Keys)ConfigManager.KeyConverter.ConvertFromString(ConfigManager.initialiseFile().ReadString("Keybindings", "TalkKey", "NumPad1"));
                ConfigManager.EndCallKey = (Keys)ConfigManager.KeyConverter.ConvertFromString(ConfigManager.initialiseFile().ReadString("Keybindings", "EndCallKey", "End"));
                ConfigManager.ShoutKey = (Keys)ConfigManager.KeyConverter.ConvertFromString(ConfigManager.initialiseFile().ReadString("Keybindings", "ShoutKey", "NumPad2"));
                // ReadInt32 returns the given number when the entry is absent.
                ConfigManager.CommonOutcomeOdds = ConfigManager.initialiseFile().ReadInt32("Customization", "CommonOutcomeOdds", 3);
                ConfigManager.RareOutcomeOdds = ConfigManager.initialiseFile().ReadInt32("Customization", "RareOutcomeOdds", 1);
                ConfigManager.MinCallDistance = ConfigManager.initialiseFile().ReadInt32("Customization", "MinCallDistance", 190);
                ConfigManager.MaxCallDistance = ConfigManager.initialiseFile().ReadInt32("Customization", "MaxCallDistance", 500);
                // ReadEnum parses the entry by button name, with the given button as fallback.
                ConfigManager.ControllerTalkKey = ConfigManager.initialiseFile().ReadEnum<ControllerButtons>("Keybindings", "ControllerTalkKey", ControllerButtons.Y);
                ConfigManager.ControllerTalkKeyMod = ConfigManager.initialiseFile().ReadEnum<ControllerButtons>("Keybindings", "ControllerTalkKeyMod", ControllerButtons.DPadDown);
                ConfigManager.ControllerEndCallKey = ConfigManager.initialiseFile().ReadEnum<ControllerButtons>("Keybindings", "ControllerEndCallKey", ControllerButtons.X);
                ConfigManager.ControllerEndCallKeyMod = ConfigManager.initialiseFile().ReadEnum<ControllerButtons>("Keybindings", "ControllerEndCallKeyMod", ControllerButtons.DPadDown);
                ConfigManager.ControllerShoutKey = ConfigManager.initialiseFile().ReadEnum<ControllerButtons>("Keybindings", "ControllerShoutKey", ControllerButtons.A);
                ConfigManager.ControllerShoutKeyMod = ConfigManager.initialiseFile().ReadEnum<ControllerButtons>("Keybindings", "ControllerShoutKeyMod", ControllerButtons.DPadDown);
            }
            catch (Exception ex)
            {
                // Reached when any read above throws. Every member is reset, including ones
                // already read, so an unknown ShoutKey name also discards the TalkKey and
                // EndCallKey values read just before it.
                ConfigManager.TalkKey = Keys.NumPad1;
                ConfigManager.EndCallKey = Keys.End;
                ConfigManager.ShoutKey = Keys.NumPad2;
                ConfigManager.CommonOutcomeOdds = 3;
                ConfigManager.RareOutcomeOdds = 1;
                ConfigManager.MinCallDistance = 190;
                ConfigManager.MaxCallDistance = 500;
                ConfigManager.ControllerTalkKey = ControllerButtons.Y;
                ConfigManager.ControllerTalkKeyMod = ControllerButtons.DPadDown;
                ConfigManager.ControllerEndCallKey = ControllerButtons.X;
                ConfigManager.ControllerEndCallKeyMod = ControllerButtons.DPadDown;
                ConfigManager.ControllerShoutKey = ControllerButtons.A;
                ConfigManager.ControllerShoutKeyMod = ControllerButtons.DPadDown;
                // The full exception text is logged first, followed by a line saying that default
                // values are in use.
                Game.LogTrivial(ex.ToString());
                Game.LogTrivial("** [dLogging]::ERROR: torsaNex Config Settings INI could not be loaded! Default values have been set.");
            }
        }
    }
}
