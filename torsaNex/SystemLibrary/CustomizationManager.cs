/*
 * Holds the vehicle and ped model names for four agencies, LSPD, LSSD, SAHP and FIB, as public
 * static strings that start out at built-in defaults. Initialise starts a game fiber and then
 * overwrites those fields from dlCustomizationSettings.ini, one key per field, so callers should
 * read the fields only after Initialise has run. Any exception during loading puts every field
 * back to its default and writes the error to the log.
 */
using Rage;
using System;
using System.IO;
using System.Windows.Forms;

namespace torsaNex.SystemLibrary
{
    public class CustomizationManager
    {
        public CustomizationManager() { }

        /// <summary>
        /// Every field here is shared static state whose default is written out three times: here,
        /// as the ReadString fallback, and again in the catch block, so changing a default means
        /// changing all three places to keep them consistent.
        /// </summary>
        public static string LSPDVehModel1 = "police";
        public static string LSPDVehModel2 = "police2";
        public static string LSPDVehModel3 = "police3";
        public static string LSPDPedModel1 = "s_m_y_cop_01";
        public static string LSPDPedModel2 = "s_f_y_cop_01";
        public static string LSSDVehModel1 = "sheriff";
        public static string LSSDVehModel2 = "sheriff2";
        public static string LSSDVehModel3 = "police4";
        public static string LSSDPedModel1 = "s_m_y_sheriff_01";
        public static string LSSDPedModel2 = "s_f_y_sheriff_01";
        public static string SAHPVehModel1 = "fbi";
        public static string SAHPVehModel2 = "police4";
        public static string SAHPVehModel3 = "fbi2";
        public static string SAHPPedModel1 = "s_m_y_hwaycop_01";
        public static string SAHPPedModel2 = "s_m_y_hwaycop_01";
        public static string FIBVehModel1 = "fbi";
        public static string FIBVehModel2 = "fbi2";
        public static string FIBVehModel3 = "fbi";
        public static string FIBPedModel1 = "s_m_y_fibsec_01";
        public static string FIBPedModel2 = "s_m_m_fibsec_01";

        /// <summary>
        /// The load runs synchronously on the calling fiber after the new fiber is started, so the
        /// fields already hold their loaded values when Initialise returns.
        /// </summary>
        public static void Initialise()
        {
            GameFiber.StartNew(delegate
            {

            });

            LoadInitialisationFileValues();
        }

        /// <summary>
        /// Builds an InitializationFile for the same relative path that initialiseFile uses,
        /// without calling Create on it, and returns the outcome of the null check on that object.
        /// </summary>
        public static bool IsConfigNotNull()
        {
            InitializationFile initFile = new InitializationFile("Plugins/LSPDFR/QualeTix/dlCustomizationSettings.ini");

            if(initFile != null)
                return true;
            else
                return false;
            
        }
        /// <summary>
        /// Calls Create on a new InitializationFile for the settings path before returning it;
        /// LoadInitialisationFileValues calls this once per key, so each of the twenty reads works
        /// on its own fresh object.
        /// </summary>
        public static InitializationFile initialiseFile()
        {
            InitializationFile initFile = new InitializationFile("Plugins/LSPDFR/QualeTix/dlCustomizationSettings.ini");
            initFile.Create();
            return initFile;
        }
        private static void LoadInitialisationFileValues()
        {
            // Each ReadString takes a section, a key and a fallback, for example with no "Vehicle
            // Model 1" key under [LSPD], LSPDVehModel1 is set to "police".
            try
            {
                LSPDVehModel1 = initialiseFile().ReadString("LSPD", "Vehicle Model 1", "police");
                LSPDVehModel2 = initialiseFile().ReadString("LSPD", "Vehicle Model 2", "police2");
                LSPDVehModel3 = initialiseFile().ReadString("LSPD", "Vehicle Model 3", "police3");
                LSPDPedModel1 = initialiseFile().ReadString("LSPD", "Ped Model 1", "s_m_y_cop_01");
                LSPDPedModel2 = initialiseFile().ReadString("LSPD", "Ped Model 2", "s_f_y_cop_01");

                LSSDVehModel1 = initialiseFile().ReadString("LSSD", "Vehicle Model 1", "sheriff");
                LSSDVehModel2 = initialiseFile().ReadString("LSSD", "Vehicle Model 2", "sheriff2");
                LSSDVehModel3 = initialiseFile().ReadString("LSSD", "Vehicle Model 3", "police4");
                LSSDPedModel1 = initialiseFile().ReadString("LSSD", "Ped Model 1", "s_m_y_sheriff_01");
                LSSDPedModel2 = initialiseFile().ReadString("LSSD", "Ped Model 2", "s_f_y_sheriff_01");

                SAHPVehModel1 = initialiseFile().ReadString("SAHP", "Vehicle Model 1", "fbi");
                SAHPVehModel2 = initialiseFile().ReadString("SAHP", "Vehicle Model 2", "police4");
                SAHPVehModel3 = initialiseFile().ReadString("SAHP", "Vehicle Model 3", "fbi2");
                SAHPPedModel1 = initialiseFile().ReadString("SAHP", "Ped Model 1", "s_m_y_hwaycop_01");
                SAHPPedModel2 = initialiseFile().ReadString("SAHP", "Ped Model 2", "s_m_y_hwaycop_01");

                FIBVehModel1 = initialiseFile().ReadString("FIB", "Vehicle Model 1", "fbi");
                FIBVehModel2 = initialiseFile().ReadString("FIB", "Vehicle Model 2", "fbi2");
                FIBVehModel3 = initialiseFile().ReadString("FIB", "Vehicle Model 3", "fbi");
                FIBPedModel1 = initialiseFile().ReadString("FIB", "Ped Model 1", "s_m_y_fibsec_01");
                FIBPedModel2 = initialiseFile().ReadString("FIB", "Ped Model 2", "s_m_m_fibsec_01");
            }
            catch(Exception e)
            {
                // An exception partway through leaves the earlier fields holding file values and
                // the later ones untouched, so every field is reset here to give one consistent
                // set of defaults rather than a mix.
                LSPDVehModel1 = "police";
                LSPDVehModel2 = "police2";
                LSPDVehModel3 = "police3";
                LSPDPedModel1 = "s_m_y_cop_01";
                LSPDPedModel2 = "s_f_y_cop_01";

                LSSDVehModel1 = "sheriff";
                LSSDVehModel2 = "sheriff2";
                LSSDVehModel3 = "police4";
                LSSDPedModel1 = "s_m_y_sheriff_01";
                LSSDPedModel2 = "s_f_y_sheriff_01";

                SAHPVehModel1 = "fbi";
                SAHPVehModel2 = "police4";
                SAHPVehModel3 = "fbi2";
                SAHPPedModel1 = "s_m_y_hwaycop_01";
                SAHPPedModel2 = "s_m_y_hwaycop_01";

                FIBVehModel1 = "fbi";
                FIBVehModel2 = "fbi2";
                FIBVehModel3 = "fbi";
                FIBPedModel1 = "s_m_y_fibsec_01";
                FIBPedModel2 = "s_m_m_fibsec_01";
                // The full exception text is logged first, then the summary line saying that
                // defaults were applied.
                Game.LogTrivial(e.ToString());
                Game.LogTrivial("** [dLogging]::ERROR: torsaNex Customization INI could not be loaded! Default values have been set.");
            }
        }
    }
}
