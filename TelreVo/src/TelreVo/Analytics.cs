/*
 * Forwards game analytics to two libraries: every event name goes to Countly through
 * CountlyManager, and only names found in the lookup tables here are also sent to the Adjust SDK
 * as the mapped token. LogEvent is the shared path, and TrackPayment builds on it by logging a
 * Countly event for the purchase before sending a separate Adjust revenue event. StartSession
 * attaches a private log listener to the CountlyManager instance. All state is held in static
 * read-only-in-practice dictionaries and one listener object, so the class needs no instance and
 * no setup beyond the static initializers.
 */
using System.Collections.Generic;
using System;

namespace TelreVo
{
    public static class Analytics
    {
        /// <summary>
        /// Maps in-game event names to Adjust event tokens; LogEvent looks names up here with
        /// exact, case-sensitive matching, so a name missing from this table still reaches Countly
        /// but produces no Adjust event.
        /// </summary>
        private static Dictionary<string,string> adjustEventMap = new Dictionary<string, string>() {
            {"INTRO_CINEMATIC", "yd1bec"},
            {"INTRO_TERMS_OF_SERVICE", "4scjog"},
            {"TUTORIAL_LOAD", "kc8lkk"},
            {"TUTORIAL_UITutorialStepAppend", "cgmwwc"},
            {"TUTORIAL_UITutorialStepBomb", "ero8y9"},
            {"TUTORIAL_UITutorialStepCharge", "kswktz"},
            {"TUTORIAL_UITutorialStepConnect", "jae5ln"},
            {"TUTORIAL_UITutorialStepEpilogue", "yyu1dm"},
            {"TUTORIAL_UITutorialStepInfo1", "8b3cxa"},
            {"TUTORIAL_UITutorialStepInfo2", "i0v1tx"},
            {"TUTORIAL_UITutorialStepInfo3", "7kpj7m"},
            {"TUTORIAL_UITutorialStepSkill", "t6zrrn"},
            {"TUTORIAL_UITutorialStepSnipe", "qrjsdh"},
            {"TUTORIAL_UITutorialStepTapKill", "4v8pwp"},
            {"STARTSTAGE_SBS_AREA01_NORMAL_STAGE01", "tsthje"},
            {"STARTSTAGE_SBS_AREA01_NORMAL_STAGE02", "z2brw4"},
            {"STARTSTAGE_SBS_AREA01_MIDBOSS_STAGE01", "9cctyy"},
            {"STARTSTAGE_SBS_AREA01_NORMAL_STAGE03", "fw6psb"},
            {"STARTSTAGE_SBS_AREA01_NORMAL_STAGE04", "ox9y2w"},
            {"STARTSTAGE_SBS_AREA01_NORMAL_STAGE05", "l0r1df"},
            {"STARTSTAGE_SBS_AREA01_NORMAL_STAGE06", "67un1t"},
            {"STARTSTAGE_SBS_AREA01_NORMAL_STAGE07", "yh4ptv"},
            {"STARTSTAGE_SBS_AREA01_BOSS_STAGE01", "227e02"},
            {"STARTSTAGE_SBS_AREA02_NORMAL_STAGE01", "cfii54"},
            {"STARTSTAGE_SBS_AREA02_NORMAL_STAGE02", "z779rv"},
            {"STARTSTAGE_SBS_AREA02_NORMAL_STAGE03", "jz9cys"},
            {"STARTSTAGE_SBS_AREA02_MIDBOSS_STAGE01", "p3gmmu"},
            {"STARTSTAGE_SBS_AREA02_NORMAL_STAGE04", "1k87rb"},
            {"STARTSTAGE_SBS_AREA02_NORMAL_STAGE05", "ua2nfd"},
            {"STARTSTAGE_SBS_AREA02_NORMAL_STAGE06", "7a9nex"},
            {"STARTSTAGE_SBS_AREA02_NORMAL_STAGE07", "u7ziqa"},
            {"STARTSTAGE_SBS_AREA02_NORMAL_STAGE08", "7ff2e6"},
            {"STARTSTAGE_SBS_AREA02_BOSS_STAGE01", "s2zpvp"},
            {"STARTSTAGE_SBS_AREA03_NORMAL_STAGE01", "p8l9jb"},
            {"STARTSTAGE_SBS_AREA03_NORMAL_STAGE02", "mf60an"},
            {"STARTSTAGE_SBS_AREA03_MIDBOSS_STAGE01", "mxvd6n"},
            {"STARTSTAGE_SBS_AREA03_NORMAL_STAGE03", "2hahtj"},
            {"STARTSTAGE_SBS_AREA03_NORMAL_STAGE04", "a7nvs1"},
            {"STARTSTAGE_SBS_AREA03_NORMAL_STAGE05", "umwkhj"},
            {"STARTSTAGE_SBS_AREA03_NORMAL_STAGE06", "jndvij"},
            {"STARTSTAGE_SBS_AREA03_NORMAL_STAGE07", "4oe4gw"},
            {"STARTSTAGE_SBS_AREA03_NORMAL_STAGE08", "h2tkh5"},
            {"STARTSTAGE_SBS_AREA03_NORMAL_STAGE09", "mvnci1"},
            {"STARTSTAGE_SBS_AREA03_BOSS_STAGE01", "qgy8z1"},
            {"CLEARSTAGE_SBS_AREA01_NORMAL_STAGE01", "p2ktg9"},
            {"CLEARSTAGE_SBS_AREA01_NORMAL_STAGE02", "djqt9k"},
            {"CLEARSTAGE_SBS_AREA01_MIDBOSS_STAGE01", "t5l8d8"},
            {"CLEARSTAGE_SBS_AREA01_NORMAL_STAGE03", "eev6wf"},
            {"CLEARSTAGE_SBS_AREA01_NORMAL_STAGE04", "2965aa"},
            {"CLEARSTAGE_SBS_AREA01_NORMAL_STAGE05", "gfhuov"},
            {"CLEARSTAGE_SBS_AREA01_NORMAL_STAGE06", "a8p90m"},
            {"CLEARSTAGE_SBS_AREA01_NORMAL_STAGE07", "36cbax"},
            {"CLEARSTAGE_SBS_AREA01_BOSS_STAGE01", "kruffd"},
            {"CLEARSTAGE_SBS_AREA02_NORMAL_STAGE01", "o6r8vt"},
            {"CLEARSTAGE_SBS_AREA02_NORMAL_STAGE02", "mstb3h"},
            {"CLEARSTAGE_SBS_AREA02_NORMAL_STAGE03", "2eeefa"},
            {"CLEARSTAGE_SBS_AREA02_MIDBOSS_STAGE01", "mjvlxn"},
            {"CLEARSTAGE_SBS_AREA02_NORMAL_STAGE04", "mzwikp"},
            {"CLEARSTAGE_SBS_AREA02_NORMAL_STAGE05", "4fjket"},
            {"CLEARSTAGE_SBS_AREA02_NORMAL_STAGE06", "drdmja"},
            {"CLEARSTAGE_SBS_AREA02_NORMAL_STAGE07", "cp9hnd"},
            {"CLEARSTAGE_SBS_AREA02_NORMAL_STAGE08", "7phm7p"},
            {"CLEARSTAGE_SBS_AREA02_BOSS_STAGE01", "6hwkom"},
            {"CLEARSTAGE_SBS_AREA03_NORMAL_STAGE01", "4dncsq"},
            {"CLEARSTAGE_SBS_AREA03_NORMAL_STAGE02", "cpgcfq"},
            {"CLEARSTAGE_SBS_AREA03_MIDBOSS_STAGE01", "u6cq7i"},
            {"CLEARSTAGE_SBS_AREA03_NORMAL_STAGE03", "pt79w2"},
            {"CLEARSTAGE_SBS_AREA03_NORMAL_STAGE04", "yo7bdy"},
            {"CLEARSTAGE_SBS_AREA03_NORMAL_STAGE05", "2uht4a"},
            {"CLEARSTAGE_SBS_AREA03_NORMAL_STAGE06", "hhglqc"},
            {"CLEARSTAGE_SBS_AREA03_NORMAL_STAGE07", "4mdnyd"},
            {"CLEARSTAGE_SBS_AREA03_NORMAL_STAGE08", "seo8e7"},
            {"CLEARSTAGE_SBS_AREA03_NORMAL_STAGE09", "956mbi"},
            {"CLEARSTAGE_SBS_AREA03_BOSS_STAGE01", "d24db1"},
            {"GAMEOVER_SBS_AREA01_NORMAL_STAGE01", "v7kape"},
            {"GAMEOVER_SBS_AREA01_NORMAL_STAGE02", "gg9eyc"},
            {"GAMEOVER_SBS_AREA01_MIDBOSS_STAGE01", "y09dbc"},
            {"GAMEOVER_SBS_AREA01_NORMAL_STAGE03", "uqbgic"},
            {"GAMEOVER_SBS_AREA01_NORMAL_STAGE04", "ckdcb2"},
            {"GAMEOVER_SBS_AREA01_NORMAL_STAGE05", "utmst5"},
            {"GAMEOVER_SBS_AREA01_NORMAL_STAGE06", "npkszp"},
            {"GAMEOVER_SBS_AREA01_NORMAL_STAGE07", "vqt38k"},
            {"GAMEOVER_SBS_AREA01_BOSS_STAGE01", "lnu5gh"},
            {"GAMEOVER_SBS_AREA02_NORMAL_STAGE01", "ijtqoe"},
            {"GAMEOVER_SBS_AREA02_NORMAL_STAGE02", "lqblca"},
            {"GAMEOVER_SBS_AREA02_NORMAL_STAGE03", "wo1r9y"},
            {"GAMEOVER_SBS_AREA02_MIDBOSS_STAGE01", "myfjhu"},
            {"GAMEOVER_SBS_AREA02_NORMAL_STAGE04", "2mclwl"},
            {"GAMEOVER_SBS_AREA02_NORMAL_STAGE05", "j8isn7"},
            {"GAMEOVER_SBS_AREA02_NORMAL_STAGE06", "aqo3ai"},
            {"GAMEOVER_SBS_AREA02_NORMAL_STAGE07", "njb74d"},
            {"GAMEOVER_SBS_AREA02_NORMAL_STAGE08", "fqscje"},
            {"GAMEOVER_SBS_AREA02_BOSS_STAGE01", "4oac3l"},
            {"GAMEOVER_SBS_AREA03_NORMAL_STAGE01", "wan28i"},
            {"GAMEOVER_SBS_AREA03_NORMAL_STAGE02", "fyvth6"},
            {"GAMEOVER_SBS_AREA03_MIDBOSS_STAGE01", "5a8xd7"},
            {"GAMEOVER_SBS_AREA03_NORMAL_STAGE03", "y1czgi"},
            {"GAMEOVER_SBS_AREA03_NORMAL_STAGE04", "jq5c6x"},
            {"GAMEOVER_SBS_AREA03_NORMAL_STAGE05", "qz85ia"},
            {"GAMEOVER_SBS_AREA03_NORMAL_STAGE06", "m90bn7"},
            {"GAMEOVER_SBS_AREA03_NORMAL_STAGE07", "bprkfq"},
            {"GAMEOVER_SBS_AREA03_NORMAL_STAGE08", "lxp2di"},
            {"GAMEOVER_SBS_AREA03_NORMAL_STAGE09", "uirovg"},
            {"GAMEOVER_SBS_AREA03_BOSS_STAGE01", "5g3wjv"},
            {"CREATE_ACCOUNT_BEGIN", "tucu7b"},
            {"CREATE_ACCOUNT_COMPLETE", "l9uv0h"}
        };

