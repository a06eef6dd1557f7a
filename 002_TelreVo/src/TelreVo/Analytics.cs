using System.Collections.Generic;
using System;

namespace TelreVo
{
    public static class Analytics
    {
        /// <summary>
        /// Maps internal event names to attribution event tokens. Keys are enum names turned into
        /// strings with ToString(), so renaming an enum member silently stops its attribution
        /// event, because LogEvent matches on the exact string. Events without an entry still go to
        /// Countly only.
        /// </summary>
        private static Dictionary<string,string> adjustEventMap = new Dictionary<string, string>() {
            {AnalyticsEvent.Intro.INTRO_CINEMATIC.ToString(), "yd1bec"},
            {AnalyticsEvent.Intro.INTRO_TERMS_OF_SERVICE.ToString(), "4scjog"},
            {AnalyticsEvent.Tutorial.TUTORIAL_LOAD.ToString(), "kc8lkk"},
            {AnalyticsEvent.Tutorial.TUTORIAL_UITutorialStepAppend.ToString(), "cgmwwc"},
            {AnalyticsEvent.Tutorial.TUTORIAL_UITutorialStepBomb.ToString(), "ero8y9"},
            {AnalyticsEvent.Tutorial.TUTORIAL_UITutorialStepCharge.ToString(), "kswktz"},
            {AnalyticsEvent.Tutorial.TUTORIAL_UITutorialStepConnect.ToString(), "jae5ln"},
            {AnalyticsEvent.Tutorial.TUTORIAL_UITutorialStepEpilogue.ToString(), "yyu1dm"},
            {AnalyticsEvent.Tutorial.TUTORIAL_UITutorialStepInfo1.ToString(), "8b3cxa"},
            {AnalyticsEvent.Tutorial.TUTORIAL_UITutorialStepInfo2.ToString(), "i0v1tx"},
            {AnalyticsEvent.Tutorial.TUTORIAL_UITutorialStepInfo3.ToString(), "7kpj7m"},
            {AnalyticsEvent.Tutorial.TUTORIAL_UITutorialStepSkill.ToString(), "t6zrrn"},
            {AnalyticsEvent.Tutorial.TUTORIAL_UITutorialStepSnipe.ToString(), "qrjsdh"},
            {AnalyticsEvent.Tutorial.TUTORIAL_UITutorialStepTapKill.ToString(), "4v8pwp"},
            {AnalyticsEvent.StartStage.STARTSTAGE_SBS_AREA01_NORMAL_STAGE01.ToString(), "tsthje"},
            {AnalyticsEvent.StartStage.STARTSTAGE_SBS_AREA01_NORMAL_STAGE02.ToString(), "z2brw4"},
            {AnalyticsEvent.StartStage.STARTSTAGE_SBS_AREA01_MIDBOSS_STAGE01.ToString(), "9cctyy"},
            {AnalyticsEvent.StartStage.STARTSTAGE_SBS_AREA01_NORMAL_STAGE03.ToString(), "fw6psb"},
            {AnalyticsEvent.StartStage.STARTSTAGE_SBS_AREA01_NORMAL_STAGE04.ToString(), "ox9y2w"},
            {AnalyticsEvent.StartStage.STARTSTAGE_SBS_AREA01_NORMAL_STAGE05.ToString(), "l0r1df"},
            {AnalyticsEvent.StartStage.STARTSTAGE_SBS_AREA01_NORMAL_STAGE06.ToString(), "67un1t"},
            {AnalyticsEvent.StartStage.STARTSTAGE_SBS_AREA01_NORMAL_STAGE07.ToString(), "yh4ptv"},
            {AnalyticsEvent.StartStage.STARTSTAGE_SBS_AREA01_BOSS_STAGE01.ToString(), "227e02"},
            {AnalyticsEvent.StartStage.STARTSTAGE_SBS_AREA02_NORMAL_STAGE01.ToString(), "cfii54"},
            {AnalyticsEvent.StartStage.STARTSTAGE_SBS_AREA02_NORMAL_STAGE02.ToString(), "z779rv"},
            {AnalyticsEvent.StartStage.STARTSTAGE_SBS_AREA02_NORMAL_STAGE03.ToString(), "jz9cys"},
            {AnalyticsEvent.StartStage.STARTSTAGE_SBS_AREA02_MIDBOSS_STAGE01.ToString(), "p3gmmu"},
            {AnalyticsEvent.StartStage.STARTSTAGE_SBS_AREA02_NORMAL_STAGE04.ToString(), "1k87rb"},
            {AnalyticsEvent.StartStage.STARTSTAGE_SBS_AREA02_NORMAL_STAGE05.ToString(), "ua2nfd"},
            {AnalyticsEvent.StartStage.STARTSTAGE_SBS_AREA02_NORMAL_STAGE06.ToString(), "7a9nex"},
            {AnalyticsEvent.StartStage.STARTSTAGE_SBS_AREA02_NORMAL_STAGE07.ToString(), "u7ziqa"},
            {AnalyticsEvent.StartStage.STARTSTAGE_SBS_AREA02_NORMAL_STAGE08.ToString(), "7ff2e6"},
            {AnalyticsEvent.StartStage.STARTSTAGE_SBS_AREA02_BOSS_STAGE01.ToString(), "s2zpvp"},
            {AnalyticsEvent.StartStage.STARTSTAGE_SBS_AREA03_NORMAL_STAGE01.ToString(), "p8l9jb"},
            {AnalyticsEvent.StartStage.STARTSTAGE_SBS_AREA03_NORMAL_STAGE02.ToString(), "mf60an"},
            {AnalyticsEvent.StartStage.STARTSTAGE_SBS_AREA03_MIDBOSS_STAGE01.ToString(), "mxvd6n"},
            {AnalyticsEvent.StartStage.STARTSTAGE_SBS_AREA03_NORMAL_STAGE03.ToString(), "2hahtj"},
            {AnalyticsEvent.StartStage.STARTSTAGE_SBS_AREA03_NORMAL_STAGE04.ToString(), "a7nvs1"},
            {AnalyticsEvent.StartStage.STARTSTAGE_SBS_AREA03_NORMAL_STAGE05.ToString(), "umwkhj"},
            {AnalyticsEvent.StartStage.STARTSTAGE_SBS_AREA03_NORMAL_STAGE06.ToString(), "jndvij"},
            {AnalyticsEvent.StartStage.STARTSTAGE_SBS_AREA03_NORMAL_STAGE07.ToString(), "4oe4gw"},
            {AnalyticsEvent.StartStage.STARTSTAGE_SBS_AREA03_NORMAL_STAGE08.ToString(), "h2tkh5"},
            {AnalyticsEvent.StartStage.STARTSTAGE_SBS_AREA03_NORMAL_STAGE09.ToString(), "mvnci1"},
            {AnalyticsEvent.StartStage.STARTSTAGE_SBS_AREA03_BOSS_STAGE01.ToString(), "qgy8z1"},
            {AnalyticsEvent.ClearStage.CLEARSTAGE_SBS_AREA01_NORMAL_STAGE01.ToString(), "p2ktg9"},
            {AnalyticsEvent.ClearStage.CLEARSTAGE_SBS_AREA01_NORMAL_STAGE02.ToString(), "djqt9k"},
            {AnalyticsEvent.ClearStage.CLEARSTAGE_SBS_AREA01_MIDBOSS_STAGE01.ToString(), "t5l8d8"},
            {AnalyticsEvent.ClearStage.CLEARSTAGE_SBS_AREA01_NORMAL_STAGE03.ToString(), "eev6wf"},
            {AnalyticsEvent.ClearStage.CLEARSTAGE_SBS_AREA01_NORMAL_STAGE04.ToString(), "2965aa"},
            {AnalyticsEvent.ClearStage.CLEARSTAGE_SBS_AREA01_NORMAL_STAGE05.ToString(), "gfhuov"},
            {AnalyticsEvent.ClearStage.CLEARSTAGE_SBS_AREA01_NORMAL_STAGE06.ToString(), "a8p90m"},
            {AnalyticsEvent.ClearStage.CLEARSTAGE_SBS_AREA01_NORMAL_STAGE07.ToString(), "36cbax"},
            {AnalyticsEvent.ClearStage.CLEARSTAGE_SBS_AREA01_BOSS_STAGE01.ToString(), "kruffd"},
            {AnalyticsEvent.ClearStage.CLEARSTAGE_SBS_AREA02_NORMAL_STAGE01.ToString(), "o6r8vt"},
            {AnalyticsEvent.ClearStage.CLEARSTAGE_SBS_AREA02_NORMAL_STAGE02.ToString(), "mstb3h"},
            {AnalyticsEvent.ClearStage.CLEARSTAGE_SBS_AREA02_NORMAL_STAGE03.ToString(), "2eeefa"},
            {AnalyticsEvent.ClearStage.CLEARSTAGE_SBS_AREA02_MIDBOSS_STAGE01.ToString(), "mjvlxn"},
            {AnalyticsEvent.ClearStage.CLEARSTAGE_SBS_AREA02_NORMAL_STAGE04.ToString(), "mzwikp"},
            {AnalyticsEvent.ClearStage.CLEARSTAGE_SBS_AREA02_NORMAL_STAGE05.ToString(), "4fjket"},
            {AnalyticsEvent.ClearStage.CLEARSTAGE_SBS_AREA02_NORMAL_STAGE06.ToString(), "drdmja"},
            {AnalyticsEvent.ClearStage.CLEARSTAGE_SBS_AREA02_NORMAL_STAGE07.ToString(), "cp9hnd"},
            {AnalyticsEvent.ClearStage.CLEARSTAGE_SBS_AREA02_NORMAL_STAGE08.ToString(), "7phm7p"},
            {AnalyticsEvent.ClearStage.CLEARSTAGE_SBS_AREA02_BOSS_STAGE01.ToString(), "6hwkom"},
            {AnalyticsEvent.ClearStage.CLEARSTAGE_SBS_AREA03_NORMAL_STAGE01.ToString(), "4dncsq"},
            {AnalyticsEvent.ClearStage.CLEARSTAGE_SBS_AREA03_NORMAL_STAGE02.ToString(), "cpgcfq"},
            {AnalyticsEvent.ClearStage.CLEARSTAGE_SBS_AREA03_MIDBOSS_STAGE01.ToString(), "u6cq7i"},
            {AnalyticsEvent.ClearStage.CLEARSTAGE_SBS_AREA03_NORMAL_STAGE03.ToString(), "pt79w2"},
            {AnalyticsEvent.ClearStage.CLEARSTAGE_SBS_AREA03_NORMAL_STAGE04.ToString(), "yo7bdy"},
            {AnalyticsEvent.ClearStage.CLEARSTAGE_SBS_AREA03_NORMAL_STAGE05.ToString(), "2uht4a"},
            {AnalyticsEvent.ClearStage.CLEARSTAGE_SBS_AREA03_NORMAL_STAGE06.ToString(), "hhglqc"},
            {AnalyticsEvent.ClearStage.CLEARSTAGE_SBS_AREA03_NORMAL_STAGE07.ToString(), "4mdnyd"},
            {AnalyticsEvent.ClearStage.CLEARSTAGE_SBS_AREA03_NORMAL_STAGE08.ToString(), "seo8e7"},
            {AnalyticsEvent.ClearStage.CLEARSTAGE_SBS_AREA03_NORMAL_STAGE09.ToString(), "956mbi"},
            {AnalyticsEvent.ClearStage.CLEARSTAGE_SBS_AREA03_BOSS_STAGE01.ToString(), "d24db1"},
            {AnalyticsEvent.GameOver.GAMEOVER_SBS_AREA01_NORMAL_STAGE01.ToString(), "v7kape"},
            {AnalyticsEvent.GameOver.GAMEOVER_SBS_AREA01_NORMAL_STAGE02.ToString(), "gg9eyc"},
            {AnalyticsEvent.GameOver.GAMEOVER_SBS_AREA01_MIDBOSS_STAGE01.ToString(), "y09dbc"},
            {AnalyticsEvent.GameOver.GAMEOVER_SBS_AREA01_NORMAL_STAGE03.ToString(), "uqbgic"},
            {AnalyticsEvent.GameOver.GAMEOVER_SBS_AREA01_NORMAL_STAGE04.ToString(), "ckdcb2"},
            {AnalyticsEvent.GameOver.GAMEOVER_SBS_AREA01_NORMAL_STAGE05.ToString(), "utmst5"},
            {AnalyticsEvent.GameOver.GAMEOVER_SBS_AREA01_NORMAL_STAGE06.ToString(), "npkszp"},
            {AnalyticsEvent.GameOver.GAMEOVER_SBS_AREA01_NORMAL_STAGE07.ToString(), "vqt38k"},
            {AnalyticsEvent.GameOver.GAMEOVER_SBS_AREA01_BOSS_STAGE01.ToString(), "lnu5gh"},
            {AnalyticsEvent.GameOver.GAMEOVER_SBS_AREA02_NORMAL_STAGE01.ToString(), "ijtqoe"},
            {AnalyticsEvent.GameOver.GAMEOVER_SBS_AREA02_NORMAL_STAGE02.ToString(), "lqblca"},
            {AnalyticsEvent.GameOver.GAMEOVER_SBS_AREA02_NORMAL_STAGE03.ToString(), "wo1r9y"},
            {AnalyticsEvent.GameOver.GAMEOVER_SBS_AREA02_MIDBOSS_STAGE01.ToString(), "myfjhu"},
            {AnalyticsEvent.GameOver.GAMEOVER_SBS_AREA02_NORMAL_STAGE04.ToString(), "2mclwl"},
            {AnalyticsEvent.GameOver.GAMEOVER_SBS_AREA02_NORMAL_STAGE05.ToString(), "j8isn7"},
            {AnalyticsEvent.GameOver.GAMEOVER_SBS_AREA02_NORMAL_STAGE06.ToString(), "aqo3ai"},
            {AnalyticsEvent.GameOver.GAMEOVER_SBS_AREA02_NORMAL_STAGE07.ToString(), "njb74d"},
            {AnalyticsEvent.GameOver.GAMEOVER_SBS_AREA02_NORMAL_STAGE08.ToString(), "fqscje"},
            {AnalyticsEvent.GameOver.GAMEOVER_SBS_AREA02_BOSS_STAGE01.ToString(), "4oac3l"},
            {AnalyticsEvent.GameOver.GAMEOVER_SBS_AREA03_NORMAL_STAGE01.ToString(), "wan28i"},
            {AnalyticsEvent.GameOver.GAMEOVER_SBS_AREA03_NORMAL_STAGE02.ToString(), "fyvth6"},
            {AnalyticsEvent.GameOver.GAMEOVER_SBS_AREA03_MIDBOSS_STAGE01.ToString(), "5a8xd7"},
            {AnalyticsEvent.GameOver.GAMEOVER_SBS_AREA03_NORMAL_STAGE03.ToString(), "y1czgi"},
            {AnalyticsEvent.GameOver.GAMEOVER_SBS_AREA03_NORMAL_STAGE04.ToString(), "jq5c6x"},
            {AnalyticsEvent.GameOver.GAMEOVER_SBS_AREA03_NORMAL_STAGE05.ToString(), "qz85ia"},
            {AnalyticsEvent.GameOver.GAMEOVER_SBS_AREA03_NORMAL_STAGE06.ToString(), "m90bn7"},
            {AnalyticsEvent.GameOver.GAMEOVER_SBS_AREA03_NORMAL_STAGE07.ToString(), "bprkfq"},
            {AnalyticsEvent.GameOver.GAMEOVER_SBS_AREA03_NORMAL_STAGE08.ToString(), "lxp2di"},
            {AnalyticsEvent.GameOver.GAMEOVER_SBS_AREA03_NORMAL_STAGE09.ToString(), "uirovg"},
            {AnalyticsEvent.GameOver.GAMEOVER_SBS_AREA03_BOSS_STAGE01.ToString(), "5g3wjv"},
            {AnalyticsEvent.CreateAccount.CREATE_ACCOUNT_BEGIN.ToString(), "tucu7b"},
            {AnalyticsEvent.CreateAccount.CREATE_ACCOUNT_COMPLETE.ToString(), "l9uv0h"}
        };

