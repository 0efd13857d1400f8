/*
 * Resolves named images and text constants for the app's screens, reading rows from the ZIMAGES
 * and ZTEXTCONST tables through the injected persistence and preferring rows for the current
 * settings group over group 0 rows. GetInstance builds the instance that the static Images and
 * TextConstants classes reach through Current, so it must run before any of their members are
 * used. Images come back either as file paths or as base64 strings; a file path points to a file
 * written into the data folder from stored bytes, or copied from a bundled PNG asset when no row
 * matches. File paths and text values are cached per instance under trimmed, upper-cased names.
 * Text constants expand nested {{{NAME}}} references before they are cached, and
 * RenderEmbededImages turns image placeholders in HTML into data URIs or scheme URLs.
 */
using CommonLibrary.Extensions;
using CommonLibrary.FileSystem;
using DrareVia.Core.Contracts.Persistence;
using DrareVia.Core.Contracts.Repositories;
using DrareVia.Core.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace DrareVia.Core.Ralrevia
{
    /// <summary>
    /// Holds the two caches and the injected services. The nested Images and TextConstants classes
    /// are static front ends that forward every lookup to the instance held in Current.
    /// </summary>
    public class RalreviaHelper
    {
        // the reason this cache is no longer static is that it was causing a weird bug.
        // because appData is injected, it can be different from test to test.  When statics are around, this causes problems.
        // it also may cause problems if the user resets the cache.
        private Dictionary<string, string> imageFileNameCache;
        /// <summary>
        /// Keys are trimmed, upper-cased constant names and values are fully expanded text. An
        /// empty string is stored for a name with no usable row, so a missing constant is queried
        /// only once. ResetImageFileNameCache leaves this map alone; only a new instance from
        /// GetInstance starts with it empty.
        /// </summary>
        private Dictionary<string, string> textConstantCache;

        /// <summary>
        /// Supplies the assets folder and data folder paths used by the image methods, and
        /// post-processes each file created in the data folder.
        /// </summary>
        private ApplicationData applicationData;
        /// <summary>
        /// Runs SQL with positional ? placeholders and returns rows as TextConstantListEntry or
        /// ImageListEntry objects, either as arrays or as a single row.
        /// </summary>
        private IDSPersistence persistence;
        /// <summary>
        /// Its GroupId is read at each query and selects the group-specific rows that are preferred
        /// over group 0 rows.
        /// </summary>
        private ISettingsRepository settingsRepository;
        /// <summary>
        /// Overwritten by every GetInstance call, so the static front ends always use the most
        /// recently created instance and its caches.
        /// </summary>
        private static RalreviaHelper _current;

        // base sql for the images.
        private string baseSql = "SELECT ZID, ZGROUPID, ZDESC, ZFILENAME, ZBINIMAGE FROM ZIMAGES ";
        /// <summary>
        /// Matches {{{NAME}}} with optional whitespace inside the braces and captures the word
        /// characters. For example, "{{{ HTMLHEADER }}}" gives group 1 = "HTMLHEADER", which
        /// GetTextConstant looks up recursively.
        /// </summary>
        private Regex rxEmbeddedConstant = new Regex(@"\{\{\{\s*(\w+)\s*\}\}\}");

        /// <summary>
        /// Data URI prefix for the base64 output of GetBase64Image. The png media type is fixed and
        /// is used whatever bytes the image row holds.
        /// </summary>
        private static string base64SrcTemplate = "data:image/png;base64,{0}";

        /// <summary>
        /// Row shape for GetEntriesForTextConstantName; the property names are the column names it
        /// selects. ZLASTMOD is kept as text and parsed only in GetTextConstantLastMod.
        /// </summary>
        private class TextConstantListEntry
        {
            public int? ZGROUPID { get; set; }
            public string ZCONSTVALUE { get; set; }
            public string ZLASTMOD { get; set; }
        }

        /// <summary>
        /// Row shape for every query built on baseSql, with property names matching its selected
        /// columns. ZBINIMAGE may be null and is checked before any file is written or any base64
        /// string is built.
        /// </summary>
        private class ImageListEntry
        {
            // be strict about what to fetch and what not to fetch.  There is LOTS of binary data here.
            public int ZID { get; set; }
            public int? ZGROUPID { get; set; }
            public string ZDESC { get; set; }
            public string ZFILENAME { get; set; }
            public byte[] ZBINIMAGE { get; set; }
        }

        /// <summary>
        /// GetInstance sets the service fields in an object initializer, which runs after this
        /// constructor, so both caches exist before any lookup can happen.
        /// </summary>
        public RalreviaHelper()
        {
            // constructor - not strictly necessary, but we have initialization to do.
            imageFileNameCache = new Dictionary<string, string>();
            textConstantCache = new Dictionary<string, string>();
        }

        /// <summary>
        /// Gives the nested static classes their instance. It throws InvalidOperationException
        /// until GetInstance has run at least once.
        /// </summary>
        public static RalreviaHelper Current
        {
            get
            {
                if (_current == null)
                {
                    throw new InvalidOperationException("RalreviaHelper has not been initialized. Call GetInstance() first.");
                }
                return _current;
            }
        }

        /// <summary>
        /// Creates a fresh instance with empty caches and publishes it as Current. Earlier
        /// instances keep working for holders of a direct reference, but the static front ends no
        /// longer see them.
        /// </summary>
        public static RalreviaHelper GetInstance(ApplicationData applicationData, IDSPersistence persistence, ISettingsRepository settingsRepository)
        {
            var result = new RalreviaHelper()
            {
                applicationData = applicationData, 
                persistence = persistence,
                settingsRepository = settingsRepository
            };
            // Publishing happens before returning, so Current is already usable when the caller
            // receives the result.
            _current = result;
            return result;
        }

        /// <summary>
        /// Clears only the name-to-path map; files already written to the data folder stay on disk.
        /// The next lookup of each name queries the table again and rewrites or recopies the file.
        /// </summary>
        public void ResetImageFileNameCache()
        {
            if (imageFileNameCache != null)
            {
                imageFileNameCache.Clear();
            }
        }

        /// <summary>
        /// Not cached: every call runs the text constant query. The first row is used, which is the
        /// group-specific row when there is one. The result is null when there is no row or when
        /// ZLASTMOD does not parse as a date under the current culture.
        /// </summary>
        public DateTime? GetTextConstantLastMod(string textConstantName)
        {
            DateTime? result = null;
            TextConstantListEntry[] entries = this.GetEntriesForTextConstantName(textConstantName);
            DateTime lastMod;
            if (entries.Length > 0 && DateTime.TryParse(entries[0].ZLASTMOD, out lastMod))
            {
                result = lastMod;
            }
            return result;
        }

        /// <summary>
        /// Static access to images by name or id. Every member forwards to the Current instance, so
        /// each one throws until GetInstance has been called.
        /// </summary>
        public class Images
        {
            private static RalreviaHelper GetRalreviaHelper()
            {
                return RalreviaHelper.Current;
            }

            /// <summary>
            /// The lower-case name is upper-cased by GetImageFileName, so this looks up CHECKMARK.
            /// When no row matches, the bundled asset it copies is CHECKMARK.png.
            /// </summary>
            public static string CHECKMARK
            {
                get
                {
                    return RalreviaHelper.Images.ForName("checkmark");
                }
            }

            /// <summary>
            /// Property names double as image names. These XF_ entries pass names that are already
            /// upper case, so the normalization does not change them.
            /// </summary>
            public static string XF_CHECKED
            {
                get
                {
                    return RalreviaHelper.Images.ForName("XF_CHECKED");
                }
            }

            public static string XF_UNCHECKED
            {
                get
                {
                    return RalreviaHelper.Images.ForName("XF_UNCHECKED");
                }
            }

            public static string XF_FLAG_OFF_QUESTION
            {
                get
                {
                    return RalreviaHelper.Images.ForName("XF_FLAG_OFF_QUESTION");
                }
            }

            public static string XF_FLAG_ON_QUESTION
            {
                get
                {
                    return RalreviaHelper.Images.ForName("XF_FLAG_ON_QUESTION");
                }
            }

            public static string XF_QUESTION_ANSWER
            {
                get
                {
                    return RalreviaHelper.Images.ForName("XF_QUESTION_ANSWER");
                }
            }

            public static string XF_ANSWER_QUESTION
            {
                get
                {
                    return RalreviaHelper.Images.ForName("XF_ANSWER_QUESTION");
                }
            }

            /// <summary>
            /// Returns the ZDESC of the row with this ZID, or empty when there is none. The lookup
            /// does not filter by group.
            /// </summary>
            public static string NameForId(int id)
            {
                return GetRalreviaHelper().GetImageName(id);
            }

            /// <summary>
            /// Returns a cached file path, or empty when neither the table nor the assets have the
            /// image.
            /// </summary>
            public static string ForName(string name)
            {
                return GetRalreviaHelper().GetImageFileName(name);
            }

            /// <summary>
            /// Uncached by id: each call queries the row and writes its bytes to the data folder
            /// again. It returns empty when there is no row with that id.
            /// </summary>
            public static string ForId(int id)
            {
                return GetRalreviaHelper().GetImageFileName(id);
            }

            /// <summary>
            /// Base64 of the stored bytes for this id, or empty. Bundled assets are never consulted
            /// on this path.
            /// </summary>
            public static string ToBase64(int id)
            {
                return GetRalreviaHelper().GetBase64Image(id);
            }

            /// <summary>
            /// Uses only the Id of the passed Image, so entry must not be null.
            /// </summary>
            public static string ToBase64(Image entry)
            {
                return GetRalreviaHelper().GetBase64Image(entry.Id);
            }

            /// <summary>
            /// The name must not be null, because GetBase64Image(string) calls Trim on it before
            /// the query.
            /// </summary>
            public static string ToBase64(string name)
            {
                return GetRalreviaHelper().GetBase64Image(name);
            }

            /// <summary>
            /// An empty schemeName selects base64 data URIs; any other value selects scheme URLs
            /// built from written file paths.
            /// </summary>
            public static string RenderEmbeded(string html, string schemeName = "")
            {
                return GetRalreviaHelper().RenderEmbededImages(html, schemeName);
            }
        }

        /// <summary>
        /// Holds two kinds of members. Some return fixed strings that nothing can override. Others
        /// go through GetTextOrDefault, so a non-blank value stored under the same name in
        /// ZTEXTCONST replaces the built-in default.
        /// </summary>
        public class TextConstants
        {
            private static RalreviaHelper GetRalreviaHelper()
            {
                return RalreviaHelper.Current;
            }

            /// <summary>
            /// ForName("HOWTOUSE") gives the stored text, or failing that a TextConstants property
            /// named HOWTOUSE, or empty. For example, "{{HTMLHEADER}} Using the software" becomes
            /// "&lt;img src='{{HTMLHEADER}}' /&gt; Using the app". RenderEmbeded then turns
            /// {{HTMLHEADER}} into a base64 data URI for the image named HTMLHEADER.
            /// </summary>
            public static string HOWTOUSEHTML
            {
                get
                {
                    // string.Replace is ordinal and case-sensitive. Every lower-case "software"
                    // becomes "app", including inside longer words and inside markup.
                    string result = RalreviaHelper.TextConstants.ForName("HOWTOUSE")
                        .Replace("{{HTMLHEADER}}", "<img src='{{HTMLHEADER}}' />")
                        .Replace("software", "app");
                    // Empty text skips rendering, so the getter returns an empty string rather
                    // than running three regex passes over nothing.
                    if (result != String.Empty)
                    {
                        result = RalreviaHelper.Images.RenderEmbeded(result);
                    }
                    return result;
                }
            }

            /// <summary>
            /// Fixed text: it is not read from the table, so a stored row with this name has no
            /// effect here.
            /// </summary>
            public static string HOW_TO_USE_TITLE
            {
                get
                {
                    return "How to use the app";
                }
            }

            /// <summary>
            /// ForName would fall back to this same property and so call this getter again, which
            /// is why the text is read through GetTextOrDefault.
            /// </summary>
            public static string CHECKRIDECHECKLIST
            {
                get
                {
                    // This follows the same steps as HOWTOUSEHTML: wrap the header token in an img
                    // tag, then render embedded images. The text is read without ForName's fallback
                    // to the property of the same name, which is this one.
                    string result = GetTextOrDefault("CHECKRIDECHECKLIST", String.Empty)
                        .Replace("{{HTMLHEADER}}", "<img src='{{HTMLHEADER}}' />")
                        .Replace("software", "app");
                    // Same guard as in HOWTOUSEHTML: rendering runs only when there is text to
                    // render.
                    if (result != String.Empty)
                    {
                        result = RalreviaHelper.Images.RenderEmbeded(result);
                    }
                    return result;
                }
            }

            /// <summary>
            /// This property and the fixed-text properties after it down to CLOUD_SESSION_SIGNUP
            /// ignore the table. Only the ones that call GetTextOrDefault can be overridden.
            /// </summary>
            public static string REDOWNLOAD_ALL
            {
                get
                {
                    return "Are you sure you want to re-download the latest version of all of the learning content? This can be a useful alternative if you are finding that the regular update is not working for you, but it can take quite some time as the data to download can be as much as several hundred megabytes. We recommend that you do this only if you have both time and a solid and fast Internet connection.";
                }
            }

            public static string DATA_IS_UPTODATE
            {
                get
                {
                    return "Data is up to date.";
                }
            }
            public static string UPDATE_SUCCESSFULL
            {
                get
                {
                    return "Excellent! Updates were successfully downloaded and applied.";
                }
            }
            public static string SESSION_SUCCESSFULLY_SAVED
            {
                get
                {
                    return "The session was successfully saved.";
                }
            }
            public static string ANY_QUESTION_AVAILABLE_WARNING
            {
                get
                {
                    return "There don't seem to be any questions available that match the selections you've made on this screen.";
                }
            }
            public static string ANY_CHAPTER_SELECTED_WARNING
            {
                get
                {
                    return "You have not selected any chapters. Please select at least one of them.";
                }
            }
            public static string CUSTOM_AIRCRAFT_FILL
            {
                get
                {
                    return "Please fill name and settings for the custom aircraft on the next screen.";
                }
            }
            public static string EMPTY_AIRCRAFT_NAME
            {
                get
                {
                    return "You have not entered the name (type) of your aircraft.";
                }
            }
            public static string RESUME_STUDY_SESSION
            {
                get
                {
                    return "Do you want to resume your saved session?";
                }
            }
            public static string EXIT_STUDY_SESSION
            {
                get
                {
                    return "Do you want to exit this session?";
                }
            }
            public static string PRESENTATION_OPTIONS_TITLE
            {
                get
                {
                    return "Presentation Options";
                }
            }
            public static string PRESENTATION_OPTIONS_TEXT
            {
                get
                {
                    return "You can use the options here to modify how you'd like the app to display items to you.\n\nOne thing that we get asked about regularly is the 'easy/neutral/hard' settings.  Please make sure you know how this works: Our editors DO NOT categorize data in this program as easy/neutral/hard.  Rather, everything is set to 'Neutral' when you first install the app.  Any given question will only switch to 'easy' or 'hard' IF AND ONLY IF YOU EXPLICITLY TELL IT TO by clicking on easy/hard (or again back to neutral) in the testing screen.  You can use this to self-sort the questions as you see fit.";
                }
            }
            public static string COMPLEXITY_HELP_TITLE
            {
                get
                {
                    return "About Easy/Neutral/Hard";
                }
            }
            public static string COMPLEXITY_HELP_TEXT
            {
                get
                {
                    return "Please make sure you know how this works. Our editors DO NOT categorize data in this program as easy/neutral/hard.  Rather, everything is set to 'Neutral' when you first install the app.  Any given will only switch to 'easy' or 'hard' IF AND ONLY IF YOU EXPLICITLY TELL IT TO by clicking on easy/hard (or again back to neutral) as you see here.  You can use this to self-sort the questions as you see fit.  In the options screen (the screen before this one), then you can, for example, tell it to show you only questions that you have marked as 'hard.'";
                }
            }
            public static string AT_LEAST_ONCE_CONGRATULATION
            {
                get
                {
                    return "Congratulations!<br/><br/>You have seen each question at least once.";
                }
            }
            public static string SYNC_SESSIONS_HELP_TEXT
            {
                get
                {
                    return "You can save and load sessions either to this local device or to our internet cloud servers. The advantage of saving them to the cloud is that you can then load the sessions from other compatible devices on which you have this app running.  On some devices, you may need to register for a free account to load/save your sessions via the cloud.   Our cloud servers may not be available all the time; please plan accordingly.";
                }
            }
            public static string DELETE_SESSION_CONFIRMATION
            {
                get
                {
                    return "Are you sure you want to delete this saved session?";
                }
            }
            public static string CLOUD_REACHABILITY_MESSAGE
            {
                get
                {
                    return "Unfortunately, I was not able to reach the cloud servers.  Please check your internet connection.  If you're sure this device is connected to the internet, you may have a firewall or other security mechanisms preventing our app from seeing the web.   Finally, occasionally our cloud servers may be down briefly for maintenance.  Please try again a bit later if you think this is the case.  However, by far the most likely reason that you are seeing this message is that you are not currently connected to the internet.";
                }
            }
            public static string CLOUD_SESSION_USER_CREDENTIALS
            {
                get
                {
                    return "In order to load or save sessions to our internet cloud for potential use on other devices, it's required that you identify yourself to the system.   Please register your details in order to enable this functionality.";
                }
            }
            public static string LOGOUT_ALERT
            {
                get
                {
                    return "Are you sure you want to log out of Raldavia Cloud Services?  This will mean that you will not be able to save sessions, status, and results across devices.";
                }
            }
            public static string CLOUD_SYNC_ERROR
            {
                get
                {
                    return "Unfortunately, I'm unable to synchronize your cloud sessions due to a permission issue on this device.  You may have 'security' or other apps interfering with the normal operation of this app.   Please check this and try again.  This is a highly unusual error and unlikely one that our support team will be able to help you with as it will be highly specific to your device.";
                }
            }
            public static string CLOUD_SESSION_IS_NOT_AVAILABLE
            {
                get
                {
                    return "Unfortunately, I was unable to find the requested cloud session on our internet servers. This is an unusual error and we do apologize, but it seems that this session is not available and cannot be recovered.";
                }
            }
            public static string LOGOUT_SUCCESSFULL
            {
                get
                {
                    return "You have successfully logged out of Raldavia Cloud Services";
                }
            }
            /// <summary>
            /// Returns the stored title when it is non-blank, otherwise "INFO".
            /// CLOCKWISE_COUNTERCLOCKWISE_TITLE uses the same pattern.
            /// </summary>
            public static string RR_OPTIONS_HELP_TITLE
            {
                get
                {
                    return RalreviaHelper.TextConstants.GetTextOrDefault("RR_OPTIONS_HELP_TITLE", "INFO");
                }
            }
            public static string RR_OPTIONS_HELP
            {
                get
                {
                    // The default text is concatenated on every get. The table is still queried
                    // only the first time, because GetTextConstant caches the stored value, even
                    // when that value is empty.
                    string def = "The options presented here allow you to zero-in on particular question / flashcard content. " +
                                  "<P>The following help text presented below is generic: not all options are available on all platforms and for all titles.  We ask you to therefore please ignore any items below that do not appear in your title. " +
                                  "<P>\"Cycle Through Cards / Questions\" means that the your study session will be infinite.That is, once you reach the 'end' of question/ card list for the set of questions / cards you have selected, it will start at the beginning again.This allows you to study continuously without interruption.Please note that certain devices, especially mobile devices, are not really designed to have apps running indefinitely.Because of this, you may find that your device OS may reset or restart the app during extremely long sessions at times.Whether or not this happens to you depends on many factors including the specifics of your device and possibly its power - saving features, how many other apps you have running and how often you switch between them, the amount of free memory you have, and more.  If you find the app resetting, we recommend that you don't turn on this cycle options and restrict yourself to \"manageable\" question pool sizes.  The data content in this app is quite large and it may be a lot of work for certain devices to keep up with it - this is usually a non-issue for most users, but we thought we'd mention this in case it is for you. " +
                                  "<P>\"Random order\" means that the cards / questions selected will be presented in random order rather than their usual fixed (but arbitrary) order. " +
                                  "<P>\"Text Search\" allows you to search all of the questions/ cards by a given piece of text.    For example, if you type \"thunderstorm\"(without the double quotes), only questions/ cards containing that term will be shown. " +
                                  "<P>\"Show Flagged/Starred/Marked only\" limits the question / card list to only those questions / cards that you have \"flagged\" / \"starred\" elsewhere in the app. This can be thought of as a \"my favorite questions\" list. " +
                                  "<P>Please note that options on this page and others are combined in an exclusive way.For example, if you select \"flagged only\", enter \"runway\" into the text search, and then on the chapter/ subject screen select only the \"aerodynamics\" chapter, then the app will only search for questions / cards that satisfy ALL of these criteria.If there are many criteria specified, such as in this example, there is of course correspondingly a larger chance that there will be only a very limited number or none at all results to your search. " +
                                  "<P>If you are finding that the system is returning far fewer results that you expect, you probably have some filtering option set that you have missed.To get the most questions, do things like setting flagged questions only to OFF, the text search to empty(make sure you are not searching on some text), and make sure you select all chapters on the chapter select screen (this may require you to scroll down the chapter page). " +
                                  "<P>In some but not all versions of this app, you may also have the option to select only questions that you have designated as \"easy\", \"neutral\"(or medium) and \"hard.\"  Again, this relatively minor option does not appear in all versions of the app.In versions that have this, this works like this: when you first get the app, all questions are marked as \"medium>\"  As you use the app, you have the option of marking individual questions as 'easy', 'medium', and 'hard' as you like and then when you start a new session you can filter the questions based on this.we introduced this feature some time ago based on users requests but our metrics show that in practice users rarely use this feature, so we are in the process of depreciating it and it may disappear from future versions entirely. " +
                                  "<P>In some versions of this app, you have the option of selecting a specific aircraft on this screen.You can then customize this aircraft further by clicking the little \"customize\" aircraft sub-button.Again, this does not appear in all versions of the app or in all titles. ";
                    // A stored value that is whitespace only counts as absent, so the long default
                    // is returned in that case.
                    return RalreviaHelper.TextConstants.GetTextOrDefault("RR_OPTIONS_HELP", def);
                }
            }
            public static string CLOCKWISE_COUNTERCLOCKWISE_TITLE
            {
                get
                {
                    return RalreviaHelper.TextConstants.GetTextOrDefault("CLOCKWISE_COUNTERCLOCKWISE_TITLE", "INFO");
                }
            }
            public static string CLOCKWISE_COUNTERCLOCKWISE
            {
                get
                {
                    // Default shown when no stored text exists; the paragraph breaks are written
                    // as literal <P> tags in the string.
                    string def = "Some helicopters have main rotors that turn counterclockwise when viewed from above.  Others have main rotor systems that turn clockwise. " + 
                                  "<P>DrareVia will alter its questions and answers based on what you select here in order to help you prepare for training in your helicopter. " +
                                  "<P>If you don't know what to select, then COUNTERCLOCKWISE is most likely to be correct.   Common training helicopters such as those produced by Sikorsky, Bell, and Robinson feature counterclockwise main rotor systems. " +
                                  "<P>Please note that no matter what you choose, only the text will dynamically change.the images and figures used to illustrate points will generally if not always refer to counterclockwise systems.";
                    return RalreviaHelper.TextConstants.GetTextOrDefault("CLOCKWISE_COUNTERCLOCKWISE", def);
                }
            }
            public static string SYNC_SUCCESSFUL
            {
                get
                {
                    return "Success!  Synchronization complete.";
                }
            }
            public static string CLOUD_SESSION_SIGNUP
            {
                get
                {
                    return "This feature requires cloud access.  Please sign in to or create a cloud account to use this feature.";
                }
            }
            /// <summary>
            /// The URL can be replaced per group by a stored row with this name.
            /// </summary>
            public static string CONFETTI_URL
            {
                get
                {
                    return RalreviaHelper.TextConstants.GetTextOrDefault("CONFETTI_URL", "http://www.vendor-software.example/script/confetti.asp");
                }
            }
            public static string NOT_VALID_CONFETTI_ALERT
            {
                get
                {
                    // HTML default built from concatenated paragraphs; it is used only when the
                    // table has no non-blank value.
                    String def = "<p> PLEASE READ THIS CAREFULLY!!! </p>" +
                        "<p> Whatever you just pasted into the 'confetti' box was NOT your unlock confetti." +
                        " Please make sure that you are not pasting your unlock code / keycode, which is a different thing altogether, into the box.  " +
                        "If you have pasted this, then what you have done is gone through the unlock process too fast without reading the directions." +
                        "Please SLOW DOWN and read the directions carefully and you should be fine." +
                        "If you really can't figure it out, please contact us via the helpdesk on our website and EXPLAIN THE SITUATION IN  " +
                        "DETAIL and we'll be happy to help.</p>";
                    return RalreviaHelper.TextConstants.GetTextOrDefault("NOT_VALID_CONFETTI_ALERT", def);
                }
            }

            public static string BUY_NOW_URL
            {
                get
                {
                    return RalreviaHelper.TextConstants.GetTextOrDefault("BUY_NOW_URL", "http://www.vendor.example/PRODUCTS/DrareVia/order.asp");
                }
            }

            /// <summary>
            /// A new array is built on each get, so a caller that changes its copy does not affect
            /// later reads. ForName cannot return this property: its cast to string throws for an
            /// array.
            /// </summary>
            public static string[] AVAILABLE_GROUPS
            {
                get
                {
                    return new string[] {
                        "OAT", // airline transport rating
                        "OCP", // commercial pilot
                        "OFI", // flight instructor
                        "OIR", // instrument rating
                        "OME", // multi-engine airplane
                        "OPR", // private pilot
                        "OSP", // sport pilot
                        "OTW", // transition/transition to multi-engine turbo-jet . 
                        "OHI", // helicopter instructor
                        "OHP", // helicopter private / recreational pilot
                        "OHF", // FAR/AIM helicopter
                        "OGL", // gromit / glider / lighter-than-air / balloon
                        "OBP"  //  Bush PIlot
                    };
                }
            }

            public static string NEW_VERSION_AVAILABLE_MESSAGE
            {
                get
                {

                    // The <%VERSION%> token is returned unchanged by this getter. If this text
                    // went through RenderEmbededImages, its first pass would treat VERSION as an
                    // image alias and replace the token.
                    return RalreviaHelper.TextConstants.GetTextOrDefault("NEW_VERSION_AVAILABLE_MESSAGE", 
                        "<p>A newer version (<%VERSION%>) of the app itself is available. " + 
                        "It is required to get the latest version of the app itself before you " + 
                        "can get any available content updates.</p>"+
                        "<p> Would you like to download and install the latest version of the app itself now ?</p>");
                }
            }

            public static string UPDATE_CONFIRMATION_MESSAGE
            {
                get
                {
                    return RalreviaHelper.TextConstants.GetTextOrDefault("UPDATE_CONFIRMATION_MESSAGE", "Are you sure you want to update/install the following items?");
                }
            }

            public static string TEST_GROUP_SUCCESFULLY_INSTALLED
            {
                get
                {
                    return RalreviaHelper.TextConstants.GetTextOrDefault("TEST_GROUP_SUCCESFULLY_INSTALLED", "Awesome!  The test group was successfully installed.");
                }
            }

            public static string CLOUD_SESSION_DEMO_MESSAGE
            {
                get
                {
                    return RalreviaHelper.TextConstants.GetTextOrDefault("CLOUD_SESSION_DEMO_MESSAGE", "Thank you for checking out our app!  This app allows you to save sessions to our internet (cloud) servers. So that can load and resume them on different devices.  However, this feature is not available in demo mode."); 
                }
            }

            public static string REGISTERED_INFO_TITLE_1
            {
                get
                {
                    return RalreviaHelper.TextConstants.GetTextOrDefault("REGISTERED_INFO_TITLE_1", "Registered to and for the exclusive use of:");
                }
            }

            public static string REGISTERED_INFO_TITLE_2
            {
                get
                {
                    return RalreviaHelper.TextConstants.GetTextOrDefault("REGISTERED_INFO_TITLE_2", "Registered user of title(s) in this app:");
                }
            }

            public static string REGISTERED_INFO_COPYRIGHT
            {
                get
                {
                    return RalreviaHelper.TextConstants.GetTextOrDefault("REGISTERED_INFO_COPYRIGHT", "Use of this app is subject to copyright law, license agreements, and other conditions. Unauthorized use, transfer, or distribution is strictly prohibited.");
                }
            }

            public static string DEMO_MODE_WARNING
            {
                get
                {
                    // Default HTML with inline <b> tags; the stored row with the same name takes
                    // precedence when it is non-blank.
                    String def = "<b>Warning!</b> You currently have access to only 5 % or less of the total available oral " +
                                 " exam / transition preparedness questions available in this software for this test bank." +
                                 " This is <b>not enough</b> to adequately prepare you for your checkride oral / transition course." +
                                 " But don't worry - getting access to the rest of the questions is fast and inexpensive." +
                                 " Click on the 'demo mode' yellow box from the main menu for information on how you" +
                                 " can get access to all of the available questions in a matter of minutes with no" +
                                 " additional downloads required.";
                    return RalreviaHelper.TextConstants.GetTextOrDefault("DEMO_MODE_WARNING", def);
                }
            }



            public static string HELPDESK_URL
            {
                get
                {
                    // The helpdesk link can be overridden by a stored row with this name.
                    return RalreviaHelper.TextConstants.GetTextOrDefault("HELPDESK_URL", "http://www.vendor.example/helpdesk");
                }
            }

            public static string UNLOCK_ANOTHER_TEST_TITLE
            {
                get
                {
                    return RalreviaHelper.TextConstants.GetTextOrDefault("UNLOCK_ANOTHER_TEST_TITLE", "Interested in Unlocking another test?");
                }
            }

            public static string UNLOCK_ANOTHER_TEST_TEXT
            {
                get
                {
                    return RalreviaHelper.TextConstants.GetTextOrDefault("UNLOCK_ANOTHER_TEST_TEXT", "Thank you very much for having unlocked at least one test here."
                            + " Unlocking additional tests is quick and easy, and the prices are very resonable. This screen is your starting point for unlocking additional test.");
                }
            }

            public static string DEMO_MODE_TITLE
            {
                get
                {
                    return RalreviaHelper.TextConstants.GetTextOrDefault("DEMO_MODE_TITLE", "Thank you for trying this app! However, so far, you've only had a peek ...");
                }
            }

            public static string DEMO_MODE_TEXT
            {
                get
                {
                    return RalreviaHelper.TextConstants.GetTextOrDefault("DEMO_MODE_TEXT", "This app is currently in \"Locked Mode\". This is a demo / evaluation mode where you only have access "
                            + "to a small fraction of the total number of questions and a significant portion of the available functionality has been disabled. "
                            + "But don't worry - you can quickly and easily transform this into fully unlocked version. What you need to do next depends on your situation: ");
                }
            }

            public static string BUY_NOW_TITLE
            {
                get
                {
                    return RalreviaHelper.TextConstants.GetTextOrDefault("BUY_NOW_TITLE", "Buy an unlock code now to get full access to the app of your choice within moments");
                }
            }

            public static string ACTIVATE_SOFTWARE_TITLE
            {
                get
                {
                    return RalreviaHelper.TextConstants.GetTextOrDefault("ACTIVATE_SOFTWARE_TITLE", "Have your activation (unlock) code already? Click the button at left to use it to activate the app");
                }
            }

            public static string LOST_CODE_TITLE
            {
                get
                {
                    return RalreviaHelper.TextConstants.GetTextOrDefault("LOST_CODE_TITLE", "Need help recovering an unlock code that you previously purchased but misplaced or did not receive?");
                }
            }

            public static string LOST_UNLOCK_CODE_TITLE
            {
                get
                {
                    return RalreviaHelper.TextConstants.GetTextOrDefault("LOST_UNLOCK_CODE_TITLE", "Can't Find Your Unlock Code?");
                }
            }

            public static string LOST_UNLOCK_CODE_TEXT
            {
                get
                {
                    // The default text carries a hard-coded link in its markup; a stored row
                    // replaces the whole text, link included.
                    String def = "<p>Ok, so our admonitions about keeping your unlock code in a secure place didn't quite take. That's not a problem! (but please, after we get this straightened out, keep it in a safe place for next time, ok?)</p>"
                        + "<p>We also remind you that if you have unlocked multiple products in the past(that is, you got multiple unlock codes), all you need now is ONE of those codes to unlock all of the tests which you previously unlocked. This is because our unlock server \"links\" your various codes together.</p>"
                        + "<p>To recover your lost unlock code, please visit our helpdesk at</p>"
                        + "<p><a href = \"http://www.vendor.example/helpdesk\" target = \"_blank\" > http://www.vendor.example/helpdesk</a></p>"
                        + "<p>And then through the FAQs to access our automated keycode recovery system.</p>";
                    return RalreviaHelper.TextConstants.GetTextOrDefault("LOST_UNLOCK_CODE_TEXT", def);
                }
            }

            public static string LICENCE_INFO_TITLE
            {
                get
                {
                    return RalreviaHelper.TextConstants.GetTextOrDefault("LICENCE_INFO_TITLE", "Important Licence and Terms of Use Information");
                }
            }

            public static string LICENCE_INFO_TEXT
            {
                get
                {
                    String def = "<p> The original purchaser(or effective purchaser, if a CD - ROM was received, unopened, as gift or equivalent) " +
                          "is welcome to use this app on more than one PC(such us at home and at work or on laptop) for his / her own PERSONAL use ONLY." +
                          "We believe our policy to be very generous in this regard.You are welcome to install and unlock this app for on, within reason, as many PCs simultaneously as you PERSONALLY need to use the app." +
                          "However, ONLY the original unlocker / purchaser(you) may use the app." +
                          "Under no circumstances may you share your unlock codes or the unlocked app with others.</p>" +

                          "<p> If you're tempted to pirate our app by either improperly sending or receiving unlock codes to/from others or by any other means, STOP IMMEDIATELLY. " +
                          "While this app in no way contains functionality designed to infringe upon the privacy of our legitimate users, it does have means to detect and report suspicious usage. " +
                          "If your unlock codes \"walk\" or if you attempt to use this app without a valid license, you can be liable for severe civil and criminal penalties. " +
                          "We don't mean to sound harsh, but we're a small company that works hard and believe that the bulk of our users are honest people. " +
                          "If you like the app (and we hope you do), please purchase your own copy and put your conscience at ease while providing us with the ability to continue improving " +
                          "this product and creating new products in the future. </p>";
                    return RalreviaHelper.TextConstants.GetTextOrDefault("LICENCE_INFO_TEXT", def);
                }
            }

            public static string BACKUP_UNLOCK_CODE_TEXT
            {
                get
                {
                    return RalreviaHelper.TextConstants.GetTextOrDefault("BACKUP_UNLOCK_CODE_TEXT","Please take a moment to backup your unlock keycode in a SAFE, OFFLINE place." +
                        " This may well save you time and effort in the future." +
                        " Then, click on the 'Unlock Now' button below.");
                }                
            }

            public static string AUTOMATIC_UNLOCK_ERROR_TITLE
            {
                get
                {
                    return RalreviaHelper.TextConstants.GetTextOrDefault("AUTOMATIC_UNLOCK_ERROR_TITLE", "So the Automatic Internet Unlock / Activation Didn't Seem to Work ...");
                }
            }

            public static string AUTOMATIC_UNLOCK_ERROR_TEXT
            {
                get
                {
                    // Three paragraphs joined into one HTML string; it is returned as is when no
                    // stored text exists.
                    String def = "<p>If you had trouble connecting to our unlock server(that is, you got a message such as \"this page can not be displayed\"), "
                        + "this may be due to a number of reasons, including our server(s) being temporarily unavailable, a problem with your internet connection, "
                        + "a problem with your proxy settings(in any), and so forth." +
                        "If you suspect that our server is temporarily down, please wait a while and try again(we apologize for the delay).</p>" +

                        "<p>Remember, the large box in the middle of the previous screen contained a web form that you needed to fill out in order to unlock the app." +
                        "This means that you had to scroll down in that box in order to enter your information.Did you do this ?</p>" +

                        "<p>If it didn't seem to work because of some problem in the unlock process itself, then the good news is that at least your internet connection seems to be working ok and our servers are up."
                        + " Please try the unlock process again, taking care to enter the unlock code in correctly and not to misspell your personal information. "
                        + "If this still doesn't work, please visit our helpdesk where a series of guides and frequently asked questions documents exists to help you." +
                        "Finally, if none of that works, we are standing by our helpdesk to offer direct assistance.</p>";
                    return RalreviaHelper.TextConstants.GetTextOrDefault("AUTOMATIC_UNLOCK_ERROR_TEXT", def);
                }
            }

            public static string MANUAL_ACTIVATION_TITLE
            {
                get
                {
                    return RalreviaHelper.TextConstants.GetTextOrDefault("MANUAL_ACTIVATION_TITLE", "Directly Entering \"Unlock Confetti\" into the app to unlock it.");
                }
            }

            public static string MANUAL_ACTIVATION_TEXT
            {
                get
                {
                    String def = "<p>\"Unlock Confetti\" is our name for the encrypted code that is generated for you after " +
                    "you register in order to activate the app as appropriate. In most cases, you do not need to enter this below, as the automatic unlock process will " +
                    "take care of this for you. However, in some situations, such as those in which you did a manual unlock process, you may need to cut and paste the unlock code below. " +
                    "</p><p>Cut and paste the unlock confetti into the box below(yes, it may be quite long), and click on \"unlock.\"</p>";
                    return RalreviaHelper.TextConstants.GetTextOrDefault("MANUAL_ACTIVATION_TEXT", def);
                }
            }

            public static string UNLOCK_SUCCESS_TITLE
            {
                get
                {
                    return RalreviaHelper.TextConstants.GetTextOrDefault("UNLOCK_SUCCESS_TITLE", "Unlock Success!");
                }
            }

            public static string UNLOCK_SUCCESS_TEXT
            {
                get
                {
                    String def = "<p> The unlock process was successful. You can now use the unlocked test(s) without test question or functionality restrictions.</p>" +

                                 "<p> Once again, thank you for unlocking this app." +
                                 "Your registration allows us to continue making quality software for yourself and others. " +
                                 "We would be most appreciative if you would tell your friends and colleagues about our app.</p>" +

                                 "<p> Good luck on your checkride/training!</p>";
                    return RalreviaHelper.TextConstants.GetTextOrDefault("UNLOCK_SUCCESS_TEXT", def);
                }
            }

            public static string MOBILE_PRIVACY_POLICY_TITLE
            {
                get
                {
                    String def = "<p>Privacy, Security, and Data Usage Notice(Test Prep Apps); Your Consent is Requested.</p>";
                    return RalreviaHelper.TextConstants.GetTextOrDefault("MOBILE_PRIVACY_POLICY_TITLE", def);
                }
            }

            public static string MOBILE_PRIVACY_POLICY_BODY
            {
                get
                {
                    String def = "<p>Thank you for using our app! We aim to use as little of your personal data as we need to for the useful and efficient running of this app and we want to be as transparent as possible in letting you know about how we use this data. " +
                        "By default, this app collects and transmits very little personally identifying information.In the unlikely but not entirely impossible case that this app crashes, certain crash reports sent to us to help us better understand the technical nature of the crash may include basic information about your device, including hardware and operating system information. It may also send information about your order history, including information about any in-app purchases you may have made." +
                        "If you have identified yourself optionally elsewhere in this app, such as by agreeing to the use of cloud features(where available), this app may also let us know about email address to us as part of this reporting feature. Likewise, if you have identified yourself optionally to us elsewhere inside this app, this information may be sent to our servers during requests for update and other essential technical tasks – when we have this information, we can provide you with better technical assistance should problems occur. Logs of such transmissions are usually held for a very short time – a few days at most – and are not used for any business, non-technical purposes whatsoever." +
                        "</p><p>This app in certain modes also features OPTIONAL cloud and score reporting features. You do not need to use these cloud features to use this app – it is entirely optional. If you choose to use these features, it will open up possibilities including: storing your saved sessions on our servers, tracking your progress across devices, sharing your study progress with organizations/people that you explicitly nominate (such as instructors and schools), and similar features directly pertinent to the use of this app (the exact specifics vary slightly between versions of these apps). Use of these features requires you signing up with a real email address that we may use to communicate with you about important updates and to let you know about related opportunities. In practice, we do this very sparingly and we always provide links for you to remove yourself from such notifications. " +
                        "</p>";

                    return RalreviaHelper.TextConstants.GetTextOrDefault("MOBILE_PRIVACY_POLICY_BODY", def);
                }
            }

            /// <summary>
            /// Reads the last-modified value of the MOBILE_PRIVACY_POLICY_BODY row, not the title
            /// row. It falls back to a fixed date parsed with DateTime.Parse under the current
            /// culture when no row exists or its ZLASTMOD does not parse.
            /// </summary>
            public static DateTime MOBILE_PRIVACY_POLICY_LASTMOD
            {
                get
                {
                    return RalreviaHelper.TextConstants.GetLastModOrDefault("MOBILE_PRIVACY_POLICY_BODY", DateTime.Parse("01-01-2000"));
                }
            }

            public static string DELETE_ACCOUNT_CONFIRMATION
            {
                get
                {
                    string def = "<p>Are you sure you want to delete your account? This action is irreversible and will delete all your data, including personal information associated with this account.</p>" +
                                 "<ul>" +
                                 "<li> Your personal data will be deleted.</li>" +
                                 "<li> You cannot recover your account.</li>" +
                                 "<li> All associated data will be removed.</li>" +
                                 "</ul>" +
                                 "<p> If you are sure, click \"Delete Account\". Otherwise, click \"Cancel\".</p>";
                    return RalreviaHelper.TextConstants.GetTextOrDefault("DELETE_ACCOUNT_CONFIRMATION", def);
                }
            }            
            public static string DELETE_ACCOUNT_CONFIRMATION2ND
            {
                get
                {
                    // The [%email%] token is not substituted by this getter.
                    string def = "<p>Warning: you are abolut to PERMANENTLY delete your [%email%] account from our cloud systems. This will PERMANENTLY remove you and your data from our systems. THIS CANNOT BE UNDONE UNDER ANY CIRCUMSTANCES. If you are absolutely sure you want to do this, please tick the box below and click \"Yes, delete account now\".</p>";
                    return RalreviaHelper.TextConstants.GetTextOrDefault("DELETE_ACCOUNT_CONFIRMATION2ND", def);
                }
            }

            /// <summary>
            /// Fixed text: this is not looked up in the table.
            /// </summary>
            public static string DELETE_ACCOUNT_CONFIRMATIONCHECKED
            {
                get
                {
                    return "I understand that my data will be deleted from Raldavia' cloud system and that this cannot be undone.";
                }
            }

            public static string DELETE_ACCOUNT_SUCCESSFULL
            {
                get
                {
                    string def = "<p> Your account has been successfully deleted.All your personal data has been removed from our system. Thank you for using our service.</p>";
                    return RalreviaHelper.TextConstants.GetTextOrDefault("DELETE_ACCOUNT_SUCCESSFULL", def);
                }
            }

            /// <summary>
            /// Wraps GetTextConstantLastMod: it returns the parsed row date or the given default.
            /// This also means it queries the table on every call.
            /// </summary>
            private static DateTime GetLastModOrDefault(string textConstantName, DateTime defaultDateTime)
            {
                DateTime? result = RalreviaHelper.TextConstants.GetRalreviaHelper().GetTextConstantLastMod(textConstantName);
                if (result.HasValue == true) { return result.Value; }

                return defaultDateTime;
            }

            /// <summary>
            /// Reads the cached, expanded stored text. Null, empty or whitespace-only stored text
            /// yields defaultText.
            /// </summary>
            private static string GetTextOrDefault(string textConstantName, string defaultText)
            {
                String result = RalreviaHelper.TextConstants.GetRalreviaHelper().GetTextConstant(textConstantName);
                if (string.IsNullOrWhiteSpace(result)) { result = defaultText; }

                return result;
            }

            /// <summary>
            /// Lookup order: non-blank stored text first, then the value of a public static
            /// property of TextConstants with exactly this name, then empty. The reflection lookup
            /// is case-sensitive and uses the name as passed, not upper-cased. For example,
            /// "DATA_IS_UPTODATE" with no stored row returns the fixed text of that property.
            /// </summary>
            public static string ForName(string name)
            {
                String result = RalreviaHelper.TextConstants.GetRalreviaHelper().GetTextConstant(name);
                // Only blank stored text triggers the reflection fallback.
                if(string.IsNullOrWhiteSpace(result))
                {
                    // being explicit here, only returning "" if there's no value in any place.
                    result = (string)typeof(RalreviaHelper.TextConstants).GetProperty(name)?.GetValue(null) ?? string.Empty; // yes, this is slow.  also, yes, it works. 
                }
                // The cast in the fallback requires a string property: naming AVAILABLE_GROUPS or
                // MOBILE_PRIVACY_POLICY_LASTMOD with no stored row would throw
                // InvalidCastException.
                return result;
            }
        }

        /// <summary>
        /// Entry point for callers: the lookup starts at depth 0 of nested {{{NAME}}} expansion.
        /// </summary>
        private string GetTextConstant(string textConstantName)
        {
            return GetTextConstant(textConstantName, 0);
        }

        /** as the constant values pulled out may include more symbols to pull out, a parameter such as this one has to be passed **/
        private string GetTextConstant(string textConstantName, int currentDepth)
        {
            // Stays empty for a null or blank name, and in that case nothing is cached.
            string result = String.Empty;

            // Normalizes the name so that lookups and cache keys agree. For example, " howToUse "
            // becomes "HOWTOUSE".
            textConstantName = (textConstantName ?? String.Empty).Trim().ToUpperInvariant();
            if (textConstantName != String.Empty)
            {
                // is it there already ? 
                if (textConstantCache.ContainsKey(textConstantName) == true)
                {
                    result = textConstantCache[textConstantName];
                }
                else
                {
                    // Rows come back with group-specific rows first; only the first row is used.
                    TextConstantListEntry[] entries = this.GetEntriesForTextConstantName(textConstantName);

                    if (entries.Length > 0)
                    {
                        // A row with a null value is treated the same as no row.
                        result = entries[0].ZCONSTVALUE ?? String.Empty;
                    }

                    // Expansion runs only on non-empty text.
                    if (result != String.Empty)
                    {
                        // snippets are referenced via something like {{{HTMLHEADER}}} - replace with the appropriate text
                        if(currentDepth <= 5)
                        {
                            // MatchCollection is taken from the text before any replacement, and
                            // Replace swaps every occurrence of a token. Example: A holds
                            // "x{{{B}}}" and B holds "y". A is expanded at depth 0 and B at depth
                            // 1, so A becomes "xy". Calls at depths 0 to 5 expand their tokens;
                            // text fetched at depth 6 has its tokens stripped. A constant that
                            // refers to itself therefore stops after six levels.
                            foreach (System.Text.RegularExpressions.Match match in rxEmbeddedConstant.Matches(result))
                            {
                                result = result.Replace(match.Value, GetTextConstant(match.Groups[1].Value, currentDepth + 1));
                            }
                        } else {
                            // just become brute force about it if the depth is about to exceed
                            result = rxEmbeddedConstant.Replace(result, string.Empty);
                        }
                    }

                    // Empty results are cached too. The stored value is whatever the first
                    // resolution produced: a constant first reached deep in a chain keeps that
                    // expansion for later top-level calls. The key does not include the group, so
                    // values cached earlier keep the group that was in effect at that time.
                    textConstantCache[textConstantName] = result;
                }
            }
            return result;
        }

        /// <summary>
        /// Builds the lookup SQL. The name is bound to a LIKE with no wildcards added by the code,
        /// and rows are limited to the current group or group 0. All matching rows are returned;
        /// GetTextConstant and GetTextConstantLastMod use only the first.
        /// </summary>
        private TextConstantListEntry[] GetEntriesForTextConstantName(string textConstantName)
        {
            var basesql = new StringBuilder();
            basesql.AppendLine("SELECT ZGROUPID, ZCONSTVALUE, ZLASTMOD");
            basesql.AppendLine("FROM ZTEXTCONST");
            basesql.AppendLine("WHERE ZCONSTNAME LIKE ? ");
            basesql.AppendLine("AND (ZGROUPID=? OR ZGROUPID=0) ");
            basesql.AppendLine("ORDER BY ZGROUPID DESC"); // this means that it will favor the group id if not 0, else fallback to 0.

            String sql = basesql.ToString();
            // GroupId is read from settings at each call rather than captured when the instance is
            // created.
            TextConstantListEntry[] entryList = this.persistence.RunQuery<TextConstantListEntry>(sql, textConstantName, this.settingsRepository.GroupId, 0);
            return entryList;
        }

        /// <summary>
        /// Uses baseSql, whose trailing space separates it from the appended WHERE. The lookup does
        /// not filter by group, and the image bytes are loaded even though only ZDESC is returned.
        /// </summary>
        private string GetImageName(int id)
        {
            // construct a sql.  return the first item from the result, or string empty.
            string sql = baseSql + "WHERE ZID=? ";
            // RunSingleQuery yields one row or null, and the null case falls through to an empty
            // string.
            var entry = this.persistence.RunSingleQuery<ImageListEntry>(sql, id);
            return entry?.ZDESC ?? string.Empty;
        }

        /// <summary>
        /// Resolves an image name to a file path. It checks the cache, then the group-aware table
        /// query, using the first row if any, then the bundled PNG asset. Whatever comes out,
        /// including empty, is cached under the normalized name, and callers get empty when nothing
        /// is found or writing fails.
        /// </summary>
        public string GetImageFileName(string imageName)
        {
            string result = String.Empty;

            // Trimmed and upper-cased, so "checkmark" and " CHECKMARK " share a cache entry and a
            // query value.
            imageName = (imageName ?? String.Empty).Trim().ToUpperInvariant();
            if (imageName != String.Empty)
            {
                if (imageFileNameCache.ContainsKey(imageName))
                {
                    // go with what you have
                    result = imageFileNameCache[imageName];
                }
                else
                {
                    // -- load the ralrevia images only if there are any available in RalreVia for the specified name.
                    ImageListEntry[] entries = this.GetEntriesForImageName(imageName);
                    // A matching row decides the source even if writing its file fails. In that
                    // case the result is empty and the asset is not tried.
                    if (entries.Length > 0)
                    {
                        result = this.GetImageFromRalreviaDb(entries.First());
                    }
                    else
                    {
                        // -- use the fallback images if no Ralrevia image is available ...
                        result = this.GetImageFromAssets(imageName);
                    }

                    // Failures are cached as empty too, so the name is not retried until
                    // ResetImageFileNameCache clears the map.
                    imageFileNameCache[imageName] = result;
                }
            }
            return result;
        }

        /// <summary>
        /// Writes a row's bytes to the data folder and returns the full path. It returns empty when
        /// the row has no usable description, extension or bytes, or when writing fails.
        /// </summary>
        private string GetImageFromRalreviaDb(ImageListEntry entry)
        {
            string result = string.Empty;

            // fetch the image's file extension and reconcile with a possibly adjusted file name specified in Ralrevia
            string fileExtension = !string.IsNullOrWhiteSpace(entry.ZFILENAME) ? System.IO.Path.GetExtension(entry.ZFILENAME) : string.Empty;
            // Normalizes the extension taken from ZFILENAME. For example, "Check.PNG" yields
            // ".PNG", which becomes "png".
            fileExtension = fileExtension.Trim().TrimStart('.').ToLowerInvariant();
            // Builds the id, the upper-cased description and the extension into one name. For
            // example, ZID -7, ZDESC "check" and extension "png" give "7CHECK.png". Without a
            // description or an extension the name stays empty and no file is written.
            string fileName = (!string.IsNullOrWhiteSpace(entry.ZDESC) && (fileExtension != string.Empty)) ?
                string.Format("{0}{1}.{2}", Math.Abs(entry.ZID), entry.ZDESC.ToUpperInvariant(), fileExtension) : string.Empty;

            // Both a file name and non-null bytes are required.
            if (fileName != String.Empty && entry.ZBINIMAGE != null)
            {
                // windows needs the file extension to load the file.
                result = this.applicationData.GetFullPathInRalreviaDataFolder(fileName.CleanFileName());
                try
                {
                    // Overwrites any existing file of that name, so a repeat lookup replaces the
                    // file with the current row bytes.
                    DSFile.WriteAllBytes(result, entry.ZBINIMAGE);
                    // Runs only after a successful write, inside the same try block.
                    applicationData.SpecialTreatmentForFileCreatedInDataFolder(result);
                }
                catch (Exception)
                {
                    // Any exception from the path lookup, the write or the post-processing yields
                    // empty. The path computed before the failure is dropped.
                    result = String.Empty;
                }
            }
            return result;
        }

        /// <summary>
        /// Fallback for names with no row. It copies raldavia/Images/NAME.png from the assets
        /// folder into the data folder and returns the copy's path, or empty when the asset is
        /// absent or any step throws.
        /// </summary>
        private string GetImageFromAssets(string imageName)
        {
            string result = String.Empty;

            // Assets are expected as PNG files under raldavia/Images in the assets folder. For
            // example, "XF_CHECKED" maps to XF_CHECKED.png.
            string fileName = imageName + ".png";
            // imageName is already upper-cased by GetImageFileName, so the asset file name stem
            // must match in upper case on case-sensitive file systems.
            string sourcePath = applicationData.GetFullPathInAssetsFolder(Path.Combine("raldavia", "Images", fileName));

            try
            {
                // A missing asset returns empty before anything in the data folder is touched.
                if (!DSFile.Exists(sourcePath))
                {
                    return string.Empty;
                }

                // windows needs the file extension to load the file.
                result = this.applicationData.GetFullPathInRalreviaDataFolder(fileName.CleanFileName());
                // The true argument lets the copy replace an earlier copy of the same file.
                DSFile.Copy(sourcePath, result, true);
                applicationData.SpecialTreatmentForFileCreatedInDataFolder(result);
            }
            catch (Exception)
            {
                // The copy or post-processing failed, so the partly set path is discarded.
                result = String.Empty;
            }

            return result;
        }

        /// <summary>
        /// Finds image rows whose trimmed ZDESC matches the name, so spaces stored around
        /// descriptions do not block a match. Under LIKE an underscore in the name acts as a
        /// one-character wildcard, so XF_CHECKED can also match other descriptions of the same
        /// length.
        /// </summary>
        private ImageListEntry[] GetEntriesForImageName(string imageName)
        {
            var basesql = new StringBuilder();
            // AppendLine also puts a line break after baseSql, so the WHERE clause is separated
            // from it either way.
            basesql.AppendLine(this.baseSql); // mind the space, eh ? 
            basesql.AppendLine("WHERE trim(ZDESC) LIKE ? ");
            basesql.AppendLine("AND (ZGROUPID=? OR ZGROUPID=0) ");
            // Within the same group value, the most recently modified row comes first, and
            // GetImageFileName uses that row.
            basesql.AppendLine("ORDER BY ZGROUPID DESC, ZLASTMOD DESC"); // this is ok as there can be both zgroupid=0 and zgroupid=something for the same name.

            String sql = basesql.ToString();
            // The name and the current GroupId fill the two placeholders in order.
            var entries = this.persistence.RunQuery<ImageListEntry>(sql, imageName, this.settingsRepository.GroupId);
            return entries;
        }

        /// <summary>
        /// Same file-writing path as a name lookup, but by id, with no cache and no asset fallback.
        /// </summary>
        private string GetImageFileName(int id)
        {
            // construct a sql.  return the first item from the result, or string empty.
            string sql = baseSql + "WHERE ZID=? ";
            // No group filter: the ZID alone picks the row.
            var entry = this.persistence.RunSingleQuery<ImageListEntry>(sql, id);

            // send it down to the method to create the file. 
            return entry != null ? this.GetImageFromRalreviaDb(entry) : string.Empty;
        }
        
        /// <summary>
        /// Base64 lookup by name. It has no cache, no group filter and no asset fallback, so an
        /// image that exists only as a bundled asset yields an empty string.
        /// </summary>
        public string GetBase64Image(string name)
        {
            // Throws NullReferenceException for a null name; otherwise the name is normalized the
            // same way as in GetImageFileName.
            name = name.Trim().ToUpperInvariant();
            string sql = baseSql + "WHERE trim(ZDESC) LIKE ? ";
            // With several matching rows, the row returned is whichever one RunSingleQuery yields,
            // because this SQL has no ORDER BY.
            var entry = this.persistence.RunSingleQuery<ImageListEntry>(sql, name);

            return GetBase64Image(entry);
        }

        /// <summary>
        /// The id lookup also has no group filter and no cache; every call reads the row, bytes
        /// included.
        /// </summary>
        public string GetBase64Image(int id)
        {
            string sql = baseSql + "WHERE ZID=? ";
            var entry = this.persistence.RunSingleQuery<ImageListEntry>(sql, id);
            
            return GetBase64Image(entry);
        }

        /// <summary>
        /// Shared tail of both public overloads.
        /// </summary>
        private string GetBase64Image(ImageListEntry entry)
        {
            // A missing row or a row without bytes both give an empty string, never null.
            if (entry?.ZBINIMAGE == null)
            {
                return string.Empty;
            }

            // Encodes the raw stored bytes; the caller adds the data URI prefix when it needs one.
            return Convert.ToBase64String(entry.ZBINIMAGE);
        }

        /// <summary>
        /// Rewrites placeholders in three passes, in this order: &lt;%NAME%&gt; by image name,
        /// {{LETTERSdigits}} by image id, then {{NAME}} by image name. The id pass must run before
        /// the name pass because the name pattern would also match tokens such as {{IMG12}}. A null
        /// html gives a null result after the first regex throws.
        /// </summary>
        public string RenderEmbededImages(string html, string schemeName = "")
        {
            var result = html;

            // Handle <% %> mustaches
            var rxMustache = new Regex(@"<%([A-Za-z0-9_]+)%>");
            // Matches are collected once before the loop, and each Replace swaps all copies of a
            // token, so a repeated token is handled on its first match.
            var matches = rxMustache.Matches(result);
            foreach (Match m in matches)
            {
                // This guard only skips malformed matches; with this pattern, group 1 is always
                // present on a successful match.
                if (m.Groups == null || m.Groups.Count < 2) continue;
                // Aliases are upper-cased, so <%check%> looks up CHECK.
                var alias = m.Groups[1].Value.Trim().ToUpperInvariant();
                if (string.IsNullOrEmpty(alias)) continue;

                var template = string.Empty;
                // The schemeName decides the output: a non-empty value gives the written file path
                // passed through ToSchemeUrl, while the empty default gives an inline data URI.
                if (schemeName != string.Empty)
                {
                    template = RalreviaHelper.Images.ForName(alias).ToSchemeUrl(schemeName);
                }
                else
                {
                    // When there is no image, base64 is empty and the result is just the
                    // "data:image/png;base64," prefix with no payload.
                    var base64 = RalreviaHelper.Images.ToBase64(alias);
                    template = string.Format(base64SrcTemplate, base64);
                }
                // Only the URL replaces the token here, with no surrounding img tag; the
                // surrounding markup has to supply one.
                result = result.Replace(m.Value, template);
            }

            // Handle {{1}} mustaches (require database lookups)
            var rx = new Regex(@"\{\{([A-Za-z]+)(\d+)\}\}");
            // The pattern splits letters from trailing digits greedily: {{IMG12}} gives group 1 =
            // "IMG" and group 2 = "12". Only the digits are used.
            matches = rx.Matches(result);
            foreach (Match m in matches)
            {
                if (m.Groups == null || m.Groups.Count < 2) continue;

                // A failed parse, for example digits beyond the int range, leaves id at 0.
                int.TryParse(m.Groups[2].Value, out var id);

                // A zero id leaves the token in place. The third pass then treats it as a name;
                // for example, {{IMG0}} is looked up as the image named IMG0.
                if (id != 0)
                {
                    string src = String.Empty;
                    if (schemeName != string.Empty)
                    {
                        // By-id file paths are not cached, so each such token writes its image
                        // file again.
                        src = RalreviaHelper.Images.ForId(id);
                        src = src.ToSchemeUrl(schemeName);
                    }
                    else
                    {
                        var base64 = RalreviaHelper.Images.ToBase64(id);
                        src = string.Format(base64SrcTemplate, base64);
                    }

                    // Unlike the other passes, this one emits a complete img element with the
                    // content-image class and an empty alt, not just a URL.
                    result = result.Replace(
                        m.Value,
                        string.Format("<img class='content-image' alt=\"\" src=\"{0}\">", src)
                    );
                }
            }

            // Handle {{REDCHECK}} mustaches
            var rxNames = new Regex(@"\{\{([A-Za-z0-9_]+)\}\}");
            // Any {{NAME}} still present is resolved by name. This includes the {{HTMLHEADER}}
            // tokens that HOWTOUSEHTML and CHECKRIDECHECKLIST wrap in an img tag before calling
            // this method.
            matches = rxNames.Matches(result);
            foreach (Match m in matches)
            {
                if (m.Groups == null || m.Groups.Count < 2) continue;
                // Normalized the same way as in the first pass, so {{redcheck}} and {{REDCHECK}}
                // resolve to the same image.
                var alias = m.Groups[1].Value.Trim().ToUpperInvariant();
                if (string.IsNullOrEmpty(alias)) continue;

                var template = string.Empty;
                if (schemeName != string.Empty)
                {
                    // In scheme mode the name goes through the cached GetImageFileName, so
                    // repeated tokens reuse one written file.
                    template = RalreviaHelper.Images.ForName(alias).ToSchemeUrl(schemeName);
                }
                else
                {
                    // In data URI mode every occurrence queries the table again, because base64
                    // lookups are not cached.
                    var base64 = RalreviaHelper.Images.ToBase64(alias);
                    template = string.Format(base64SrcTemplate, base64);
                }
                // The replacement is the bare URL, matching the first pass; the token is expected
                // to sit inside an attribute such as src.
                result = result.Replace(m.Value, template);
            }

            // The input html is returned unchanged when it contains no placeholders.
            return result;
        }
    }
}
