/*
 * Static state shared by whatever code uses this library: one random generator, the running and
 * last callout, fixed slots for six suspect and six backup peds with their blips, vehicle model
 * pools, and traffic-stop points with headings. Every field is public and static, so all callers
 * read and write the same values. A slot that has been set keeps its value until it is reassigned.
 */
using System;
using Rage;

namespace torsaNex.SystemLibrary
{
    public static class SharedVars
    {
        /// <summary>
        /// Next(n) returns 0 to n-1, so Next(NormalCarsToSelectFrom.Length) can index any of that
        /// array's 14 models.
        /// </summary>
        public static Random rnd = new Random();

        public enum dlCallouts
        {
            NONE,
            CCAnimalHit,
            CCStolenSheriffUnit,
            DeputyCheck,
            CCDomestic,
            CCMethLab,
            IllegalOffRoad,
            CCDispute,
            CCUnstable
        }

        /// <summary>
        /// Both start as NONE, which is the enum's zero value.
        /// </summary>
        public static dlCallouts CurrentdlCalloutRunning = dlCallouts.NONE;
        public static dlCallouts LastCalloutRunning = dlCallouts.NONE;

        // Callout peds and blips
        public static Ped dlSuspect1, dlSuspect2, dlSuspect3, dlSuspect4, dlSuspect5, dlSuspect6;
        public static Ped dlBackup1, dlBackup2, dlBackup3, dlBackup4, dlBackup5, dlBackup6;
        public static Blip dlBlip_Sus1, dlBlip_Sus2, dlBlip_Sus3, dlBlip_Sus4, dlBlip_Sus5, dlBlip_Sus6;
        public static Blip dlBlip_LEO1, dlBlip_LEO2, dlBlip_LEO3, dlBlip_LEO4, dlBlip_LEO5, dlBlip_LEO6;

        public enum CarTypes
        {
            Normal,
            Fast,
            Heavy,
            NormFast
        }

        /// <summary>
        /// Model names are written as strings. The pools hold 14 normal, 12 fast and 7 heavy
        /// models.
        /// </summary>
        public static Model[] NormalCarsToSelectFrom = new Model[] { "ASEA", "PRIMO", "EMPEROR", "INTRUDER", "WASHINGTON", "STANIER", "PREMIER", "ASTEROPE", "FUGITIVE", "TAILGATER", "BISON", "RANCHERXL", "DILETTANTE", "WARRENER" };
        public static Model[] FastCarsToSelectFrom = new Model[] { "ADDER", "ZENTORNO", "CHEETAH", "INFERNUS", "MASSACRO", "CARBONIZZARE", "COQUETTE", "RAPIDGT", "FELTZER2", "NINEF", "SULTAN", "BUFFALO" };
        public static Model[] HeavyCarsToSelectFrom = new Model[] { "MULE", "BENSON", "POUNDER", "PACKER", "PHANTOM", "BIFF", "TIPTRUCK" };
        /// <summary>
        /// This is a mixed pool of 23 models that overlaps the others; for example, ASEA and
        /// ZENTORNO also appear in the normal and fast lists.
        /// </summary>
        public static Model[] GroundVehiclesToSelectFrom = new Model[] { "DUKES", "BALLER", "BISON", "BJXL", "CAVALCADE", "CHEETAH", "ASEA", "FELON", "ZENTORNO", "WARRENER", "INTRUDER", "RANCHERXL", "REBEL", "EMPEROR", "SULTAN", "DOMINATOR", "PRAIRIE", "WASHINGTON", "VIRGO", "PRIMO", "SENTINEL", "GAUNTLET", "BUFFALO" };

        // Blaine County road points where a deputy may have a traffic stop
        public static TupleList<Vector3, float> TrafficStopSpawnPointsWithHeadings = new TupleList<Vector3, float>
        {
            { new Vector3(1625.6f, 3564.9f, 35.2f), 300.2f },
            { new Vector3(1748.9f, 3296.3f, 41.1f), 195.4f },
            { new Vector3(2140.4f, 3878.2f, 33.5f), 300.1f },
            { new Vector3(1990.7f, 3063.6f, 46.9f), 238.0f },
            { new Vector3(1230.1f, 3540.2f, 34.9f), 270.6f },
            { new Vector3(1690.2f, 4813.4f, 41.9f), 190.3f },
            { new Vector3(1173.4f, 2696.8f, 37.9f), 90.5f },
            { new Vector3(-248.6f, 6227.9f, 31.3f), 45.2f }
        };

        /// <summary>
        /// Off until a caller sets it, and as a static field it keeps its value between callouts.
        /// </summary>
        public static bool AddSpawnsEnabled = false;
    }
}