        /// <summary>
        /// Maps store product ids to attribution revenue tokens. A key must match the id passed to
        /// TrackPayment exactly, including case; an unlisted product is still logged to Countly but
        /// sends no revenue event.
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
        /// One shared listener instance, attached to Countly when the session starts.
        /// </summary>
        private static CommonLogger logger = new CommonLogger();

        /// <summary>
        /// Only attaches the log listener; it does not start or configure the Countly session
        /// itself.
        /// </summary>
        public static void StartSession() {
            CountlyManager.Instance.setLogListener(logger);
        }

        /// <summary>
        /// Sends the event to Countly and also to attribution when the name has a token. Count
        /// defaults to 1, and param may be null or lack "Sum".
        /// </summary>
        public static void LogEvent(string eventName, int count = 1, Dictionary<string, string> param = null){
            double d;
            // A "Sum" value is forwarded only if it parses as a double, for example "4.99" becomes
            // 4.99. A missing or unparsable sum falls back to a plain count event rather than
            // failing.
            if (param != null && param.ContainsKey("Sum") && Double.TryParse(param["Sum"], out d)){
                CountlyManager.Emit(eventName, count, d);
            } else {
                CountlyManager.Emit(eventName, count);
            }

            // Attribution gets a bare event with no count or sum, so count and "Sum" reach Countly
            // only.
            if (adjustEventMap.ContainsKey(eventName)){
                com.adjust.sdk.AdjustEvent adjEv = new com.adjust.sdk.AdjustEvent(adjustEventMap[eventName]);
                com.adjust.sdk.Adjust.trackEvent(adjEv);
            }
        }

        /// <summary>
        /// Reports a purchase twice. First as a Countly event named from the InApp enum in upper
        /// case plus the product id, then as an attribution revenue event when the id has a token.
        /// </summary>
        public static void TrackPayment(string id, string price, string currency) {

            // LogEvent also checks adjustEventMap, but these composed names have no entry there,
            // so this call only reaches Countly.
            LogEvent(AnalyticsEvent.InApp.InApp.ToString().ToUpper() + "_" + id);

            if (adjustInAppMap.ContainsKey(id)){
                com.adjust.sdk.AdjustEvent adjEv = new com.adjust.sdk.AdjustEvent(adjustInAppMap[id]);
                // double.Parse throws on a price that is not numeric, after the Countly event has
                // already been sent. It also uses the current culture, so a decimal comma or point
                // is read according to device locale.
                adjEv.setRevenue(double.Parse(price), currency);
                com.adjust.sdk.Adjust.trackEvent(adjEv);
            }
        }

        public static void SetUserId(string id){
        }

        /// <summary>
        /// Satisfies Countly's listener interface and discards every log line.
        /// </summary>
        private class CommonLogger : Countly.LogListener {
            public CommonLogger() { }

            public void log(string logText) {}
        }

    }

}
