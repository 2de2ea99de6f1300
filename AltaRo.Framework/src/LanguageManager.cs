/*
 * Switches the application's UI language by setting the thread and default cultures and swapping
 * one merged XAML resource dictionary loaded from the Languages folder. It then raises the base
 * class's language-changed notification. Strings are looked up in the application resources,
 * falling back to the key itself.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Diagnostics;
using System.Windows.Controls;
using AltaRo.Common;
using NLog;

namespace AltaRo.Framework
{
    class LanguageManager : LanguageManagerBase
    {
        private readonly Application _currentApp;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Example: "de-AT" maps to &lt;base directory&gt;\Languages\de-AT\Language.de-AT.xaml.
        /// </summary>
        private string LanguageToPath(string langaugeName)
        {
            var filename = "Language." + langaugeName + ".xaml";
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Languages", langaugeName, filename);
            Logger.Trace("Looking for the language from path:{0}", path);
            return path;
        }

        private string GetLangaugeResourceLocation(string langaugeName)
        {
            string path = LanguageToPath(langaugeName);

            // Fallback order: the exact culture, then de-DE or fr-FR for other German or French
            // cultures, then en-US. Substring(0, 2) throws for a name shorter than two characters,
            // such as the invariant culture's empty name.
            if (!File.Exists(path) && langaugeName.Substring(0, 2) == "de")
                path = LanguageToPath("de-DE");
            if (!File.Exists(path) && langaugeName.Substring(0, 2) == "fr")
                path = LanguageToPath("fr-FR");
            // en-US is returned even if that file is also missing; UpdateAppResource then leaves
            // the resources untouched.
            if (!File.Exists(path))
                path = LanguageToPath("en-US");

            return path;
        }

        private void UpdateAppResource(string resource)
        {
            if (File.Exists(resource))
            {
                var lang = new ResourceDictionary { Source = new Uri(resource) };

                //search existing dictionary, if found -> replace
                int langIndex = -1;
                for (var i = 0; i < _currentApp.Resources.MergedDictionaries.Count; i++)
                {
                    ResourceDictionary res = _currentApp.Resources.MergedDictionaries[i];
                    // The language dictionary is recognized by a "LanguageDictionary" entry whose
                    // text starts with "Loc-". Language files must carry this marker, or each
                    // switch appends another dictionary.
                    if (res.Contains("LanguageDictionary"))
                    {
                        if (res["LanguageDictionary"].ToString().StartsWith("Loc-"))
                        {
                            langIndex = i;
                            break;
                        }
                    }
                }

                // Replacing in place keeps a single language dictionary at the same position, so
                // its lookup precedence among merged dictionaries does not change. An appended one
                // sits last and wins over earlier dictionaries.
                if (langIndex == -1)
                {
                    //not added ? -> add
                    _currentApp.Resources.MergedDictionaries.Add(lang);
                }
                else
                {
                    //already there -> replace
                    _currentApp.Resources.MergedDictionaries[langIndex] = lang;
                }
            }
        }

        private void DoChangeLanguage(string langaugeName)
        {
            // Captured before any change, to report the old language in the event.
            CultureInfo pevCultureInfo = Thread.CurrentThread.CurrentUICulture;
            CultureInfo cultureInfo = CultureInfo.CurrentUICulture;
            try
            {
                // An unknown name throws CultureNotFoundException. It is logged at Debug level and
                // the current UI culture is kept, so the steps below still run with it.
                cultureInfo = CultureInfo.GetCultureInfo(langaugeName);
            }
            catch (Exception ex)
            {
                Logger.Debug(ex, @"Error while changing the
                                                       language.Couldn't get the CultureInfo object for language {0}", langaugeName);
            }

            Thread.CurrentThread.CurrentUICulture = cultureInfo;
            Thread.CurrentThread.CurrentCulture = cultureInfo;
            // The defaults apply to threads created later; threads that already exist keep their
            // own cultures.
            CultureInfo.DefaultThreadCurrentCulture = cultureInfo;
            CultureInfo.DefaultThreadCurrentUICulture = cultureInfo;

            // Uses the resolved culture's name, not the requested string, so a failed lookup
            // reloads the current culture's dictionary.
            UpdateAppResource(GetLangaugeResourceLocation(cultureInfo.Name));
            // Raised only after the new resources are merged, so handlers already see the new
            // strings.
            OnLanguageChanged(new Common.Language(pevCultureInfo), new Common.Language(cultureInfo));
        }

        public override void ChangeLanguage(string langaugeName)
        {
            DoChangeLanguage(langaugeName);
        }

        public override string GetString(string id)
        {
            try
            {
                var o = _currentApp.TryFindResource(id);
                // A missing key returns the id itself, so untranslated text shows its key rather
                // than null.
                return (o != null) ? o.ToString() : id;
            }
            catch (Exception e)
            {
                Logger.Error(e, "GetString");//just return the value
                return id;
            }
        }

        public override Common.Language CurrentLangauge()
        {
            return new Common.Language(Thread.CurrentThread.CurrentUICulture, string.Empty);
        }

        public LanguageManager(Application appInstance)
        {
            _currentApp = appInstance;
        }

        /// <summary>
        /// A null or empty language applies no change. _currentApp is already set by the chained
        /// constructor.
        /// </summary>
        public LanguageManager(string language, Application appInstance)
            : this(appInstance)
        {
            _currentApp = appInstance;
            if (!string.IsNullOrEmpty(language))
            {
                DoChangeLanguage(language);
            }
        }
    }
}