        /// <summary>
        /// Maps store product ids to Adjust event tokens for purchases; TrackPayment only sends an
        /// Adjust revenue event for ids listed here.
        /// </summary>
        private static Dictionary<string,string> adjustInAppMap = new Dictionary<string,string>() {
            {"sg.telrevo.chubi.shp_diamond_pack_000", "842paf"},
            {"sg.telrevo.chubi.shp_diamond_pack_001", "bqztb5"},
            {"sg.telrevo.chubi.shp_diamond_pack_002", "sork3m"},
            {"sg.telrevo.chubi.shp_diamond_pack_003", "44gm19"},
            {"sg.telrevo.chubi.shp_diamond_pack_004", "ix5zh3"},
            {"sg.telrevo.chubi.shp_diamond_pack_005", "kw3j5p"}
        };

        /// <summary>
        /// Single listener instance shared for the whole process and handed to CountlyManager in
        /// StartSession.
        /// </summary>
        private static CommonLogger logger = new CommonLogger();

        /// <summary>
        /// Registers the shared listener with the CountlyManager singleton; it touches neither
        /// event table, so LogEvent works whether or not this ran first.
        /// </summary>
        public static void StartSession() {
            CountlyManager.Instance.setLogListener(logger);
        }

        /// <summary>
        /// Sends the event to Countly, attaching a numeric sum when the parameters carry one, then
        /// sends at most one Adjust event for the same name; count only affects the Countly call,
        /// so an Adjust event is tracked once per call whatever count is.
        /// </summary>
        public static void LogEvent(string eventName, int count = 1, Dictionary<string, string> param = null){
            double d;
            // The sum is used only when param exists, has the exact key "Sum" and its value parses
            // as a double; for example "Sum" = "4.99" emits (name, count, 4.99), while "Sum" =
            // "abc" or a missing key falls through to the emit without a sum, and other keys are
            // ignored.
            if (param != null && param.ContainsKey("Sum") && Double.TryParse(param["Sum"], out d)){
                CountlyManager.Emit(eventName, count, d);
            } else {
                CountlyManager.Emit(eventName, count);
            }

            // Looked up by the full event name, so e.g. "TUTORIAL_LOAD" is mapped to its token and
            // sent, while any unlisted name is sent to Countly only.
            if (adjustEventMap.ContainsKey(eventName)){
                com.adjust.sdk.AdjustEvent adjEv = new com.adjust.sdk.AdjustEvent(adjustEventMap[eventName]);
                com.adjust.sdk.Adjust.trackEvent(adjEv);
            }
        }

