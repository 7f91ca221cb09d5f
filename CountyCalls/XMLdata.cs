/*
 * Four loaders each read a list of callout spawn points from an XML file in the plugin folder and
 * return the parsed list, writing a commented default file first when none exists. Every loader
 * takes the same path: check for the file, build and save the defaults if it is absent, load the
 * file, walk every element that carries a SpawnInfo attribute, split that attribute on commas, and
 * keep only entries whose fields all parse. The domestic loader yields a position, a heading and
 * an integer interior ID, while the other three yield a position and a heading. Any exception
 * other than a thread abort is logged, shown as an in-game notification, and answered with a fixed
 * list from CommonVariables. The loaders share no state, so they can be called in any order and as
 * often as needed.
 */
using Rage;
using System;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using System.Linq;
using torsaNex.SystemLibrary;
using CountyCalls.CommonVars;

namespace CountyCalls
{
    /// <summary>
    /// Holds only static loaders and no fields, and each call reads its file from disk again, so
    /// edits to an XML file take effect the next time the matching method runs.
    /// </summary>
    static class XMLdata
    {
        /// <summary>
        /// Returns one (position, heading, interior ID) tuple per valid SpawnInfo entry, in
        /// document order, with duplicate entries kept. An existing file whose entries are all
        /// malformed yields an empty list rather than the fallback, because the fallback is
        /// returned only when an exception leaves the try block. Each entry needs at least five
        /// comma-separated fields, and the fifth must be an integer.
        /// </summary>
        public static TupleList<Vector3, float, int> LoadDomesticSpawnsFromXMLFile()
        {
            // The path is relative, so File.Exists, Directory.GetParent, Save and Load all resolve
            // it against the process's current working directory.
            string domesticSpawnsPath = @"Plugins/LSPDFR/QualeTix/DomesticSpawns.xml";

            // The folder creation, the save and the XML load all sit inside this block, so a
            // missing folder, a locked file or malformed XML ends in the logged fallback instead
            // of an exception reaching the caller.
            try
            {
                // Defaults are written only when no file exists. An existing file is never
                // overwritten, even when it holds no usable entries, so deleting the file is the
                // way to get the defaults back.
                if (!File.Exists(domesticSpawnsPath))
                {
                    // GetParent on the relative path gives the folder that will hold the file, and
                    // FullName expands it to an absolute path.
                    string fileParent = Directory.GetParent(domesticSpawnsPath).FullName;
                    // Save below throws if the folder does not exist, so the folder is created
                    // first. CreateDirectory builds every missing level and does nothing when the
                    // folder is already there.
                    Directory.CreateDirectory(fileParent);

                    // The default document has a root element, a comment that explains the format
                    // to users who edit the file, and one element per spawn. Each SpawnInfo value
                    // uses the same comma-separated text that the loop below parses, including the
                    // trailing 'f' after each float, so the defaults go through the same parsing
                    // as a user's own entries. Element names are not checked when the file is read
                    // back.
                    var xmlContents = new XDocument(
                        new XElement("CountyCallsXML",
                            new XComment(@"Add custom locations for the Domestic Dispute Callout.

    Each DomesticSpawn is a dynamic location for the callout. You can choose the door location, heading, and interior ID.
    The Heading is the direction the player will face when leaving the interior.

    INTERIOR IDS:
    Small House A
    Small House B

    SpawnInfo attributes consist of a vector 3 (x, y, z coords), a float (heading), and int (interior ID). 

    You can modify or add as many custom locations as you like. If your XML file gets messed up, it will automatically load default values."            ),
                            new XElement("DomesticSpawn",
                                new XAttribute("SpawnInfo", "1435.562f, 3657.052f, 34.38268f,287.1123f, 1")),
                            new XElement("DomesticSpawn",
                                new XAttribute("SpawnInfo", "1915.66f, 3909.185f, 33.44159f,238.0424f, 2")),
                            new XElement("DomesticSpawn",
                                new XAttribute("SpawnInfo", "1830.779f, 3737.854f, 33.9619f,290.6859f, 2")),
                            new XElement("DomesticSpawn",
                                new XAttribute("SpawnInfo", "1774.755f, 3742.85f, 34.65508f,116.5896f, 1")),
                            new XElement("DomesticSpawn",
                                new XAttribute("SpawnInfo", "1661.344f, 3819.837f, 35.46972f,303.5465f, 1")),
                            new XElement("DomesticSpawn",
                                new XAttribute("SpawnInfo", "1733.647f, 3895.317f, 35.55904f,26.47337f, 2")),
                            new XElement("DomesticSpawn",
                                new XAttribute("SpawnInfo", "1808.817f, 3908.048f, 33.72681f,193.0841f, 1")),
                            new XElement("DomesticSpawn",
                                new XAttribute("SpawnInfo", "1435.327f, 3657.078f, 34.4267f,277.0732f, 2")),
                            new XElement("DomesticSpawn",
                                new XAttribute("SpawnInfo", "241.8728f, 3107.858f, 42.72308f,94.89626f, 1")),
                            new XElement("DomesticSpawn",
                                new XAttribute("SpawnInfo", "180.122f, 3033.17f, 43.97564f,89.27708f, 2")),
                            new XElement("DomesticSpawn",
                                new XAttribute("SpawnInfo", "471.3117f, 2607.469f, 44.47724f,358.2062f, 1")),
                            new XElement("DomesticSpawn",
                                new XAttribute("SpawnInfo", "2368.948f, 3155.502f, 49.05407f,40.95537f, 1")),
                            new XElement("DomesticSpawn",
                                new XAttribute("SpawnInfo", "1719.142f, 4677.398f, 43.65583f,74.47803f, 1")),
                            new XElement("DomesticSpawn",
                                new XAttribute("SpawnInfo", "1673.637f, 4658.045f, 43.41116f,261.6193f, 1")),
                            new XElement("DomesticSpawn",
                                new XAttribute("SpawnInfo", "1338.478f, 4359.243f, 44.36668f,305.8903f, 2")),
                            new XElement("DomesticSpawn",
                                new XAttribute("SpawnInfo", "2200.607f, 3317.96f, 47.06335f,287.3682f, 2")),
                            new XElement("DomesticSpawn",
                                new XAttribute("SpawnInfo", "2729.218f, 4280.807f, 48.96115f,92.4196f, 2")),
                            new XElement("DomesticSpawn",
                                new XAttribute("SpawnInfo", "35.20152f, 6663.267f, 32.19044f,158.2079f, 2")),
                            new XElement("DomesticSpawn",
                                new XAttribute("SpawnInfo", "-41.72449f, 6637.381f, 31.08753f,214.0249f, 1")),
                            new XElement("DomesticSpawn",
                                new XAttribute("SpawnInfo", "-360.2086f, 6260.611f, 31.9f,314.5009f, 2")),
                            new XElement("DomesticSpawn",
                                new XAttribute("SpawnInfo", "-407.3266f, 6314.218f, 28.94115f,218.7271f, 1")),
                            new XElement("DomesticSpawn",
                                new XAttribute("SpawnInfo", "31.20827f, 6596.466f, 32.82226f,222.9779f, 1")),
                             new XElement("DomesticSpawn",
                                new XAttribute("SpawnInfo", "-105.298f, 6528.814f, 30.16693f,332.9363f, 1")),
                            new XElement("DomesticSpawn",
                                new XAttribute("SpawnInfo", "-213.9502f, 6396.635f, 33.0851f,42.51582f, 2")),
                            new XElement("DomesticSpawn",
                                new XAttribute("SpawnInfo", "-302.6086f, 6327.408f, 32.88666f,36.97206f, 2")),
                            new XElement("DomesticSpawn",
                                new XAttribute("SpawnInfo", "1510.251f, 6326.254f, 24.6071f,60.06003f, 2")),
                            new XElement("DomesticSpawn",
                                new XAttribute("SpawnInfo", "-3186.65f, 1273.732f, 12.64887f,244.5433f, 1")),
                            new XElement("DomesticSpawn",
                                new XAttribute("SpawnInfo", "-3228.57f, 1092.468f, 10.76718f,249.8865f, 2")),
                            new XElement("DomesticSpawn",
                                new XAttribute("SpawnInfo", "-3232.275f, 934.9529f, 13.79843f,285.9996f, 1")),
                            new XElement("DomesticSpawn",
                                new XAttribute("SpawnInfo", "-2972.904f, 642.3883f, 25.79803f,106.2067f, 2")),
                            new XElement("DomesticSpawn",
                                new XAttribute("SpawnInfo", "-3017.409f, 746.5249f, 27.77589f,117.9539f, 2")),
                             new XElement("DomesticSpawn",
                                new XAttribute("SpawnInfo", "-3077.805f, 658.9554f, 11.66756f,310.2604f, 1")),
                            new XElement("DomesticSpawn",
                                new XAttribute("SpawnInfo", "-3031.812f, 525.0613f, 7.422981f,261.5543f, 1")),
                            new XElement("DomesticSpawn",
                                new XAttribute("SpawnInfo", "-3093.818f, 349.2195f, 7.544093f,257.3993f, 2")),
                            new XElement("DomesticSpawn",
                                new XAttribute("SpawnInfo", "201.0278f, 2442.079f, 60.45529f,262.3364f, 1")),
                            new XElement("DomesticSpawn",
                                new XAttribute("SpawnInfo", "-35.62148f, 2871.59f, 59.61019f,157.5998f, 2")),
                            new XElement("DomesticSpawn",
                                new XAttribute("SpawnInfo", "-289.9799f, 2543.013f, 75.41541f,352.6774f, 2")),
                            new XElement("DomesticSpawn",
                                new XAttribute("SpawnInfo", "866.4374f, 2878.447f, 57.87613f,186.1695f, 2")),
                            new XElement("DomesticSpawn",
                                new XAttribute("SpawnInfo", "1400.646f, 2169.855f, 97.91647f,259.0595f, 1")),
                             new XElement("DomesticSpawn",
                                new XAttribute("SpawnInfo", "2639.563f, 4246.033f, 44.74508f,45.31577f, 1")),
                            new XElement("DomesticSpawn",
                                new XAttribute("SpawnInfo", "2221.512f, 5614.864f, 54.90167f,102.2085f, 2")),
                            new XElement("DomesticSpawn",
                                new XAttribute("SpawnInfo", "776.1637f, 4184.082f, 41.78082f,93.2612f, 2"))

                        )
                    );
                    // The defaults are saved and then loaded again below, so they are parsed by
                    // the same loop as a user's file rather than taken from this in-memory
                    // document.
                    xmlContents.Save(domesticSpawnsPath);

                    // Logged only on the branch that created the file.
                    Game.LogTrivial("Domestic Spawns file did not exist. Created default file.");
                }

                // Load throws on malformed XML or an unreadable file, which sends control to the
                // general catch and the fallback list.
                XDocument xmlFile = XDocument.Load(domesticSpawnsPath);

                // Counts only entries that were actually added, so the logged total leaves out
                // every skipped entry.
                int spawnAmount = 0;
                TupleList<Vector3, float, int> retSpawns = new TupleList<Vector3, float, int>();

                // Descendants walks elements at every depth, including the root, and the filter
                // keeps any element that has a SpawnInfo attribute, whatever its name. An element
                // that is renamed or nested under another element is still read. An element
                // without the attribute is ignored with no message.
                foreach (var x in xmlFile.Descendants().
                    Where(e => e.Attribute("SpawnInfo") != null))
                {
                    // The attribute is split on every comma, so a number written with a decimal
                    // comma breaks apart. For "1,5f, 2f, 3f, 4f, 1" the fields are "1", "5f", "
                    // 2f", " 3f", " 4f" and " 1", which gives position (1, 5, 2), heading 3 and
                    // interior ID 4, and the sixth field is ignored.
                    var spawnValues = x.Attribute("SpawnInfo").Value.Split(',');
                    // An entry with fewer than five fields is skipped. Fields after the fifth are
                    // ignored rather than rejected.
                    if (spawnValues.Length >= 5)
                    {
                        float posX, posY, posZ;
                        // TrimEnd strips 'f' only when it is the last character, and
                        // NumberStyles.Float accepts the leading space that Split leaves behind.
                        // Invariant culture fixes '.' as the decimal separator whatever the system
                        // locale. For " 3657.052f" the trim gives " 3657.052", which parses to
                        // 3657.052. A space after the 'f' leaves the 'f' in place, the parse
                        // fails, and the whole entry is dropped.
                        if (float.TryParse(spawnValues[0].TrimEnd('f'), NumberStyles.Float, CultureInfo.InvariantCulture, out posX) &&
                            float.TryParse(spawnValues[1].TrimEnd('f'), NumberStyles.Float, CultureInfo.InvariantCulture, out posY) &&
                            float.TryParse(spawnValues[2].TrimEnd('f'), NumberStyles.Float, CultureInfo.InvariantCulture, out posZ))
                        {
                            // Built only after all three coordinates have parsed. A failure in any
                            // one of them skips the entry, so no partial result is ever added.
                            Vector3 spawnPos = new Vector3(posX, posY, posZ);

                            float heading;
                            int interiorID;


                            // The heading gets the same trimming and invariant parse as the
                            // coordinates. The interior ID goes through int.TryParse, which
                            // accepts surrounding spaces such as " 1" but not a trailing 'f' or a
                            // decimal point, so "1f" or "1.0" drops the entry.
                            if (float.TryParse(spawnValues[3].TrimEnd('f'), NumberStyles.Float, CultureInfo.InvariantCulture, out heading) &&
                                int.TryParse(spawnValues[4], out interiorID))
                            {
                                // For "1435.562f, 3657.052f, 34.38268f,287.1123f, 1" this adds
                                // position (1435.562, 3657.052, 34.38268), heading 287.1123 and
                                // interior ID 1. Neither the heading nor the ID is range-checked,
                                // so any value that parses is kept.
                                retSpawns.Add(new Tuple<Vector3, float, int>(spawnPos, heading, interiorID));

                                // Incremented in step with Add, so the logged total always equals
                                // the number of tuples returned.
                                spawnAmount++;
                            }
                        }
                    }
                }

                // Logged even when the total is zero, which is the only sign that an existing file
                // held no usable entries.
                Game.LogTrivial("** [dLogging]::INFO: Total Domestic Spawns Found: " + spawnAmount);
                // Because the return sits inside the try block, the fallback at the end of the
                // method is reached only through the catch blocks.
                return retSpawns;
            }
            catch (System.Threading.ThreadAbortException)
            {
                //this exception occurs when LSPDFR is being shut down. There is no reason to log it.
            }
            catch (Exception e)
            {
                // e.ToString() includes the exception type, message and stack trace, so the log
                // shows which step failed: creating the folder, saving the defaults or loading the
                // XML.
                Game.LogTrivial("County Callouts encountered an exception reading '" + domesticSpawnsPath + "'. It was: " + e.ToString());
                // The "~r~" prefix is the game's text code for red. The notification tells the
                // player that the built-in list will be used.
                Game.DisplayNotification("~r~Error reading DomesticSpawns.xml. Using Legacy Mode. Default values set.");
            }

            // Reached after the general catch has logged an error. A ThreadAbortException caught
            // above is raised again by the runtime at the end of its catch block, so this return
            // is not reached on that path.
            return CommonVariables.DomesticSpawnLegacy;
        }


        /// <summary>
        /// Returns one (position, heading) tuple per valid entry, in document order. Each entry
        /// needs four fields instead of five, so an entry in the domestic format still loads here
        /// and its interior ID is ignored.
        /// </summary>
        public static TupleList<Vector3, float> LoadDisputeSpawnsFromXMLFile()
        {
            // Like the domestic path, this relative path depends on the current working directory.
            string disputeSpawnsPath = @"Plugins/LSPDFR/QualeTix/DisputeSpawns.xml";

            try
            {
                // Only a missing file is replaced with the defaults below. An existing file is
                // left as it is, however few entries it holds.
                if (!File.Exists(disputeSpawnsPath))
                {
                    string fileParent = Directory.GetParent(disputeSpawnsPath).FullName;
                    // Creates the folder first so that Save below does not throw on a missing
                    // directory.
                    Directory.CreateDirectory(fileParent);

                    // Every default entry has exactly four fields, which matches the four-field
                    // check below. The space after each comma is kept by Split and accepted as
                    // leading white space by NumberStyles.Float.
                    var xmlContents = new XDocument(
                        new XElement("CountyCallsXML",
                            new XComment(@"Add custom locations for the Public Dispute Callout.

    Each DisputeSpawn is a dynamic location for the callout. You are choosing suspect A's spawn location.
    Keep in mind suspect B will be spawned in front of the coordinates you specify.

    SpawnInfo attributes consist of a vector 3 (x, y, z coords), and a float (heading).

    You can modify or add as many custom locations as you like. If your XML file gets messed up, it will automatically load default values."            ),
                            new XElement("DisputeSpawn",
                                new XAttribute("SpawnInfo", "1936.606f, 3722.331f, 32.87108f, 115.0092f")),
                            new XElement("DisputeSpawn",
                                new XAttribute("SpawnInfo", "2002.783f, 3774.842f, 32.18082f, 294.842f")),
                            new XElement("DisputeSpawn",
                                new XAttribute("SpawnInfo", "1950.038f, 3851.038f, 32.18026f, 30.03107f")),
                            new XElement("DisputeSpawn",
                                new XAttribute("SpawnInfo", "1703.423f, 3754.677f, 34.34082f, 138.3825f")),
                            new XElement("DisputeSpawn",
                                new XAttribute("SpawnInfo", "1534.147f, 3779.883f, 34.51548f, 213.8491f")),
                            new XElement("DisputeSpawn",
                                new XAttribute("SpawnInfo", "1383.929f, 3594.2f, 34.89029f, 282.2072f")),
                            new XElement("DisputeSpawn",
                                new XAttribute("SpawnInfo", "913.8588f, 3641.685f, 32.47896f, 87.23541f")),
                            new XElement("DisputeSpawn",
                                new XAttribute("SpawnInfo", "1222.929f, 2724.418f, 38.00414f, 274.354f")),
                            new XElement("DisputeSpawn",
                                new XAttribute("SpawnInfo", "1031.634f, 2660.486f, 39.55115f, 351.0509f")),
                            new XElement("DisputeSpawn",
                                new XAttribute("SpawnInfo", "590.651f, 2741.189f, 42.04866f, 91.7132f")),
                            new XElement("DisputeSpawn",
                                new XAttribute("SpawnInfo", "-1093.682f, 2704.136f, 19.06112f, 130.2802f")),
                            new XElement("DisputeSpawn",
                                new XAttribute("SpawnInfo", "204.8248f, 2458.522f, 56.03292f, 97.76958f")),
                            new XElement("DisputeSpawn",
                                new XAttribute("SpawnInfo", "2505.322f, 4099.646f, 38.50404f, 156.1667f")),
                            new XElement("DisputeSpawn",
                                new XAttribute("SpawnInfo", "2695.541f, 4329.229f, 45.85185f, 311.3356f")),
                            new XElement("DisputeSpawn",
                                new XAttribute("SpawnInfo", "1682.396f, 4820.107f, 42.04596f, 356.833f")),
                            new XElement("DisputeSpawn",
                                new XAttribute("SpawnInfo", "1981f, 3063.611f, 47.16719f, 237.7796f")),
                            new XElement("DisputeSpawn",
                                new XAttribute("SpawnInfo", "170.0927f, 6606.251f, 31.84742f, 186.1863f")),
                            new XElement("DisputeSpawn",
                                new XAttribute("SpawnInfo", "156.4661f, 6636.773f, 31.66981f, 220.9348f")),
                             new XElement("DisputeSpawn",
                                new XAttribute("SpawnInfo", "-6.44465f, 6510.951f, 31.52705f, 221.5821f")),
                             new XElement("DisputeSpawn",
                                new XAttribute("SpawnInfo", "-95.86526f, 6411.07f, 31.46377f, 130.5801f")),
                            new XElement("DisputeSpawn",
                                new XAttribute("SpawnInfo", "-199.6506f, 6298.46f, 31.48923f, 220.5398f")),
                            new XElement("DisputeSpawn",
                                new XAttribute("SpawnInfo", "-297.2753f, 6254.263f, 31.47713f, 316.9813f")),
                            new XElement("DisputeSpawn",
                                new XAttribute("SpawnInfo", "-285.5325f, 6137.151f, 31.49971f, 245.8977f")),
                            new XElement("DisputeSpawn",
                                new XAttribute("SpawnInfo", "-321.7679f, 6074.469f, 31.24838f, 133.315f")),
                            new XElement("DisputeSpawn",
                                new XAttribute("SpawnInfo", "-682.641f, 5818.852f, 17.33097f, 306.8151f")),
                            new XElement("DisputeSpawn",
                                new XAttribute("SpawnInfo", "-741.3189f, 5542.875f, 33.60593f, 133.9731f")),
                            new XElement("DisputeSpawn",
                                new XAttribute("SpawnInfo", "-2195.41f, 4266.658f, 48.46972f, 137.1705f")),
                             new XElement("DisputeSpawn",
                                new XAttribute("SpawnInfo", "-2561.456f, 2320.665f, 33.06005f, 6.780008f")),
                            new XElement("DisputeSpawn",
                                new XAttribute("SpawnInfo", "-3142.339f, 1114.147f, 20.70167f, 207.6818f")),
                            new XElement("DisputeSpawn",
                                new XAttribute("SpawnInfo", "1491.646f, 3577.511f, 35.21357f, 33.2772f"))
                            
                        )
                    );
                    // The saved defaults are read back by the same loop below rather than returned
                    // directly.
                    xmlContents.Save(disputeSpawnsPath);

                    Game.LogTrivial("Dispute Spawns file did not exist. Created default file.");
                }

                // Malformed XML throws here and leads to the logged fallback.
                XDocument xmlFile = XDocument.Load(disputeSpawnsPath);
                // Counts only the entries that were added, not every SpawnInfo attribute seen.
                int spawnAmount = 0;
                TupleList<Vector3, float> retSpawns = new TupleList<Vector3, float>();

                // Any element with a SpawnInfo attribute is read, whatever its name, so elements
                // copied from another loader's file would load here too.
                foreach (var x in xmlFile.Descendants().
                    Where(e => e.Attribute("SpawnInfo") != null))
                {
                    // "1936.606f, 3722.331f, 32.87108f, 115.0092f" splits into four fields, and
                    // the last three start with a space.
                    var spawnValues = x.Attribute("SpawnInfo").Value.Split(',');

                    // At least four fields are needed. A fifth or later field is ignored.
                    if (spawnValues.Length >= 4)
                    {
                        float posX, posY, posZ, heading;
                        // The four parses run left to right and && stops at the first failure, so
                        // a single bad field drops the entry and the later fields are never
                        // parsed.
                        if (float.TryParse(spawnValues[0].TrimEnd('f'), NumberStyles.Float, CultureInfo.InvariantCulture, out posX) &&
                            float.TryParse(spawnValues[1].TrimEnd('f'), NumberStyles.Float, CultureInfo.InvariantCulture, out posY) &&
                            float.TryParse(spawnValues[2].TrimEnd('f'), NumberStyles.Float, CultureInfo.InvariantCulture, out posZ) &&
                            float.TryParse(spawnValues[3].TrimEnd('f'), NumberStyles.Float, CultureInfo.InvariantCulture, out heading))
                        {
                            // The example above gives position (1936.606, 3722.331, 32.87108) and
                            // heading 115.0092. The heading is not range-checked, so negative
                            // values or values above 360 are kept as written.
                            retSpawns.Add(new Tuple<Vector3, float>(new Vector3(posX, posY, posZ), heading));

                            spawnAmount++;
                        }
                    }


                }

                // A zero here with an existing file means every entry was skipped and an empty
                // list is returned.
                Game.LogTrivial("** [dLogging]::INFO: Total Public Spawns Found: " + spawnAmount);
                // Returns the parsed list even when it is empty. The fallback is used only after
                // an exception.
                return retSpawns;
            }
            catch (System.Threading.ThreadAbortException)
            {
                //this exception occurs when LSPDFR is being shut down. There is no reason to log it.
            }
            catch (Exception e)
            {
                // The log message gives the relative path, which resolves against the working
                // directory.
                Game.LogTrivial("County Callouts encountered an exception reading '" + disputeSpawnsPath + "'. It was: " + e.ToString());
                // Shown only for the general catch, so a thread abort produces neither this
                // notification nor the log line above.
                Game.DisplayNotification("~r~Error reading DisputeSpawns.xml. Using Legacy Mode. Default values set.");
            }

            // Used only after an exception. A file with no valid entries returns an empty list
            // instead.
            return CommonVariables.LegacyDisputeSpawnsWithHeadings;
        }

        /// <summary>
        /// Returns one (position, heading) tuple per valid entry. Parsing works exactly as in the
        /// dispute loader, and only the path, the default entries, the log text and the fallback
        /// list differ.
        /// </summary>
        public static TupleList<Vector3, float> LoadUnstableSpawnsFromXMLFile()
        {
            // Relative path, resolved against the current working directory like the other
            // loaders.
            string unstableSpawnsPath = @"Plugins/LSPDFR/QualeTix/UnstableSpawns.xml";

            try
            {
                // Defaults are written only when the file is absent, and an existing file is never
                // replaced.
                if (!File.Exists(unstableSpawnsPath))
                {
                    string fileParent = Directory.GetParent(unstableSpawnsPath).FullName;
                    // Creates any missing folder levels so that the Save below can write the file.
                    Directory.CreateDirectory(fileParent);

                    // The last default entry has no space before its heading field. It parses the
                    // same way, because the space after a comma is optional.
                    var xmlContents = new XDocument(
                        new XElement("CountyCallsXML",
                            new XComment(@"Add custom locations for the Unstable Person Callout.

    Each UnstableSpawn is a dynamic location for the callout. You are choosing the suspect's spawn location.
    

    SpawnInfo attributes consist of a vector 3 (x, y, z coords), and a float (heading).

    You can modify or add as many custom locations as you like. If your XML file gets messed up, it will automatically load default values."            ),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "1996.625f, 3777.927f, 32.23282f, 165.5864f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "1963.293f, 3744.698f, 32.34375f, 207.5856f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "1899.698f, 3771.895f, 32.88068f, 212.9448f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "1694.551f, 3774.742f, 34.7309f, 225.9173f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "1436.575f, 3641.682f, 34.92818f, 295.6234f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "983.9484f, 2716.317f, 39.49861f, 137.9424f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "1141.212f, 2642.91f, 38.14374f, 39.42092f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "257.0773f, 2600.245f, 44.82962f, 345.063f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "2015.76f, 4978.493f, 41.29771f, 226.6999f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "2441.239f, 5012.823f, 46.66626f, 263.4352f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "37.23661f, 6658.992f, 31.70476f, 108.1348f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "-176.6381f, 6423.082f, 30.55127f, 61.21261f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "-275.8784f, 6169.385f, 31.50023f, 314.868f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "-409.4355f, 6062.321f, 31.50013f, 212.2105f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "1730.385f, 6416.08f, 35.03723f, 194.2435f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "-835.2969f, 5400.374f, 36.21367f, 8.247257f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "729.7154f, 4192.388f, 40.70541f, 263.2534f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "-85.69384f, 1880.096f, 197.3045f, 231.8488f")),
                             new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "805.9f, 2157.58f, 53.09291f, 331.7275f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "-3185.852f, 1273.541f, 12.62273f, 266.9625f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "2569.661f, 4666.958f, 34.07681f, 53.79459f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "1683.565f, 4689.407f, 43.0655f, 201.6578f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "2567.181f, 4283.722f, 41.97378f, 25.63501f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "1565.831f, 3611.899f, 35.36979f, 7.704333f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "1877.654f, 3920.494f, 33.1271f, 101.7419f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "243.0963f, 3113.123f, 42.48718f, 99.46857f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "91.02007f, 3649.191f, 39.7059f, 113.0094f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "2358.587f, 2540.421f, 47.69603f, 265.5981f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "2001.27f, 3052.292f, 47.21401f, 354.4113f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "-1098.701f, 2710.638f, 19.10787f, 211.0647f")),
                             new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "1534.945f, 2231.951f, 77.69905f, 89.5387f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "-682.8888f, 5785.104f, 17.33097f, 143.1557f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "-756.4531f, 5584.281f, 36.70964f, 82.60803f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "-77.19529f, 6423.39f, 31.49046f, 60.45695f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "-77.16989f, 6535.707f, 31.49081f, 3.940403f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "88.99593f, 6553.287f, 31.67645f, 283.5761f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "170.2743f, 6628.961f, 31.74496f, 188.9225f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "-399.7325f, 6151.398f, 31.47821f, 158.2297f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "-323.4131f, 6090.054f, 31.46222f, 286.5078f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "-596.3021f, 5308.732f, 70.21951f, 238.4748f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "-2197.282f, 4296.156f, 48.52296f, 63.64392f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "-3167.411f, 1062.075f, 20.8429f, 286.4975f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "-212.6907f, 3678.892f, 51.67505f, 289.9024f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "440.2404f, 3574.131f, 33.23856f, 336.1006f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "914.1815f, 3641.746f, 32.48738f, 175.1111f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "1071.307f, 3584.135f, 31.93023f, 9.397788f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "1704.622f, 3279.002f, 41.14739f, 194.9917f")),
                             new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "2334.333f, 3128.028f, 48.18987f, 47.5758f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "2702.32f, 3455.139f, 55.65285f, 151.2264f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "1581.127f, 3906.819f, 31.71155f, 20.68171f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "2109.781f, 4765.189f, 41.17531f, 76.18882f")),
                            new XElement("UnstableSpawn",
                                new XAttribute("SpawnInfo", "2930.118f, 4603.445f, 48.52422f,150.7729f"))
                        )
                    );


                    // Saved first and then loaded below, so these defaults go through the same
                    // parsing as a user's file.
                    xmlContents.Save(unstableSpawnsPath);
                    // Logged only on the branch that created the file.
                    Game.LogTrivial("Unstable Spawns file did not exist. Created default file.");
                }


                // Load throws on malformed XML, which sends control to the general catch and the
                // fallback list.
                XDocument xmlFile = XDocument.Load(unstableSpawnsPath);
                int spawnAmount = 0;
                // A new list is built on each call and filled in document order.
                TupleList<Vector3, float> retSpawns = new TupleList<Vector3, float>();

                // Any element with a SpawnInfo attribute, at any depth and under any name, is
                // read.
                foreach (var x in xmlFile.Descendants().
                    Where(e => e.Attribute("SpawnInfo") != null))
                {
                    // "2930.118f, 4603.445f, 48.52422f,150.7729f" splits into four fields:
                    // "2930.118f", " 4603.445f", " 48.52422f" and "150.7729f".
                    var spawnValues = x.Attribute("SpawnInfo").Value.Split(',');
                    // At least four fields are needed. A fifth or later field is ignored.
                    if (spawnValues.Length >= 4)
                    {
                        float posX, posY, posZ, heading;
                        // After the trailing 'f' is trimmed, the four fields from the example
                        // parse to 2930.118, 4603.445, 48.52422 and 150.7729. If any field fails,
                        // the entry is dropped.
                        if (float.TryParse(spawnValues[0].TrimEnd('f'), NumberStyles.Float, CultureInfo.InvariantCulture, out posX) &&
                            float.TryParse(spawnValues[1].TrimEnd('f'), NumberStyles.Float, CultureInfo.InvariantCulture, out posY) &&
                            float.TryParse(spawnValues[2].TrimEnd('f'), NumberStyles.Float, CultureInfo.InvariantCulture, out posZ) &&
                            float.TryParse(spawnValues[3].TrimEnd('f'), NumberStyles.Float, CultureInfo.InvariantCulture, out heading))
                        {
                            // The position and heading are stored exactly as parsed, with no range
                            // checks.
                            retSpawns.Add(new Tuple<Vector3, float>(new Vector3(posX, posY, posZ), heading));

                            spawnAmount++;
                        }
                    }


                }

                // Logged even when zero, so an existing file with no usable entries shows up only
                // here.
                Game.LogTrivial("** [dLogging]::INFO: Total Unstable Spawns Found: " + spawnAmount);
                // An empty list is returned as it is, and the fallback is not used in that case.
                return retSpawns;
            }
            catch (System.Threading.ThreadAbortException)
            {
                //this exception occurs when LSPDFR is being shut down. There is no reason to log it.
            }
            catch (Exception e)
            {
                // The full exception text goes to the log, so the step that failed can be found
                // there.
                Game.LogTrivial("County Callouts encountered an exception reading '" + unstableSpawnsPath + "'. It was: " + e.ToString());
                // The red notification tells the player that the built-in list is in use.
                Game.DisplayNotification("~r~Error reading UnstableSpawns.xml. Using Legacy Mode. Default values set.");
            }

