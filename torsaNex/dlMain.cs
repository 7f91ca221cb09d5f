/*
 * Runs the gameplay side of a callout plugin from static state shared by several loops. Initialise
 * builds the question menu and the end-call bar, then starts three fibers. mainLoop throttles how
 * often each callout may run, recovers from a crashed indoor call, gives nearby peds an attitude,
 * lets the player pick a callout suspect or witness to talk to, and plays the chosen question and
 * answer. PedBehavior makes backup officers follow the player and lets the shout key stop, scatter
 * or provoke callout peds. QuickTimer counts down the per-ped face and shout cooldowns that
 * PedBehavior sets and reads. The menu handlers only raise static flags, and mainLoop acts on them
 * on a later pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

using Rage;
using Rage.Native;
using LSPD_First_Response.Mod.API;
using RAGENativeUI.Elements;
using RAGENativeUI;

using torsaNex.SystemLibrary;
using static torsaNex.SystemLibrary.SharedFuncs;

namespace torsaNex
{
    /// <summary>
    /// The base class which handles core methods.
    /// </summary>
    public class dlSystem
    {
        // Public static variables declarations

        public static int AnimalHitChance = 3;
        /// <summary>
        /// Each Chance value caps how many times in a row mainLoop accepts the callout with the
        /// matching name. For example, with DomesticChance = 3, starts one to three push
        /// Domestic_TimesCalled from 0 up to 3. On the fourth start, 3 &lt; 3 is false, so the
        /// counter goes back to 0 and another callout is requested. ChaseCallout is checked against
        /// StolenSheriffChance.
        /// </summary>
        public static int StolenSheriffChance = 2;
        public static int DeputyCheckChance = 3;
        public static int DomesticChance = 3;
        public static int MethLabChance = 2;
        public static int OffroadingChance = 2;
        public static int PublicDisputeChance = 2;
        public static int UnstableChance = 2;

        /// <summary>
        /// These three question flags are raised by OnItemSelect and read inside mainLoop's per-ped
        /// loop. There the dialogue is played and the flag is lowered again, so each menu choice
        /// plays exactly once.
        /// </summary>
        private static bool OkayToAskWhatsGoingOn = false;
        private static bool OkayToAskWhyHere = false;
        private static bool OkayToAskNeedHelp = false;
        /// <summary>
        /// Raised by the Visual Inspection menu item and cleared by mainLoop after it has shown the
        /// inspection result.
        /// </summary>
        private static bool IsCheckingForVisualInspection = false;
        /// <summary>
        /// While true, mainLoop shows no talk prompt and starts no new interaction. It is set
        /// during a visual inspection and during the crash-recovery prompt, and cleared when each
        /// of them ends.
        /// </summary>
        public static bool BlockHelpMessages = false;

        /// <summary>
        /// Starts of each callout name accepted in a row. mainLoop adds one on each accepted start
        /// and resets the counter to 0 when it forces a reselection.
        /// </summary>
        private static int AnimalHit_TimesCalled = 0;
        private static int ChaseCallout_TimesCalled = 0;
        private static int DeputyCheck_TimesCalled = 0;
        private static int Domestic_TimesCalled = 0;
        private static int MethLab_TimesCalled = 0;
        private static int Offroading_TimesCalled = 0;
        private static int PublicDispute_TimesCalled = 0;
        private static int Unstable_TimesCalled = 0;

        /// <summary>
        /// In this file it is set to true only when an AnimalHit start is accepted.
        /// </summary>
        public static bool IsRunningCallout = false;

        // SendErrorMsg's types
        public enum dlErrorTypes { ForceClosed = 1, General = 2, Entities = 3, Location = 4 }

        /// <summary>
        /// Follow speeds for backup officers in PedBehavior. 1.7 mph is about 0.76 m/s, a walk,
        /// used from 4 to 15 m away. 6.5 mph is about 2.9 m/s, a run, used from 20 to 250 m away.
        /// </summary>
        private static float WalkSpeed = MathHelper.ConvertMilesPerHourToMetersPerSecond(1.7f);
        private static float RunSpeed = MathHelper.ConvertMilesPerHourToMetersPerSecond(6.5f);
        /// <summary>
        /// Scratch array that PedBehavior overwrites with each dead callout ped's blips before
        /// deleting them.
        /// </summary>
        private static Blip[] blips;

        /// <summary>
        /// The ped the player last picked with the talk key in mainLoop. The answer properties, the
        /// visual result and the menu handlers all dereference it, so they are only meaningful
        /// after such a pick.
        /// </summary>
        private static Ped interactPed;

        /// <summary>
        /// DidCallCrash, WasInside and LastEntryLocation drive the crash-recovery prompt in
        /// mainLoop. That block also clears the two flags once the player is moved back or gets
        /// into a vehicle.
        /// </summary>
        public static bool DidCallCrash = false;
        public static bool WasInside = false;
        /// <summary>
        /// When set while one of this plugin's callouts is running, mainLoop runs the throttling
        /// check once and clears the flag straight away.
        /// </summary>
        public static bool PreppingCall = false;
        /// <summary>
        /// While true, mainLoop shows a loading help text on every pass.
        /// </summary>
        public static bool IsLoadingInterior = false;
        /// <summary>
        /// True from the talk-key pick until a menu item is chosen or the menu closes. It blocks
        /// picking a second ped and keeps the menu reopening in mainLoop.
        /// </summary>
        public static bool IsCurrentlyInteracting = false;

        public static Vector3 LastEntryLocation;

        /// <summary>
        /// Injury text for VisualResult. Rows 0 to 2 are chosen by the ped's visual injury type
        /// (eye, scratch, nose). Row 3 is used for AnimalHit callouts whatever the ped's injury,
        /// and it can itself give "No visible injuries.".
        /// </summary>
        private static List<List<string>> VisualInjury = new List<List<string>>
        {
            // Black eye
            new List<string>
            {
                "Slight black eye",
                "Fresh black eye/Swollen eye",
                "Both black eyes"
            },

            // Scratch
            new List<string>
            {
                "Scratch marks down the neck",
                "Bleeding scratch on side of face",
                "Possible self-inflicted scratches"
            },

            // Nose
            new List<string>
            {
                "Dried blood in nostrils",
                "Nose is starting to drip blood",
                "Nose looks crooked/Slight bleeding"
            },

            // Other
            new List<string>
            {
                "Couple light scratches on face",
                "Cut above the right eye/Slight bleeding",
                "No visible injuries."
            }
        };

        /// <summary>
        /// Answers to "need help". Rows 0 to 2 follow the ped's attitude (STATEMENT, SUSPICIOUS,
        /// HONEST) and row 3 is used for AnimalHit callouts. The rows hold 6, 6, 5 and 5 lines,
        /// which is why each pick uses the row's own Count.
        /// </summary>
        private static List<List<string>> AnswersNeedHelp = new List<List<string>>
        {
            // Statement
            new List<string>
            {
                "No, no I'm fine. I'm alright.",
                "Just need to calm down. I'll be okay.",
                "Maybe... not really sure.",
                "I don't want to be annoying...",
                "Yes please! I don't feel good!",
                "I can probably make it to the ER..."
            },

            // Might be lying
            new List<string>
            {
                "No. Insurance wouldn't cover it anyways.",
                "I should be just fine.",
                "My chest is hurting...",
                "Yeah... actually I don't feel right.",
                "*cough* Nah, I'll keep going on.",
                "Would it do any good?"
            },

            // Honest
            new List<string>
            {
                "NO. Just get lost already!",
                "Hell no. Don't want nothin from ya's.",
                "I'd rather die here you clown.",
                "You're gonna be the one needin help!",
                "I don't need anything from anyone."
            },

            // Traffic
            new List<string>
            {
                "My arm is hurting pretty bad actually.",
                "No, I should be fine.",
                "Bit of a headache but it's not that bad.",
                "Wh... well... what?",
                "*no response*"
            }
        };

        /// <summary>
        /// Answers to "why are you here". Rows 0 to 2 follow attitude, row 3 is used for AnimalHit
        /// and row 4, with eight lines, for Domestic. Both callout rows are chosen before attitude
        /// is looked at.
        /// </summary>
        private static List<List<string>> AnswersWhyHere = new List<List<string>>
        {
            // Statement
            new List<string>
            {
                "This is my property. I have proof if needed.",
                "I'm just here for a friend. No trouble.",
                "My buddy owns it, I'm just hanging out here.",
                "I'm not starting problems. How can I assist?",
                "Just passing through sir.",
                "I was just visiting real quick. Sorry."
            },

            // Might be lying
            new List<string>
            {
                "I don't know dude. Why? Does it matter?",
                "Just needed a place to get away is all.",
                "I plead the 5th. So there's that.",
                "Wait... This isn't the 24/7?",
                "Crap. I just realized I'm lost.",
                "I'm chill man. Just tryin to vibe honestly."
            },

            // Honest
            new List<string>
            {
                "It's my damn property! So get out of here!",
                "I don't know, don't care. Get out of my face.",
                "Just got out of county for smacking a cop. Keep pushin me.",
                "Do we have a problem?",
                "Because.",
                "*flips the bird*"
            },

            // Traffic
            new List<string>
            {
                "I was driving to work. Now I'll be late.",
                "Driving down the damn road. What kind of question is that?",
                "Trying to head back home.",
                "Just cruising! Now look!",
                "Just got back from the store man.",
                "*mumbles*"
            },

            // Domestic
            new List<string>
            {
                "This is my house. I have a right to be here.",
                "I was just stopping by for a bit.",
                "Doing some business man. Why does it matter?",
                "I live here. It's on my license.",
                "This is private property. So maybe move along.",
                "Trying to play some Xbox dude.",
                "I'm getting them back. One way or another...",
                "Is this even my house??"
            }
        };

        /// <summary>
        /// "What's going on" answers used during a CCDispute callout. The rows are indexed by
        /// attitude in the same order as the other tables.
        /// </summary>
        private static List<List<string>> AnswersGoingOn_Dispute = new List<List<string>>
        {
            // Statement
            new List<string>
            {
                "*Crying* I was just expressing my political views!",
                "I'm just trying to get to the store man.",
                "That person is absolutely crazy!",
                "They stole my purse! I seen it!",
                "I was just attacked!",
                "I tried to defend myself..."
            },

            // Might be lying
            new List<string>
            {
                "Nothing, no problems Deputy.",
                "I don't want to go to jail. I'm good man.",
                "What exactly did I do wrong?",
                "There's no need for cops man...",
                "They shorted me a gram man!",
                "I will not let something say that about my mother!"
            },

            // Honest
            new List<string>
            {
                "I'll kill them all! I mean it!",
                "I'm not finished, let me get a hold of them!",
                "Am I being arrested? You want some too?",
                "I'll punch that jerk right now!",
                "Get away from me or else.",
                "I'm not scared of you punk."
            }
        };

        /// <summary>
        /// "What's going on" answers used during a CCDomestic callout, with rows by attitude.
        /// </summary>
        private static List<List<string>> AnswersGoingOn_Domestic = new List<List<string>>
        {
            // Statement
            new List<string>
            {
                "Nothing, just watching a game and got excited.",
                "Were we that loud? Just having a debate is all.",
                "Didn't hear anything. Sure you got the right place?",
                "I got a Yahtzee dude! Who wouldn't yell?",
                "I found some pics on there phone...",
                "I just can't tolerate the laziness!"
            },

            // Might be lying
            new List<string>
            {
                "They owe me some cash is all. Just need paid.",
                "I don't even know what started all this...",
                "I don't feel safe here anymore.",
                "I'm done getting beat on. Help me please.",
                "They said they would hurt me...",
                "I honestly don't know why you're here."
            },

            // Honest
            new List<string>
            {
                "That coward sucker punched me inside!",
                "They were beating on me right when you pulled up!",
                "I didn't start it but I finished it!",
                "There's a gun in the house. Be careful.",
                "I'm sick of the attitude! They need beat down!",
                "The guy you want just left..."
            }
        };

        /// <summary>
        /// "What's going on" answers used during a CCAnimalHit callout, with three lines per
        /// attitude row.
        /// </summary>
        private static List<List<string>> AnswersGoingOn_AnimalHit = new List<List<string>>
        {
            // Statement
            new List<string>
            {
                "This thing just jumped right out in front of me!",
                "My car is trashed! I don't know what to do.",
                "I nearly crashed off the road! This thing hit me hard."
            },

            // Might be lying
            new List<string>
            {
                "This damn animal just smashed my vehicle to hell!",
                "I hope the insurance company will cover this.",
                "Nothing I could do. Tried locking up the brakes."
            },

            // Honest
            new List<string>
            {
                "Oh and here we go, Sheriff Johnny to save the day.",
                "This is gonna be expensive to fix! I'm so damn mad!",
                "This is some bull shit! Or deer shit? Hog? I don't know."
            }
        };
         
        /// <summary>
        /// "What's going on" answers for any callout without its own table, and also when no plugin
        /// callout is running.
        /// </summary>
        private static List<List<string>> AnswersGoingOn = new List<List<string>>
        {
            // Statement
            new List<string>
            {
                "I yelled at my cousin for not returnin' my power drill man.",
                "Sorry Deputy, just got a little carried away is all.",
                "Not sure why you were called. I'm just fine.",
                "Just thinkin about life...",
                "Trying to find this address.",
                "I got a little turned around here man."
            },

            // Might be lying
            new List<string>
            {
                "Not really. This is private property.",
                "Am I being arrested or what?",
                "I think the house you want is down the road...",
                "Tryin to make it to... *stares*",
                "Have you seen this music video yet?!",
                "Are you actually a real cop?"
            },

            // Honest
            new List<string>
            {
                "*stares*",
                "Why don't you go deal with some real crime?",
                "Get too close and you'll find out buddy.",
                "I think I can do whatever I want.",
                "Can you believe the damn election results?!",
                "Don't worry about it."
            }
        };

        /// <summary>
        /// Answers for drunk peds. AnswerWhatsGoingOn checks for drunkenness first, so these
        /// replace every callout-specific table.
        /// </summary>
        private static List<List<string>> AnswersDrunk = new List<List<string>>
        {
            // Statement
            new List<string>
            {
                "Ohh... erm... I was... well see. I'm just standing.",
                "*coughs* Just... getting air... Yeah.",
                "I donts feel good man... Thats its."
            },

            // Might be lying
            new List<string>
            {
                "Justa, beins... well... yup...",
                "*stares blankly*",
                "The guy came... ands... hes... gone now but..."
            },

            // Honest
            new List<string>
            {
                "Screw ya! Aints no laws... gonna stops heres...",
                "Piss off pig! I'm just drinkin!",
                "Oh no, the sheriffs here boys! I ain't done nothin!"
            }
        };

        /// <summary>
        /// Question lines the player says. Rows are indexed by the int value of
        /// SharedEnums.PedQuestions, so the row order has to match that enum's values.
        /// </summary>
        private static List<List<string>> Questions = new List<List<string>>
        {
            // What's going on?
            new List<string>
            {
                "What is going on here?",
                "Howdy, mind telling me what's happening?",
                "Why don't you explain this all to me?"
            },

            // Why are you here?
            new List<string>
            {
                "So why are you here right now?",
                "Is this your property? Why are you here?",
                "What brings you here?"
            },

            // Need help?
            new List<string>
            {
                "Do you need any medical assistance?",
                "Are you hurt or injured?",
                "Are you feeling alright? Do you need help?"
            }
        };

        /// <summary>
        /// Cache for AnswerNeedHelp. Null means no line has been picked yet. mainLoop sets it back
        /// to null when a new interaction ped is found and after each "need help" exchange.
        /// </summary>
        private static string _AnswerNeedHelp;
        /// <summary>
        /// Picks a line only on the first read after the cache is cleared. Later reads return the
        /// same string, so the same answer comes back until mainLoop resets the field.
        /// </summary>
        public static string AnswerNeedHelp
        {
            get
            {
                if (_AnswerNeedHelp == null)
                {
                    // The callout is checked before the ped's attitude, so in an AnimalHit call
                    // the attitude has no effect on this answer.
                    if (SharedVars.CurrentdlCalloutRunning == SharedVars.dlCallouts.CCAnimalHit)
                    {
                        _AnswerNeedHelp = AnswersNeedHelp[3][SharedVars.rnd.Next(AnswersNeedHelp[3].Count)];
                    }
                    else if (interactPed.GetAttitude() == (int)SharedEnums.Attitude.STATEMENT)
                    {
                        _AnswerNeedHelp = AnswersNeedHelp[0][SharedVars.rnd.Next(AnswersNeedHelp[0].Count)];
                    }
                    else if (interactPed.GetAttitude() == (int)SharedEnums.Attitude.SUSPICIOUS)
                    {
                        _AnswerNeedHelp = AnswersNeedHelp[1][SharedVars.rnd.Next(AnswersNeedHelp[1].Count)];
                    }
                    else if (interactPed.GetAttitude() == (int)SharedEnums.Attitude.HONEST)
                    {
                        _AnswerNeedHelp = AnswersNeedHelp[2][SharedVars.rnd.Next(AnswersNeedHelp[2].Count)];
                    }
                    else
                    {
                        // We shouldn't ever hit this but is here as a failsafe
                        _AnswerNeedHelp = AnswersNeedHelp[0][SharedVars.rnd.Next(AnswersNeedHelp[0].Count)];
                    }
                }

                return _AnswerNeedHelp;
            }
        }

        private static string _AnswerWhyHere;
        /// <summary>
        /// Same lazy pick as AnswerNeedHelp. AnimalHit and Domestic callouts take their own rows
        /// first, and attitude only decides for the other callouts.
        /// </summary>
        public static string AnswerWhyHere
        {
            get
            {
                if (_AnswerWhyHere == null)
                {
                    if (SharedVars.CurrentdlCalloutRunning == SharedVars.dlCallouts.CCAnimalHit)
                    {
                        _AnswerWhyHere = AnswersWhyHere[3][SharedVars.rnd.Next(AnswersWhyHere[3].Count)];
                    }
                    else if (SharedVars.CurrentdlCalloutRunning == SharedVars.dlCallouts.CCDomestic)
                    {
                        _AnswerWhyHere = AnswersWhyHere[4][SharedVars.rnd.Next(AnswersWhyHere[4].Count)];
                    }
                    else if (interactPed.GetAttitude() == (int)SharedEnums.Attitude.STATEMENT)
                    {
                        _AnswerWhyHere = AnswersWhyHere[0][SharedVars.rnd.Next(AnswersWhyHere[0].Count)];
                    }
                    else if (interactPed.GetAttitude() == (int)SharedEnums.Attitude.SUSPICIOUS)
                    {
                        _AnswerWhyHere = AnswersWhyHere[1][SharedVars.rnd.Next(AnswersWhyHere[1].Count)];
                    }
                    else if (interactPed.GetAttitude() == (int)SharedEnums.Attitude.HONEST)
                    {
                        _AnswerWhyHere = AnswersWhyHere[2][SharedVars.rnd.Next(AnswersWhyHere[2].Count)];
                    }
                    else
                    {
                        // We shouldn't ever hit this but is here as a failsafe
                        _AnswerWhyHere = AnswersWhyHere[0][SharedVars.rnd.Next(AnswersWhyHere[0].Count)];
                    }
                }

                return _AnswerWhyHere;
            }
        }

        private static string _AnswerWhatsGoingOn;
        /// <summary>
        /// The answer is chosen in two steps. A drunk ped gets a line from AnswersDrunk chosen by
        /// attitude. Otherwise attitude gives the row index (0, 1 or 2) and the running callout
        /// gives the table. For example, a SUSPICIOUS ped in a Domestic call gets a random line
        /// from AnswersGoingOn_Domestic[1].
        /// </summary>
        public static string AnswerWhatsGoingOn
        {
            get
            {
                if (_AnswerWhatsGoingOn == null)
                {
                    // Drunkenness is checked before the callout type, so a drunk ped in an
                    // AnimalHit or Domestic call still answers from AnswersDrunk.
                    if (interactPed.IsPedDrunk())
                    {
                        if (interactPed.GetAttitude() == (int)SharedEnums.Attitude.STATEMENT)
                        {
                            _AnswerWhatsGoingOn = AnswersDrunk[0][SharedVars.rnd.Next(AnswersDrunk[0].Count)];
                        }
                        else if (interactPed.GetAttitude() == (int)SharedEnums.Attitude.SUSPICIOUS)
                        {
                            _AnswerWhatsGoingOn = AnswersDrunk[1][SharedVars.rnd.Next(AnswersDrunk[1].Count)];
                        }
                        else if (interactPed.GetAttitude() == (int)SharedEnums.Attitude.HONEST)
                        {
                            _AnswerWhatsGoingOn = AnswersDrunk[2][SharedVars.rnd.Next(AnswersDrunk[2].Count)];
                        }
                        else
                        {
                            _AnswerWhatsGoingOn = AnswersDrunk[0][SharedVars.rnd.Next(AnswersDrunk[0].Count)];
                        }

                        // Returning here skips the callout tables below. The cached drunk line is
                        // what later reads get.
                        return _AnswerWhatsGoingOn;
                    }

                    // Attitude picks the row here. Inside each branch the same four-way callout
                    // check picks the table, with AnswersGoingOn as the catch-all.
                    if (interactPed.GetAttitude() == (int)SharedEnums.Attitude.STATEMENT)
                    {
                        if (SharedVars.CurrentdlCalloutRunning == SharedVars.dlCallouts.CCAnimalHit)
                        {
                            _AnswerWhatsGoingOn = AnswersGoingOn_AnimalHit[0][SharedVars.rnd.Next(AnswersGoingOn_AnimalHit[0].Count)];
                        }
                        else if (SharedVars.CurrentdlCalloutRunning == SharedVars.dlCallouts.CCDomestic)
                        {
                            _AnswerWhatsGoingOn = AnswersGoingOn_Domestic[0][SharedVars.rnd.Next(AnswersGoingOn_Domestic[0].Count)];
                        }
                        else if (SharedVars.CurrentdlCalloutRunning == SharedVars.dlCallouts.CCDispute)
                        {
                            _AnswerWhatsGoingOn = AnswersGoingOn_Dispute[0][SharedVars.rnd.Next(AnswersGoingOn_Dispute[0].Count)];
                        }
                        else
                        {
                            _AnswerWhatsGoingOn = AnswersGoingOn[0][SharedVars.rnd.Next(AnswersGoingOn[0].Count)];
                        }
                    }
                    else if (interactPed.GetAttitude() == (int)SharedEnums.Attitude.SUSPICIOUS)
                    {
                        if (SharedVars.CurrentdlCalloutRunning == SharedVars.dlCallouts.CCAnimalHit)
                        {
                            _AnswerWhatsGoingOn = AnswersGoingOn_AnimalHit[1][SharedVars.rnd.Next(AnswersGoingOn_AnimalHit[1].Count)];
                        }
                        else if (SharedVars.CurrentdlCalloutRunning == SharedVars.dlCallouts.CCDomestic)
                        {
                            _AnswerWhatsGoingOn = AnswersGoingOn_Domestic[1][SharedVars.rnd.Next(AnswersGoingOn_Domestic[1].Count)];
                        }
                        else if (SharedVars.CurrentdlCalloutRunning == SharedVars.dlCallouts.CCDispute)
                        {
                            _AnswerWhatsGoingOn = AnswersGoingOn_Dispute[1][SharedVars.rnd.Next(AnswersGoingOn_Dispute[1].Count)];
                        }
                        else
                        {
                            _AnswerWhatsGoingOn = AnswersGoingOn[1][SharedVars.rnd.Next(AnswersGoingOn[1].Count)];
                        }
                    }
                    else if (interactPed.GetAttitude() == (int)SharedEnums.Attitude.HONEST)
                    {
                        if (SharedVars.CurrentdlCalloutRunning == SharedVars.dlCallouts.CCAnimalHit)
                        {
                            _AnswerWhatsGoingOn = AnswersGoingOn_AnimalHit[2][SharedVars.rnd.Next(AnswersGoingOn_AnimalHit[2].Count)];
                        }
                        else if (SharedVars.CurrentdlCalloutRunning == SharedVars.dlCallouts.CCDomestic)
                        {
                            _AnswerWhatsGoingOn = AnswersGoingOn_Domestic[2][SharedVars.rnd.Next(AnswersGoingOn_Domestic[2].Count)];
                        }
                        else if (SharedVars.CurrentdlCalloutRunning == SharedVars.dlCallouts.CCDispute)
                        {
                            _AnswerWhatsGoingOn = AnswersGoingOn_Dispute[2][SharedVars.rnd.Next(AnswersGoingOn_Dispute[2].Count)];
                        }
                        else
                        {
                            _AnswerWhatsGoingOn = AnswersGoingOn[2][SharedVars.rnd.Next(AnswersGoingOn[2].Count)];
                        }
                    }
                    else
                    {
                        // We shouldn't ever hit this but is here as a failsafe
                        if (SharedVars.CurrentdlCalloutRunning == SharedVars.dlCallouts.CCAnimalHit)
                        {
                            _AnswerWhatsGoingOn = AnswersGoingOn_AnimalHit[0][SharedVars.rnd.Next(AnswersGoingOn_AnimalHit[0].Count)];
                        }
                        else if (SharedVars.CurrentdlCalloutRunning == SharedVars.dlCallouts.CCDomestic)
                        {
                            _AnswerWhatsGoingOn = AnswersGoingOn_Domestic[0][SharedVars.rnd.Next(AnswersGoingOn_Domestic[0].Count)];
                        }
                        else if (SharedVars.CurrentdlCalloutRunning == SharedVars.dlCallouts.CCDispute)
                        {
                            _AnswerWhatsGoingOn = AnswersGoingOn_Dispute[0][SharedVars.rnd.Next(AnswersGoingOn_Dispute[0].Count)];
                        }
                        else
                        {
                            _AnswerWhatsGoingOn = AnswersGoingOn[0][SharedVars.rnd.Next(AnswersGoingOn[0].Count)];
                        }
                    }
                }

                return _AnswerWhatsGoingOn;
            }
        }

        private static string _AskWhatsGoingOn;
        /// <summary>
        /// Picks one "what's going on" question on first read and keeps it until mainLoop clears
        /// the cache, so the subtitle shows the same wording the whole time the cache lives.
        /// </summary>
        public static string AskWhatsGoingOn
        {
            get
            {
                if (_AskWhatsGoingOn == null)
                {
                    _AskWhatsGoingOn = Questions[(int)SharedEnums.PedQuestions.WHATS_GOING_ON][SharedVars.rnd.Next(Questions[(int)SharedEnums.PedQuestions.WHATS_GOING_ON].Count)];
                }

                return _AskWhatsGoingOn;
            }
        }

        private static string _AskWhyHere;
        /// <summary>
        /// Same lazy pick for "why are you here". mainLoop clears _AskWhyHere after each exchange
        /// so that the next ask can use other wording.
        /// </summary>
        public static string AskWhyHere
        {
            get
            {
                if (_AskWhyHere == null)
                {
                    _AskWhyHere = Questions[(int)SharedEnums.PedQuestions.WHY_ARE_YOU_HERE][SharedVars.rnd.Next(Questions[(int)SharedEnums.PedQuestions.WHY_ARE_YOU_HERE].Count)];
                }

                return _AskWhyHere; 
            }
        }

        private static string _AskNeedHelp;
        /// <summary>
        /// Same lazy pick for "need help" questions, cleared the same way after each exchange.
        /// </summary>
        public static string AskNeedHelp
        {
            get
            {
                if (_AskNeedHelp == null)
                {
                    _AskNeedHelp = Questions[(int)SharedEnums.PedQuestions.NEED_HELP][SharedVars.rnd.Next(Questions[(int)SharedEnums.PedQuestions.NEED_HELP].Count)];
                }

                return _AskNeedHelp;
            }
        }

        private static string _VisualResult;
        /// <summary>
        /// Lazily picked inspection text. AnimalHit callouts always use row 3. Otherwise the ped's
        /// visual injury type picks the row. Unlike the question and answer caches, mainLoop clears
        /// this one only when a new interaction ped is set up, so inspecting the same ped twice
        /// shows the same text.
        /// </summary>
        public static string VisualResult
        {
            get
            {
                if (_VisualResult == null)
                {
                    if (SharedVars.CurrentdlCalloutRunning == SharedVars.dlCallouts.CCAnimalHit)
                    {
                        _VisualResult = VisualInjury[3][SharedVars.rnd.Next(VisualInjury[3].Count)];
                    }
                    else if (interactPed.GetVisualInjuryType() == (int)SharedEnums.VisualInjury.EYE)
                    {
                        _VisualResult = VisualInjury[0][SharedVars.rnd.Next(VisualInjury[0].Count)];
                    }
                    else if (interactPed.GetVisualInjuryType() == (int)SharedEnums.VisualInjury.SCRATCH)
                    {
                        _VisualResult = VisualInjury[1][SharedVars.rnd.Next(VisualInjury[1].Count)];
                    }
                    else if (interactPed.GetVisualInjuryType() == (int)SharedEnums.VisualInjury.NOSE)
                    {
                        _VisualResult = VisualInjury[2][SharedVars.rnd.Next(VisualInjury[2].Count)];
                    }
                    else
                    {
                        // We shouldn't ever hit this but is here as a failsafe
                        _VisualResult = "No visible injuries.";
                    }
                }

                return _VisualResult;
            }
        }

        // Public static variable declarations
        public static TextTimerBar EndCallDisplay;
        /// <summary>
        /// The four items are kept in static fields so that OnItemSelect can tell which one was
        /// chosen by comparing references.
        /// </summary>
        public static UIMenu InteractionMenu;
        public static UIMenuItem WhatsGoingOn;
        public static UIMenuItem WhyHere;
        public static UIMenuItem NeedHelp;
        public static UIMenuItem VisualInsp;
        /// <summary>
        /// Every menu in this pool is drawn and handles input on each frame through Process.
        /// </summary>
        public static MenuPool _menuPool;
        /// <summary>
        /// Holds the end-call bar. ProcessTimers draws it each frame, but only for certain
        /// callouts.
        /// </summary>
        public static TimerBarPool EndCallTimerPool;

        // Private static variable declarations
        private static LHandle CurrentCall;
        /// <summary>
        /// Name of the current LSPDFR callout. mainLoop compares it with fixed strings to find the
        /// counter and cap to use.
        /// </summary>
        private static string currentCallName;
        /// <summary>
        /// Name of the callout last turned away by throttling. While it matches, that callout is
        /// turned away again even if its counter is back at 0. This lasts until a different callout
        /// name is turned away.
        /// </summary>
        private static string LastCallAttempt;

        /// <summary>
        /// Creates a textbar that displays till the person hangs up or aborts a callout. 
        /// </summary>
        public static void CreateEndCallDisplay()
        {
            // The pool has to exist before ProcessTimers is subscribed below, because that handler
            // calls Draw on it. Each call to this method adds another FrameRender handler.
            EndCallTimerPool = new TimerBarPool();
            // The right-hand text wraps the end-call key's instructional id in tildes, so it
            // renders as that key's button glyph.
            EndCallDisplay = new TextTimerBar("End Call By Pressing", "~" + ConfigManager.EndCallKey.GetInstructionalId() + "~");
            EndCallTimerPool.Add(EndCallDisplay);
            // From here on ProcessTimers runs every frame and decides for itself whether a callout
            // needs the bar drawn.
            Game.FrameRender += ProcessTimers;
        }

        public static void OptionalPluginsCheck()
        {

        }
        // Create the interaction menu to allow the player to pick a question
        public static void CreateInteractionMenu()
        {
            // Builds the single question menu. Its items are later identified by reference in
            // OnItemSelect. The menu is opened only by mainLoop, never by the player directly.
            InteractionMenu = new UIMenu("Callout Menu", "County Callouts 0.5 Beta");

            // Each item is stored in its static field as it is added, so the reference compared in
            // OnItemSelect is the same object the menu shows.
            InteractionMenu.AddItem( WhatsGoingOn = new UIMenuItem("~y~[Question] What's going on?", "Ask this person what they know about the current situation."));
            InteractionMenu.AddItem( WhyHere = new UIMenuItem("~y~[Question] Why are you here?", "Ask this person why they're at this location right now."));
            InteractionMenu.AddItem( NeedHelp = new UIMenuItem("~y~[Question] Do you need help?", "Ask this person if they need medical assistance."));
            InteractionMenu.AddItem( VisualInsp = new UIMenuItem("~b~Visual Inspection", "Give a quick visual inspection of the person."));

            InteractionMenu.RemoveBanner();

            // Process pumps _menuPool each frame. Without it the menu would neither draw nor react
            // to input.
            Game.FrameRender += Process;

            _menuPool = new MenuPool();

            _menuPool.Add(InteractionMenu);
            // Resets the highlighted item to the first one after all items have been added.
            InteractionMenu.RefreshIndex();

            // Mouse input is off and the camera stays free, so the player can keep looking around
            // while choosing a question.
            InteractionMenu.MouseControlsEnabled = false;
            InteractionMenu.AllowCameraMovement = true;
            // Both handlers check the sender first, so other menus in the same pool are ignored.
            InteractionMenu.OnItemSelect += OnItemSelect;
            InteractionMenu.OnMenuClose += OnMenuClose;
        }

        /// <summary>
        /// Clears the interaction flags when the menu is closed without choosing. Otherwise
        /// mainLoop would see the ped still interacting and make the menu visible again on its next
        /// pass.
        /// </summary>
        public static void OnMenuClose(UIMenu sender)
        {
            if (sender != InteractionMenu)
                return;

            // interactPed must already be set here. It is assigned in mainLoop before
            // IsCurrentlyInteracting lets the menu open.
            interactPed.SetIsInteracting(false);
            IsCurrentlyInteracting = false;
            InteractionMenu.Visible = false;
        }

        /// <summary>
        /// Every branch ends the interaction in the same way and raises one flag. The dialogue
        /// itself, with its GameFiber.Wait calls, runs later in mainLoop's fiber rather than in
        /// this handler, which is called from Process during frame rendering.
        /// </summary>
        public static void OnItemSelect(UIMenu sender, UIMenuItem selectedItem, int index)
        {
            if (sender != InteractionMenu)
                return;

            // Kills native player footsteps! Way better than setting animation sets
            // due to path problems on different areas.
            NativeFunction.Natives.SET_PED_STEALTH_MOVEMENT(Game.LocalPlayer.Character, 0, 0);

            if (selectedItem == WhatsGoingOn)
            {
                // Clearing both interaction flags also stops mainLoop's reopen check from showing
                // the menu again while the dialogue plays.
                interactPed.SetIsInteracting(false);
                IsCurrentlyInteracting = false;
                OkayToAskWhatsGoingOn = true;
                InteractionMenu.Visible = false;
            }
            else if (selectedItem == WhyHere)
            {
                interactPed.SetIsInteracting(false);
                IsCurrentlyInteracting = false;
                OkayToAskWhyHere = true;
                InteractionMenu.Visible = false;
            }
            else if (selectedItem == NeedHelp)
            {
                interactPed.SetIsInteracting(false);
                IsCurrentlyInteracting = false;
                OkayToAskNeedHelp = true;
                InteractionMenu.Visible = false;
            }
            else if (selectedItem == VisualInsp)
            {
                interactPed.SetIsInteracting(false);
                IsCurrentlyInteracting = false;
                // The inspection runs on mainLoop's next pass that has at least one ped within 10
                // m, and it shows VisualResult for interactPed.
                IsCheckingForVisualInspection = true;
                InteractionMenu.Visible = false;
            }
            return;
        }

        /* MAINTENANCE
         * Main processing here
         */
        public static void Process(object sender, GraphicsEventArgs e)
        {
            // Draws and updates every menu in the pool. It runs on each FrameRender, so
            // OnItemSelect and OnMenuClose are called from here.
            _menuPool.ProcessMenus();
        }

        /// <summary>
        /// Draws the end-call bar only while a plugin callout is running and it is AnimalHit,
        /// Domestic, MethLab, Unstable or Dispute. The negated chain is true only for the first
        /// four, and the OR adds Dispute. For example, a running ChaseCallout makes the chain of
        /// "not equal" true, its negation false, and it is not Dispute, so nothing is drawn.
        /// </summary>
        public static void ProcessTimers(object sender, GraphicsEventArgs e)
        {
            if (SharedVars.CurrentdlCalloutRunning != SharedVars.dlCallouts.NONE)
            {
                if (!(SharedVars.CurrentdlCalloutRunning != SharedVars.dlCallouts.CCAnimalHit &&
                  SharedVars.CurrentdlCalloutRunning != SharedVars.dlCallouts.CCDomestic &&
                  SharedVars.CurrentdlCalloutRunning != SharedVars.dlCallouts.CCMethLab &&
                  SharedVars.CurrentdlCalloutRunning != SharedVars.dlCallouts.CCUnstable) ||
                  SharedVars.CurrentdlCalloutRunning == SharedVars.dlCallouts.CCDispute)
                {
                    EndCallTimerPool.Draw();
                }
            }
            else return;
        }

        public static void StartInteractionMenu(Ped ped)
        {

        }

        /// <summary>
        /// The int is compared with the dlErrorTypes values cast to int. A number that matches none
        /// of them shows no notification. Location is the only case shown as a yellow warning
        /// rather than a red error.
        /// </summary>
        public static void SendErrorMsg(int type)
        {
            if (type == (int)dlErrorTypes.ForceClosed)
            {
                Game.DisplayNotification("~r~[Error]: There was an issue with the callout and it was force stopped. Saved to ragepluginhook log!");
            }
            else if (type == (int)dlErrorTypes.General)
            {
                Game.DisplayNotification("~r~[Error]: There was an internal issue with County Callouts. Saved to ragepluginhook log!");
            }
            else if (type == (int)dlErrorTypes.Entities)
            {
                Game.DisplayNotification("~r~[Error]: County Callouts had an issue verifying assets required for call. Saved to ragepluginhook log!");
            }
            else if (type == (int)dlErrorTypes.Location)
            {
                Game.DisplayNotification("~y~[Warning]: County Callouts could not find a valid spawn position for the chosen callout.");
            }
        }

        public static void SendCode4()
        {
            // The text after the colon is switched back to white and the status part to red with
            // inline colour codes.
            Game.DisplayNotification("~y~[Dispatch]: ~w~All units, we are currently ~r~CODE 4.");
            // The string is a space-separated list of scanner sound names that LSPDFR plays in
            // order.
            Functions.PlayScannerAudio("ATTENTION_ALL_UNITS WE_ARE_CODE FOUR");
        }

        public static void SendDispatchMessage(string msg)
        {
            // Every dispatch message gets the same yellow prefix with the text after it in white.
            Game.DisplayNotification("~y~[Dispatch]: ~w~" + msg);
        }

        /// <summary>
        /// Starts a fiber that runs about every 100 ms and lowers each nearby ped's face and shout
        /// cooldowns by 100. This lets PedBehavior treat those values as roughly milliseconds. For
        /// example, a shout cooldown of 3500 reaches 0 after 35 ticks, about 3.5 s. The Yield plus
        /// the Wait makes each tick at least 100 ms, so the countdown runs slightly slower than
        /// real time.
        /// </summary>
        internal static void QuickTimer()
        {
            GameFiber.StartNew(delegate
            {
                while (true)
                {
                    GameFiber.Yield();
                    GameFiber.Wait(100);
                    // Only alive, on-foot peds within 10 m are counted down. A ped farther away or
                    // in a vehicle keeps its cooldown frozen until it comes back into range.
                    var peds = Game.LocalPlayer.Character.GetNearbyPeds(10);
                    foreach (var ped in peds)
                    {
                        if (!ped.Exists())
                            continue;

                        if (!ped.IsAlive)
                            continue;

                        if (ped.IsOnFoot)
                        {
                            var faceCooldown = ped.GetFaceCooldown();
                            // A value between 1 and 99 drops below zero after one tick, for
                            // example 50 becomes -50. The readers compare with thresholds (< 100
                            // and > 50), not with zero, so negative values count as expired.
                            if (faceCooldown > 0)
                            {
                                ped.SetFaceCooldown(faceCooldown - 100);
                            }

                            var shoutCooldown = ped.GetShoutCooldown();
                            if (shoutCooldown > 0)
                            {
                                ped.SetShoutCooldown(shoutCooldown - 100);
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Starts a fiber that handles every nearby ped on each frame. Dead peds stop facing the
        /// player, and dead callout suspects and witnesses lose their blips. Backup officers on
        /// foot follow the player and join fights. Non-arrested callout peds react to the shout key
        /// and, while their face cooldown allows, turn to face the player.
        /// </summary>
        internal static void PedBehavior()
        {
            GameFiber.StartNew(delegate
            {
                while (true)
                {
                    GameFiber.Yield();
                    var peds = Game.LocalPlayer.Character.GetNearbyPeds(10);
                    foreach (var ped in peds)
                    {
                        if (!ped.Exists())
                            continue;

                        if (!ped.IsAlive)
                        {
                            // Turning facing off for dead peds keeps the facing step below from
                            // acting on a body, and that step is never reached for them because of
                            // the continue.
                            if (ped.GetShouldFacePlayer())
                            {
                                ped.SetShouldFacePlayer(false);
                            }

                            if (ped.IsPedCallSuspect() || ped.IsPedCallWitness())
                            {
                                // Every blip attached to the dead suspect or witness is removed,
                                // so the map no longer marks them.
                                blips = ped.GetAttachedBlips();
                                foreach (Blip blip in blips)
                                {
                                    blip.Delete();
                                }
                            }
                            continue;
                        }

                        if (ped.IsOnFoot)
                        {
                            // SECTION: code4
                            if (Functions.IsPedACop(ped) && ped.IsPedCalloutBackup() && Game.LocalPlayer.Character.IsOnFoot)
                            {
                                if (Game.LocalPlayer.Character.IsAiming)
                                {
                                    // This runs on every pass while the player aims, so the
                                    // officer is given a pistol again each time. The officer aims
                                    // at the player's combat target for up to 2500 ms and fights
                                    // it if that target is itself aiming and alive.
                                    Ped target = Game.LocalPlayer.Character.CombatTarget;
                                    ped.Inventory.GiveNewWeapon(WeaponHash.Pistol, 50, true);
                                    if (target.Exists())
                                    {
                                        ped.Tasks.AimWeaponAt(target, 2500);

                                        if (target.IsAiming && target.IsAlive)
                                        {
                                            ped.Tasks.FightAgainst(target);
                                        }
                                    }
                                }

                                // Follow the player basically!
                                if (Game.LocalPlayer.Character.DistanceTo(ped.Position) < 3f)
                                {
                                    if (!ped.IsStill)
                                    {
                                        ped.Tasks.Clear();
                                        // This wait pauses the whole fiber for a second, so no
                                        // other nearby ped is handled during it.
                                        GameFiber.Wait(1000);
                                    }

                                    // The idle loop is started again on every pass while the
                                    // player stays under 3 m. The cancelable flag lets later tasks
                                    // replace it.
                                    ped.Tasks.PlayAnimation("amb@world_human_cop_idles@male@base", "base", 8.0f, AnimationFlags.Loop | CancelableAnimationFlag);
                                }
                                else if (Game.LocalPlayer.Character.DistanceTo(ped.Position) > 4f && Game.LocalPlayer.Character.DistanceTo(ped.Position) < 15f)
                                {
                                    // The target is a random point within 1 m of the player, so
                                    // the officer does not walk into the player's exact spot.
                                    // WaitForCompletion(500) can hold up this fiber for up to half
                                    // a second per officer.
                                    ped.Tasks.FollowNavigationMeshToPosition(Game.LocalPlayer.Character.Position.Around2D(1f),
                                      ped.Position.CalculateHeadingTowardsPosition(Game.LocalPlayer.Character.Position), WalkSpeed).WaitForCompletion(500);
                                }
                                else if (Game.LocalPlayer.Character.DistanceTo(ped.Position) > 20f && Game.LocalPlayer.Character.DistanceTo(ped.Position) < 250f)
                                {
                                    ped.Tasks.FollowNavigationMeshToPosition(Game.LocalPlayer.Character.Position.Around2D(1f),
                                      ped.Position.CalculateHeadingTowardsPosition(Game.LocalPlayer.Character.Position), RunSpeed).WaitForCompletion(500);
                                }
                                else if (Game.LocalPlayer.Character.DistanceTo(ped.Position) >= 251f)
                                {
                                    ped.Tasks.PlayAnimation("amb@world_human_cop_idles@male@base", "base", 8.0f, AnimationFlags.Loop | CancelableAnimationFlag);
                                }
                            }
                            // END SECTION

                            // Make sure its a callout ped or a cop, and that they're not arrested etc.
                            // Apply behaviours
                            if ((ped.IsPedCallSuspect() || ped.IsPedCallWitness()) || Functions.IsPedACop(ped))
                            {
                                if (!Functions.IsPedArrested(ped) && !Functions.IsPedGettingArrested(ped))
                                {
                                    if (SharedVars.CurrentdlCalloutRunning != SharedVars.dlCallouts.NONE)
                                    {
                                        // The shout applies only to non-officer callout peds
                                        // within 30 m but farther than 5 m. The first check fires
                                        // on the press, and the second confirms the key or button
                                        // is still held.
                                        if (Game.LocalPlayer.Character.DistanceTo(ped.Position) < 30f && !Functions.IsPedACop(ped))
                                        {
                                            if ((Game.IsKeyDown(ConfigManager.ShoutKey) && Game.LocalPlayer.Character.DistanceTo(ped.Position) > 5f)
                                              || Game.IsControllerButtonDown(ConfigManager.ControllerShoutKey) && Game.LocalPlayer.Character.DistanceTo(ped.Position) > 5f)
                                            {
                                                if (Game.IsKeyDownRightNow(ConfigManager.ShoutKey) || Game.IsControllerButtonDownRightNow(ConfigManager.ControllerShoutKey))
                                                {

                                                    // A shout stops a free ped. The next shout releases
                                                    // a stopped ped once its shout cooldown has fallen
                                                    // to 50 or less. For example, after a shout sets
                                                    // 3500, further shouts do nothing to that ped for
                                                    // about 3.5 s, and then one shout releases it.
                                                    if (!Functions.IsPedStoppedByPlayer(ped))
                                                    {
                                                        string[] sentences = new string[] { "THAT'S ENOUGH, STOP RIGHT THERE!", "I WANT EVERYONE TO STOP RIGHT WHERE THEY ARE!",
                                                        "NO MORE! EVERYONE JUST TAKE A BREATH!", "SHERIFF DEPARTMENT! NOBODY GO ANYWHERE!", "STOP MOVING OR I WILL DETAIN YOU!",
                                                        "CEASE ALL ACTIVITY AND FACE ME NOW!", "JUST CALM DOWN DAMNIT! NOBODY THINK ABOUT RUNNING!",
                                                        "LOOK AT ME AND STOP WHAT YOU'RE DOING!", "THIS IS THE SHERIFF DEPARTMENT! STAY PUT!",
                                                        "FREEZE OR I WILL USE ELEVATED FORCE!"};

                                                        // One of the ten lines is picked at random and shown
                                                        // as the player's subtitle. This happens for each
                                                        // affected ped, so several peds in range can produce
                                                        // several subtitles.
                                                        string randString = sentences[SharedVars.rnd.Next(sentences.Length)];
                                                        Game.DisplaySubtitle("~y~[YOU]: ~w~" + randString);

                                                        // Some peds we will just make stop, but for more hostile ones
                                                        // we introduce some random chance of them running or fighting back
                                                        if (ped.GetAttitude() == (int)SharedEnums.Attitude.HONEST)
                                                        {
                                                            // Next(1, 6) returns 1 to 5. Values 1 to 3, three
                                                            // chances in five, comply. A 4, one in five, flees
                                                            // in Dispute or Unstable calls and is stopped in
                                                            // other calls. A 5, one in five, fights the player.
                                                            // Peds with any other attitude are simply stopped.
                                                            Random rnd = new Random();
                                                            int rand = rnd.Next(1, 6);
                                                            if (rand > 0 && rand < 4)
                                                            {
                                                                // In Domestic and Dispute calls, complying means
                                                                // putting the hands up toward the player with no
                                                                // time limit instead of an LSPDFR stop. Facing is
                                                                // switched off so the facing step does not turn the
                                                                // ped during it.
                                                                if (SharedVars.CurrentdlCalloutRunning == SharedVars.dlCallouts.CCDomestic ||
                                                                  SharedVars.CurrentdlCalloutRunning == SharedVars.dlCallouts.CCDispute)
                                                                {
                                                                    Game.LocalPlayer.Character.PlayAmbientSpeech("JACKED_GENERIC");
                                                                    ped.Tasks.ClearImmediately();
                                                                    ped.SetShouldFacePlayer(false);
                                                                    ped.Tasks.PutHandsUp(-1, Game.LocalPlayer.Character);
                                                                }
                                                                else
                                                                {
                                                                    Functions.SetPedAsStopped(ped, true);
                                                                }
                                                            }
                                                            else if (rand == 4)
                                                            {
                                                                if (SharedVars.CurrentdlCalloutRunning == SharedVars.dlCallouts.CCDispute ||
                                                                  SharedVars.CurrentdlCalloutRunning == SharedVars.dlCallouts.CCUnstable)
                                                                {
                                                                    ped.Tasks.ReactAndFlee(Game.LocalPlayer.Character);
                                                                    // The ped's attached blip is deleted before it is
                                                                    // handed to a pursuit.
                                                                    Blip getBlip = ped.GetAttachedBlip();
                                                                    if (getBlip.Exists())
                                                                    {
                                                                        getBlip.Delete();
                                                                    }

                                                                    // The ped joins an active pursuit if there is one,
                                                                    // after a 500 ms pause. Otherwise a new pursuit is
                                                                    // created that other officers may join, that is
                                                                    // active for the player, and in which the ped cannot
                                                                    // use cars.
                                                                    LHandle pursuit = Functions.GetActivePursuit();
                                                                    if (pursuit == null)
                                                                    {
                                                                        LHandle pursuitCreate = Functions.CreatePursuit();
                                                                        Functions.AddPedToPursuit(pursuitCreate, ped);
                                                                        Functions.SetPursuitCopsCanJoin(pursuitCreate, true);
                                                                        Functions.SetPursuitIsActiveForPlayer(pursuitCreate, true);
                                                                        PedPursuitAttributes pursuitAttributes = Functions.GetPedPursuitAttributes(ped);
                                                                        pursuitAttributes.CanUseCars = false;
                                                                    }
                                                                    else
                                                                    {
                                                                        GameFiber.Wait(500);
                                                                        Functions.AddPedToPursuit(pursuit, ped);
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    Functions.SetPedAsStopped(ped, true);
                                                                }
                                                            }
                                                            else if (rand == 5)
                                                            {
                                                                ped.Tasks.FightAgainst(Game.LocalPlayer.Character);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            Functions.SetPedAsStopped(ped, true);
                                                        }

                                                        // The cooldown is set after every shout outcome.
                                                        // Because release needs the value at 50 or less, a
                                                        // key that is still held cannot release the ped
                                                        // again on the very next pass.
                                                        ped.SetShoutCooldown(3500);
                                                    }
                                                    else if (Functions.IsPedStoppedByPlayer(ped) && !(ped.GetShoutCooldown() > 50))
                                                    {
                                                        Functions.SetPedAsStopped(ped, false);
                                                    }
                                                }
                                            }
                                        }

                                        // Facing is rate-limited. After each turn the cooldown is
                                        // 500, and QuickTimer needs five ticks (500, 400, 300,
                                        // 200, 100, 0) to bring it under 100, so the ped turns
                                        // about twice a second while within 30 m. Peds that are in
                                        // a pursuit or shooting are skipped.
                                        if (!Functions.IsPedInPursuit(ped) && !ped.IsShooting && ped.GetShouldFacePlayer() && ped.GetFaceCooldown() < 100)
                                        {
                                            if (Game.LocalPlayer.Character.DistanceTo(ped.Position) < 30f)
                                            {
                                                ped.FacePlayer();
                                                ped.SetFaceCooldown(500);
                                            }
                                        }
                                        else if (ped.GetShouldFacePlayer())
                                        {
                                            if (Functions.IsPedStoppedByPlayer(ped) || Functions.IsPedInPursuit(ped))
                                            {
                                                ped.SetShouldFacePlayer(false);
                                            }
                                        }
                                    }
                                }
                                else continue;
                            }
                            else continue;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Starts the main fiber. On every frame it handles the spawn-writing key, resets the
        /// callout state, runs crash recovery, throttles callouts and shows the loading text. Then
        /// it works through each ped within 10 m: it resets cached answers, sets attitudes, plays
        /// any dialogue the menu asked for, picks a talk target and reopens the menu.
        /// </summary>
        internal static void mainLoop()
        {
            GameFiber.StartNew(delegate
            {
                while (true)
                {
                    GameFiber.Yield();

                    // Write spawn debug
                    if (Game.IsKeyDown(System.Windows.Forms.Keys.NumPad7) && SharedVars.AddSpawnsEnabled)
                    {
                        Vector3 position = Game.LocalPlayer.Character.Position;
                        float heading = Game.LocalPlayer.Character.Heading;
                        string spawn = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}, {1}, {2}, {3}", position.X, position.Y, position.Z, heading);

                        var f = @"Plugins/LSPDFR/CalloutTools/Spawns.txt";
                        // Creates the folder if it is missing, so the write below does not fail on
                        // a fresh install.
                        Directory.CreateDirectory(Path.GetDirectoryName(f));
                        if (File.Exists(f))
                        {
                            File.AppendAllText(f, spawn + Environment.NewLine);
                        }
                        else
                        {
                            File.WriteAllText(f, spawn + Environment.NewLine);
                        }
                        Game.DisplayHelp("Successfully added new Spawnpoint to Spawns.txt!");
                    }
                    // When LSPDFR reports that no callout is running, the plugin's own marker is
                    // set back to NONE. That way ProcessTimers and the answer properties stop
                    // treating the old callout as active, however it ended.
                    if (SharedVars.CurrentdlCalloutRunning != SharedVars.dlCallouts.NONE && !Functions.IsCalloutRunning())
                    {
                        SharedVars.CurrentdlCalloutRunning = SharedVars.dlCallouts.NONE;
                    }

                    // Glitchfix code to 1) prevent dragback when outside 2) let you move freely when outside
                    if (DidCallCrash && SharedVars.LastCalloutRunning == SharedVars.dlCallouts.CCDomestic && WasInside)
                    {
                        Game.DisplayHelp("~r~[Warning]: The call has experienced a crash. Use the exit/enter a vehicle to prevent further glitching.");
                        // Within 2 m of the stored entry point and on foot, the talk key moves the
                        // player back to that point behind a fade. After that, all crash state is
                        // cleared and the usual help messages are allowed again.
                        if (Game.LocalPlayer.Character.DistanceTo(LastEntryLocation) < 2f && Game.LocalPlayer.Character.IsOnFoot)
                        {
                            DisplayKeyAlert((int)SharedEnums.KeyAlerts.ENTER);
                            // This keeps the talk prompt for nearby peds from competing with the
                            // enter prompt while recovery is pending.
                            BlockHelpMessages = true;
                            // On a controller, ControllerTalkKeyMod must be pressed this frame and
                            // ControllerTalkKey held. On a keyboard, TalkKey covers both checks.
                            if (Game.IsKeyDown(ConfigManager.TalkKey) || Game.IsControllerButtonDown(ConfigManager.ControllerTalkKeyMod))
                            {
                                if (Game.IsKeyDownRightNow(ConfigManager.TalkKey) || Game.IsControllerButtonDownRightNow(ConfigManager.ControllerTalkKey))
                                {
                                    // Fade out, wait, move, wait, fade in: the screen is fully
                                    // dark during the 500 ms in which the position snaps.
                                    Game.FadeScreenOut(500);
                                    GameFiber.Wait(500);
                                    Game.LocalPlayer.Character.SetPositionWithSnap(LastEntryLocation);
                                    GameFiber.Wait(500);
                                    Game.FadeScreenIn(500);
                                    DidCallCrash = false;
                                    SharedVars.LastCalloutRunning = SharedVars.dlCallouts.NONE;
                                    WasInside = false;
                                    BlockHelpMessages = false;
                                }
                            }
                        }
                        else if (Game.LocalPlayer.Character.IsInAnyVehicle(true))
                        {
                            DidCallCrash = false;
                            SharedVars.LastCalloutRunning = SharedVars.dlCallouts.NONE;
                            WasInside = false;
                            BlockHelpMessages = false;
                        }
                    }

                    // Runs once per callout start, because PreppingCall is cleared straight away.
                    // The name comes from LSPDFR's current callout and picks one of the
                    // counter-and-cap pairs below.
                    if (SharedVars.CurrentdlCalloutRunning != SharedVars.dlCallouts.NONE && PreppingCall)
                    {
                        CurrentCall = Functions.GetCurrentCallout();
                        currentCallName = Functions.GetCalloutName(CurrentCall);
                        PreppingCall = false;
                        if (currentCallName == "AnimalHit")
                        {
                            // Accepted while the counter is below its cap and this name was not
                            // the last one turned away. Otherwise the current callout is stopped
                            // and another is requested, and this name is remembered in
                            // LastCallAttempt.
                            if (AnimalHit_TimesCalled < AnimalHitChance && LastCallAttempt != "AnimalHit")
                            {
                                AnimalHit_TimesCalled++;
                                // AnimalHit is the only accepted branch that also sets
                                // IsRunningCallout.
                                IsRunningCallout = true;
                                Game.LogTrivial("[County Callouts: Logging]: Initiating callout normally. [AnimalHit]");
                            }
                            else
                            {
                                Game.LogTrivial("[County Callouts: Logging]: Selected call exceeds chance odds. Forcing callout reselection.");
                                LastCallAttempt = "AnimalHit";
                                AnimalHit_TimesCalled = 0;
                                // The current callout is stopped before the new one is requested,
                                // so the two do not run at the same time.
                                Functions.StopCurrentCallout();
                                Functions.StartCallout("Random");
                            }
                        }
                        else if (currentCallName == "ChaseCallout")
                        {
                            if (ChaseCallout_TimesCalled < StolenSheriffChance && LastCallAttempt != "ChaseCallout")
                            {
                                ChaseCallout_TimesCalled++;
                                Game.LogTrivial("[County Callouts: Logging]: Initiating callout normally. [ChaseCallout]");
                            }
                            else
                            {
                                Game.LogTrivial("[County Callouts: Logging]: Selected call exceeds chance odds. Forcing callout reselection.");
                                LastCallAttempt = "ChaseCallout";
                                ChaseCallout_TimesCalled = 0;
                                Functions.StopCurrentCallout();
                                Functions.StartCallout("Random");
                            }
                        }
                        else if (currentCallName == "DeputyCheck")
                        {
                            if (DeputyCheck_TimesCalled < DeputyCheckChance && LastCallAttempt != "DeputyCheck")
                            {
                                DeputyCheck_TimesCalled++;
                                Game.LogTrivial("[County Callouts: Logging]: Initiating callout normally. [DeputyCheck]");
                            }
                            else
                            {
                                Game.LogTrivial("[County Callouts: Logging]: Selected call exceeds chance odds. Forcing callout reselection.");
                                LastCallAttempt = "DeputyCheck";
                                DeputyCheck_TimesCalled = 0;
                                Functions.StopCurrentCallout();
                                Functions.StartCallout("Random");
                            }
                        }
                        else if (currentCallName == "Domestic")
                        {
                            if (Domestic_TimesCalled < DomesticChance && LastCallAttempt != "Domestic")
                            {
                                Domestic_TimesCalled++;
                                Game.LogTrivial("[County Callouts: Logging]: Initiating callout normally. [Domestic]");
                            }
                            else
                            {
                                Game.LogTrivial("[County Callouts: Logging]: Selected call exceeds chance odds. Forcing callout reselection.");
                                LastCallAttempt = "Domestic";
                                Domestic_TimesCalled = 0;
                                Functions.StopCurrentCallout();
                                Functions.StartCallout("Random");
                            }
                        }
                        else if (currentCallName == "MethLab")
                        {
                            if (MethLab_TimesCalled < MethLabChance && LastCallAttempt != "MethLab")
                            {
                                MethLab_TimesCalled++;
                                Game.LogTrivial("[County Callouts: Logging]: Initiating callout normally. [MethLab]");
                            }
                            else
                            {
                                Game.LogTrivial("[County Callouts: Logging]: Selected call exceeds chance odds. Forcing callout reselection.");
                                LastCallAttempt = "MethLab";
                                MethLab_TimesCalled = 0;
                                Functions.StopCurrentCallout();
                                Functions.StartCallout("Random");
                            }
                        }
                        else if (currentCallName == "Offroading")
                        {
                            if (Offroading_TimesCalled < OffroadingChance && LastCallAttempt != "Offroading")
                            {
                                Offroading_TimesCalled++;
                                Game.LogTrivial("[County Callouts: Logging]: Initiating callout normally. [Offroading]");
                            }
                            else
                            {
                                Game.LogTrivial("[County Callouts: Logging]: Selected call exceeds chance odds. Forcing callout reselection.");
                                LastCallAttempt = "Offroading";
                                Offroading_TimesCalled = 0;
                                Functions.StopCurrentCallout();
                                Functions.StartCallout("Random");
                            }
                        }
                        else if (currentCallName == "PublicDispute")
                        {
                            if (PublicDispute_TimesCalled < PublicDisputeChance && LastCallAttempt != "PublicDispute")
                            {
                                PublicDispute_TimesCalled++;
                                Game.LogTrivial("[County Callouts: Logging]: Initiating callout normally. [PublicDispute]");
                            }
                            else
                            {
                                Game.LogTrivial("[County Callouts: Logging]: Selected call exceeds chance odds. Forcing callout reselection.");
                                LastCallAttempt = "PublicDispute";
                                PublicDispute_TimesCalled = 0;
                                Functions.StopCurrentCallout();
                                Functions.StartCallout("Random");
                            }
                        }
                        else if (currentCallName == "Unstable")
                        {
                            if (Unstable_TimesCalled < UnstableChance && LastCallAttempt != "Unstable")
                            {
                                Unstable_TimesCalled++;
                                Game.LogTrivial("[County Callouts: Logging]: Initiating callout normally. [Unstable]");
                            }
                            else
                            {
                                Game.LogTrivial("[County Callouts: Logging]: Selected call exceeds chance odds. Forcing callout reselection.");
                                LastCallAttempt = "Unstable";
                                Unstable_TimesCalled = 0;
                                Functions.StopCurrentCallout();
                                Functions.StartCallout("Random");
                            }
                        }
                    }

                    // Tiny dirty fix to block all help until thread running
                    if (IsLoadingInterior)
                    {
                        // While an interior is loading, this help text is shown on every pass,
                        // above anything else help would display.
                        Game.DisplayHelp("~" + ((InstructionalKey)262150).GetId() + "~ Loading...");
                    }

                    // All the blocks below run once for each alive ped within 10 m. The dialogue
                    // and inspection blocks act on interactPed, not on the loop's ped. They run on
                    // the first pass that finds at least one ped in range, and they wait while no
                    // ped is within 10 m.
                    var peds = Game.LocalPlayer.Character.GetNearbyPeds(10);
                    foreach (var ped in peds)
                    {
                        if (!ped.Exists())
                            continue;

                        if (!ped.IsAlive)
                            continue;

                        // && binds tighter than ||, so this means "this ped is interactPed and is
                        // a suspect or witness". For that ped, all cached questions, answers and
                        // the visual result are cleared once, so a new interaction starts with
                        // fresh picks. Other peds are not flagged and are checked again on every
                        // pass.
                        if (!ped.GetGeneratedResponses())
                        {
                            if (ped == interactPed && ped.IsPedCallSuspect() || ped == interactPed && ped.IsPedCallWitness())
                            {
                                _AnswerWhatsGoingOn = null;
                                _AskWhatsGoingOn = null;
                                _AskWhyHere = null;
                                _AskNeedHelp = null;
                                _AnswerWhyHere = null;
                                _AnswerNeedHelp = null;
                                _VisualResult = null;

                                ped.SetGeneratedResponses(true);
                            }
                        }

                        // Every ped within 10 m gets an attitude once, not only callout peds.
                        // Next(1, 10) returns 1 to 9: 1 to 4 give STATEMENT (4 in 9), 5 to 8 give
                        // SUSPICIOUS (4 in 9), and 9 gives HONEST (1 in 9).
                        if (!ped.GetGeneratedPersonality())
                        {
                            // Behaviour generation to enforce pre-determined balance.
                            Random rnd = new Random();
                            int rand = rnd.Next(1, 10);
                            if (rand > 0 && rand <= 4)
                            {
                                ped.SetAttitude((int)SharedEnums.Attitude.STATEMENT);
                            }
                            else if (rand > 4 && rand <= 8)
                            {
                                ped.SetAttitude((int)SharedEnums.Attitude.SUSPICIOUS);
                            }
                            else if (rand > 8)
                            {
                                ped.SetAttitude((int)SharedEnums.Attitude.HONEST);
                            }
                            else
                            {
                                ped.SetAttitude((int)SharedEnums.Attitude.SUSPICIOUS);
                            }

                            ped.SetGeneratedPersonality(true);
                        }

                        // The two 2 s waits hold up this fiber for about 4 s. BlockHelpMessages
                        // keeps the talk prompt off during that time so the inspection help text
                        // stays on screen.
                        if (IsCheckingForVisualInspection)
                        {
                            Game.DisplayHelp("~y~Giving quick visual inspection...");
                            BlockHelpMessages = true;
                            GameFiber.Wait(2000);
                            // Reading VisualResult picks the line on first use. It stays cached
                            // until a new interaction ped resets it.
                            Game.DisplayHelp("~y~[Visual Inspection]: ~r~" + VisualResult);
                            GameFiber.Wait(2000);
                            BlockHelpMessages = false;
                            IsCheckingForVisualInspection = false;
                        }

                        if (OkayToAskNeedHelp)
                        {
                            // Each exchange runs the same way: the ped turns to the player, the
                            // player speaks, the question shows for 2 s, then the answer shows for
                            // 3 s with a chat animation. ClearSecondary then ends that animation.
                            interactPed.FacePlayer();
                            Game.LocalPlayer.Character.PlayAmbientSpeech("GUN_COOL");
                            Game.DisplaySubtitle("~y~[YOU]: ~w~" + AskNeedHelp);
                            GameFiber.Wait(2000);
                            Game.DisplaySubtitle("~y~[PERSON]: ~w~" + AnswerNeedHelp);
                            interactPed.ApplyRandomChatAnimation();
                            GameFiber.Wait(3000);
                            interactPed.Tasks.ClearSecondary();
                            OkayToAskNeedHelp = false;
                            // Both caches are cleared after the exchange, so asking again picks
                            // new wording and a new answer.
                            _AskNeedHelp = null;
                            _AnswerNeedHelp = null;
                        }

                        if (OkayToAskWhyHere)
                        {
                            // The player's spoken line differs for each question. Otherwise the
                            // sequence and timing are the same as for "need help".
                            interactPed.FacePlayer();
                            Game.LocalPlayer.Character.PlayAmbientSpeech("CHAT_RESP");
                            Game.DisplaySubtitle("~y~[YOU]: ~w~" + AskWhyHere);
                            GameFiber.Wait(2000);
                            Game.DisplaySubtitle("~y~[PERSON]: ~w~" + AnswerWhyHere);
                            interactPed.ApplyRandomChatAnimation();
                            GameFiber.Wait(3000);
                            interactPed.Tasks.ClearSecondary();
                            OkayToAskWhyHere = false;
                            _AskWhyHere = null;
                            _AnswerWhyHere = null;
                        }

                        if (OkayToAskWhatsGoingOn)
                        {
                            // Same sequence as the other questions. Here the answer may come from
                            // the drunk or callout-specific tables.
                            interactPed.FacePlayer();
                            Game.LocalPlayer.Character.PlayAmbientSpeech("GENERIC_HI");
                            Game.DisplaySubtitle("~y~[YOU]: ~w~" + AskWhatsGoingOn);
                            GameFiber.Wait(2000);
                            Game.DisplaySubtitle("~y~[PERSON]: ~w~" + AnswerWhatsGoingOn);
                            interactPed.ApplyRandomChatAnimation();
                            GameFiber.Wait(3000);
                            interactPed.Tasks.ClearSecondary();
                            OkayToAskWhatsGoingOn = false;
                            _AskWhatsGoingOn = null;
                            _AnswerWhatsGoingOn = null;
                        }

                        // This section selects peds for interaction, only works on onfoot player however.
                        if (Game.LocalPlayer.Character.DistanceTo(ped.Position) < 3f && Game.LocalPlayer.Character.IsOnFoot)
                        {
                            // A ped can be picked only when no interaction is already under way
                            // and help messages are not blocked. Both the player and the ped must
                            // be standing still, the player must not be grabbing or arresting
                            // anyone, and the ped must not be arrested.
                            if (!ped.GetIsInteracting() && !IsCurrentlyInteracting && !BlockHelpMessages)
                            {
                                if (!Functions.IsPlayerGrabbingAnyPed() && !Functions.IsPlayerArresting())
                                {
                                    if (ped.IsStill && Game.LocalPlayer.Character.IsStill && !Functions.IsPedArrested(ped))
                                    {
                                        if (ped.IsPedCallSuspect() || ped.IsPedCallWitness())
                                        {
                                            // The talk prompt is shown every pass while these
                                            // conditions hold, and the key checks below follow the
                                            // same pattern as the shout key.
                                            DisplayKeyAlert((int)SharedEnums.KeyAlerts.TALK);

                                            if (Game.IsKeyDown(ConfigManager.TalkKey) || Game.IsControllerButtonDown(ConfigManager.ControllerTalkKeyMod))
                                            {
                                                if (Game.IsKeyDownRightNow(ConfigManager.TalkKey) || Game.IsControllerButtonDownRightNow(ConfigManager.ControllerTalkKey))
                                                {
                                                    // Pick order: mark the ped and the global flag, turn
                                                    // facing on, record interactPed, then stop the ped
                                                    // through LSPDFR if it is not stopped already. The
                                                    // next pass's reopen check then opens the menu.
                                                    ped.SetIsInteracting(true);
                                                    IsCurrentlyInteracting = true;
                                                    ped.SetShouldFacePlayer(true);
                                                    ped.FacePlayer();
                                                    interactPed = ped;
                                                    if (!Functions.IsPedStoppedByPlayer(ped) && !Functions.IsPedArrested(ped))
                                                    {
                                                        Functions.SetPedAsStopped(ped, true);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Interaction options...
                        if (Game.LocalPlayer.Character.DistanceTo(ped.Position) < 5f && Game.LocalPlayer.Character.IsOnFoot)
                        {
                            // The menu is made visible again whenever this ped is still marked as
                            // interacting within 5 m and no menu is showing. That is why both menu
                            // handlers clear those flags when they finish.
                            if (ped.GetIsInteracting() && IsCurrentlyInteracting && !UIMenu.IsAnyMenuVisible)
                            {
                                InteractionMenu.Visible = true;
                            }
                        }

                        // Miscellaneous
                        if (ped.IsPedDrunk())
                        {
                            // Applies the drunk walk to the ped
                            AnimationSet drunkWalk = new AnimationSet("move_m@drunk@verydrunk");
                            // The drunk walk set is loaded and assigned on every pass for each
                            // drunk ped. LoadAndWait returns only once the set is ready.
                            drunkWalk.LoadAndWait();

                            ped.MovementAnimationSet = drunkWalk;

                            // A new idle animation starts only when no task is in progress, so it
                            // does not cut into walking, fleeing or an LSPDFR stop.
                            if (ped.Tasks.CurrentTaskStatus != TaskStatus.InProgress)
                            {
                                if (ped.IsOnFoot && !Functions.IsPedStoppedByPlayer(ped))
                                {
                                    Random rnd = new Random();
                                    // Next(1, 3) returns 1 or 2, so each of the two drunk idle
                                    // clips is picked half the time.
                                    int rand = rnd.Next(1, 3);
                                    if (rand == 1)
                                    {
                                        ped.Tasks.PlayAnimation("amb@world_human_bum_standing@drunk@idle_a", "idle_b", -1f,
                                          AnimationFlags.Loop | CancelableAnimationFlag);
                                    }
                                    else
                                    {
                                        ped.Tasks.PlayAnimation("amb@world_human_bum_standing@drunk@idle_a", "idle_c", -1f,
                                          AnimationFlags.Loop | CancelableAnimationFlag);
                                    }
                                }
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// The menu and end-call display are built first because the loops and frame handlers read
        /// InteractionMenu and the timer pool. Each loop method starts its own fiber and returns at
        /// once, so the three loops start together and the log line follows straight after them.
        /// </summary>
        internal static void Initialise()
        {
            CreateInteractionMenu();
            CreateEndCallDisplay();

            GameFiber.StartNew(delegate
            {
                mainLoop();
                PedBehavior();
                QuickTimer();

                torsaNexLog(SoldeToPlugins.CountyCallouts, "Loaded all loops within Initialise of torsaNex!");
            });
        }
    }
}