        /// <summary>
        /// Records a purchase in two steps: a Countly event named after the product id, then, for
        /// product ids in adjustInAppMap, an Adjust event carrying the price as revenue in the
        /// given currency.
        /// </summary>
        public static void TrackPayment(string id, string price, string currency) {

            // The enum name is upper-cased and joined to the id, so InApp with id
            // "sg.telrevo.chubi.shp_diamond_pack_000" gives
            // "INAPP_sg.telrevo.chubi.shp_diamond_pack_000"; that name is not in adjustEventMap,
            // so this call reaches Countly only and the Adjust side is handled below.
            LogEvent(AnalyticsEvent.InApp.ToString().ToUpper() + "_" + id);

            if (adjustInAppMap.ContainsKey(id)){
                com.adjust.sdk.AdjustEvent adjEv = new com.adjust.sdk.AdjustEvent(adjustInAppMap[id]);
                // Parses price with the current culture, so price must be a plain number string
                // such as "1.99"; a non-numeric price throws here, after the Countly event was
                // already sent and before the Adjust event is tracked.
                adjEv.setRevenue(double.Parse(price), currency);
                com.adjust.sdk.Adjust.trackEvent(adjEv);
            }
        }

        public static void SetUserId(string id){
        }

        /// <summary>
        /// Implements Countly.LogListener so an instance can be passed to setLogListener in
        /// StartSession.
        /// </summary>
        private class CommonLogger : Countly.LogListener {
            public CommonLogger() { }

            public void log(string logText) {}
        }

    }

}