            // Reached only after the general catch. A thread abort is raised again at the end of
            // its catch block, so this line does not run on that path.
            return CommonVariables.LegacyUnstableSpawnsWithHeadings;
        }

        /// <summary>
        /// Returns one (position, heading) tuple per valid entry, using the same four-field format
        /// and parsing as the dispute and unstable loaders. Only the path, the default entries, the
        /// log text and the fallback list differ.
        /// </summary>
        public static TupleList<Vector3, float> LoadLabSpawnsFromXMLFile()
        {
            // Relative path, resolved against the current working directory like the other three.
            string labSpawns = @"Plugins/LSPDFR/QualeTix/LabSpawns.xml";

            try
            {
                // An existing file is never overwritten. Only a missing one is replaced with the
                // defaults below.
                if (!File.Exists(labSpawns))
                {
                    string fileParent = Directory.GetParent(labSpawns).FullName;
                    // Creates every missing folder level before the file is written.
                    Directory.CreateDirectory(fileParent);

                    // Some default values, such as "6400f", have no decimal point.
                    // NumberStyles.Float parses them as whole numbers, so 6400f becomes 6400.
                    var xmlContents = new XDocument(
                        new XElement("CountyCallsXML",
                            new XComment(@"Add custom locations for the Meth Lab Explosion Callout.

    Each LabSpawn is a dynamic location for the callout. You are choosing the general area of the explosion.
    [TIP]:
         Do not make this spawn point right on a building but close to one for the 'lab' location.


    SpawnInfo attributes consist of a vector 3 (x, y, z coords), and a float (heading).

    You can modify or add as many custom locations as you like. If your XML file gets messed up, it will automatically load default values."            ),
                            new XElement("LabSpawn",
                                new XAttribute("SpawnInfo", "2420.1f, 4024.8f, 36.8f, 64.38356f")),
                            new XElement("LabSpawn",
                                new XAttribute("SpawnInfo", "-271.71f, 6400f, 31.3f, 265.1725f")),
                            new XElement("LabSpawn",
                                new XAttribute("SpawnInfo", "563.88f, 2598.59f, 43.47f, 187.7457f")),
                            new XElement("LabSpawn",
                                new XAttribute("SpawnInfo", "507.2428f, 3100.181f, 41.30787f, 128.537f")),
                            new XElement("LabSpawn",
                                new XAttribute("SpawnInfo", "1429.724f, 4377.493f, 44.59928f, 40.85049f")),
                            new XElement("LabSpawn",
                                new XAttribute("SpawnInfo", "32.77903f, 3667.141f, 40.36251f, 241.2565f")),
                            new XElement("LabSpawn",
                                new XAttribute("SpawnInfo", "2726.989f, 4284.777f, 48.45967f, 96.20559f")),
                            new XElement("LabSpawn",
                                new XAttribute("SpawnInfo", "-487.3215f, 6273.594f, 13.3244f, 84.18851f")),
                            new XElement("LabSpawn",
                                new XAttribute("SpawnInfo", "439.2166f, 6502.823f, 28.79928f, 9.683272f")),
                            new XElement("LabSpawn",
                                new XAttribute("SpawnInfo", "-2186.919f, 4249.994f, 48.93996f, 36.38604f")),
                            new XElement("LabSpawn",
                                new XAttribute("SpawnInfo", "2166.204f, 3379.989f, 46.43454f, 236.4701f")),
                            new XElement("LabSpawn",
                                new XAttribute("SpawnInfo", "1394.29f, 3599.531f, 35.01389f, 199.479f")),
                            new XElement("LabSpawn",
                                new XAttribute("SpawnInfo", "2222.044f, 5612.535f, 55.02023f, 80.41637f")),
                            new XElement("LabSpawn",
                                new XAttribute("SpawnInfo", "3311.525f, 5175.277f, 19.61456f, 12.01061f")),
                            new XElement("LabSpawn",
                                new XAttribute("SpawnInfo", "51.73426f, 2788.732f, 57.8783f, 323.6271f"))

                        )
                    );
                    // Saved and then loaded below, so the defaults go through the same parsing
                    // path as user edits.
                    xmlContents.Save(labSpawns);

                    Game.LogTrivial("Lab Spawns file did not exist. Created default file.");
                }

                // Load throws on malformed XML or an unreadable file, which leads to the fallback
                // list.
                XDocument xmlFile = XDocument.Load(labSpawns);

                // Counts only the entries that were added, matching the number of tuples returned.
                int spawnAmount = 0;
                TupleList<Vector3, float> retSpawns = new TupleList<Vector3, float>();

                // Elements are selected by the SpawnInfo attribute alone, so the element name and
                // nesting depth do not matter.
                foreach (var x in xmlFile.Descendants().
                    Where(e => e.Attribute("SpawnInfo") != null))
                {
                    // "-271.71f, 6400f, 31.3f, 265.1725f" splits into four fields, and each one
                    // after the first starts with a space.
                    var spawnValues = x.Attribute("SpawnInfo").Value.Split(',');
                    // At least four fields are needed. Extra fields are ignored.
                    if (spawnValues.Length >= 4)
                    {
                        float posX, posY, posZ, heading;
                        // For the example above, trimming and invariant parsing give -271.71,
                        // 6400, 31.3 and 265.1725. A negative sign is accepted by
                        // NumberStyles.Float.
                        if (float.TryParse(spawnValues[0].TrimEnd('f'), NumberStyles.Float, CultureInfo.InvariantCulture, out posX) &&
                            float.TryParse(spawnValues[1].TrimEnd('f'), NumberStyles.Float, CultureInfo.InvariantCulture, out posY) &&
                            float.TryParse(spawnValues[2].TrimEnd('f'), NumberStyles.Float, CultureInfo.InvariantCulture, out posZ) &&
                            float.TryParse(spawnValues[3].TrimEnd('f'), NumberStyles.Float, CultureInfo.InvariantCulture, out heading))
                        {
                            // Adds position (-271.71, 6400, 31.3) with heading 265.1725. No range
                            // or duplicate checks are made.
                            retSpawns.Add(new Tuple<Vector3, float>(new Vector3(posX, posY, posZ), heading));

                            // Kept in step with Add, so the logged count equals the list's length.
                            spawnAmount++;
                        }
                    }


                }

                // A zero means the file loaded but no entry parsed, and the returned list is
                // empty.
                Game.LogTrivial("** [dLogging]::INFO: Total Lab Spawns Found: " + spawnAmount);
                // Returned from inside the try block, so the fallback below is reached only
                // through a catch.
                return retSpawns;
            }
            catch (System.Threading.ThreadAbortException)
            {
                //this exception occurs when LSPDFR is being shut down. There is no reason to log it.
            }
            catch (Exception e)
            {
                // The full exception text and the relative path are written to the log.
                Game.LogTrivial("County Callouts encountered an exception reading '" + labSpawns + "'. It was: " + e.ToString());
                // The red notification tells the player that the built-in locations will be used.
                Game.DisplayNotification("~r~Error reading LabSpawns.xml. Using Legacy Mode. Default values set.");
            }

            // The fallback comes from CommonVariables, not from any file, and is used only after
            // an exception.
            return CommonVariables.LegacyMethLabLocations;
        }
    }
}
