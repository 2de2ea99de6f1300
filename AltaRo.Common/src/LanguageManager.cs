/*
 * Keeps track of the user-interface languages the application can offer and which one to start
 * with. Language copies the naming and format data of a CultureInfo. LanguageManagerBase allows
 * only one instance; it finds languages by scanning the Languages folder under the application
 * directory once and serves localized strings through its static Instance. It also tells
 * subscribers when a derived manager reports a language change. GetDefaultLanguage must find at
 * least one language folder or it throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;

namespace AltaRo.Common
{
    public class Language
    {
        public string Name { get; private set; }
        public string NativeName { get; private set; }
        public string DisplayName { get; private set; }
        public string EnglishName { get; private set; }
        public string ThreeLetterISOLanguageName { get; private set; }
        public string ThreeLetterWindowsLanguageName { get; private set; }
        public NumberFormatInfo NumberFormat { get; private set; }
        public DateTimeFormatInfo DateTimeFormat { get; private set; }
        public string ResourcePath
        { get; private set; }

        /// <summary>
        /// Leaves ResourcePath null; the two-argument constructor sets it.
        /// </summary>
        public Language(CultureInfo info)
        {
            this.Name = info.Name;
            this.NativeName = info.NativeName;
            this.DisplayName = info.DisplayName;
            this.EnglishName = info.EnglishName;
            this.ThreeLetterISOLanguageName = info.ThreeLetterISOLanguageName;
            this.ThreeLetterWindowsLanguageName = info.ThreeLetterWindowsLanguageName;
            this.NumberFormat = info.NumberFormat;
            this.DateTimeFormat = info.DateTimeFormat;
        }

        public Language(CultureInfo info, string languagePath)
        {
            Name = info.Name;
            NativeName = info.NativeName;
            DisplayName = info.DisplayName;
            EnglishName = info.EnglishName;
            ThreeLetterISOLanguageName = info.ThreeLetterISOLanguageName;
            ThreeLetterWindowsLanguageName = info.ThreeLetterWindowsLanguageName;
            this.NumberFormat = info.NumberFormat;
            this.DateTimeFormat = info.DateTimeFormat;
            this.ResourcePath = languagePath;
        }
    }

    [Serializable]
    public class NoLangaugeFileFoundException : Exception
    {
        public NoLangaugeFileFoundException(string languageName) : base(string.Format("No language file found for {0}", languageName))
        {
        }
    }


    public class LanguageChangedEventArgs : EventArgs
    {
        public Language OldLanguage
        {
            get;
            set;
        }

        public Language NewLanguage
        {
            get;
            set;
        }

        public LanguageChangedEventArgs(Language oldLanguage, Language newLanguage)
        {
            this.OldLanguage = oldLanguage;
            this.NewLanguage = newLanguage;
        }
    }

    public abstract class LanguageManagerBase
    {
        public abstract void ChangeLanguage(string langaugeName);
        public abstract Language CurrentLangauge();
        public abstract string GetString(string ID);
        /// <summary>
        /// Guards the one-time folder scan so concurrent callers cannot build the array twice.
        /// </summary>
        private object _syncObject = new object();
        public delegate void LanguageChanged(object sender, LanguageChangedEventArgs e);
        public event LanguageChanged LanguageChangedEvent;

        private Language[] _supportedLanguages;

        public Language[] SupportedLanguages
        {
            get
            {
                lock (_syncObject)
                {
                    // The result is cached after the first scan, even when it is empty, so folders
                    // added later are not seen.
                    if (_supportedLanguages == null)
                    {
                        _logger.Trace("Gathering Supported langauges");
                        string appdir = AppDomain.CurrentDomain.BaseDirectory;
                        string cpath = Path.Combine(appdir, "Languages");
                        _logger.Trace("BaseDir:{0} and LanguageDir:{1}", appdir, cpath);
                        // A missing Languages folder makes GetDirectories throw, and that
                        // exception leaves this getter uncaught; GetDefaultLanguage turns it into
                        // NoLangaugeFileFoundException.
                        string[] directories = Directory.GetDirectories(cpath);
                        List<Language> temp = new List<Language>();
                        foreach (string d in directories)
                        {
                            DirectoryInfo info = new DirectoryInfo(d);
                            try
                            {
                                // Each subfolder name must be a culture name such as en-US; an
                                // unknown name makes GetCultureInfo throw, and that folder is
                                // logged and skipped.
                                CultureInfo cultureInfo = CultureInfo.GetCultureInfo(info.Name);
                                Language lang = new Language(cultureInfo, string.Empty);
                                temp.Add(lang);
                                _logger.Trace("Language Languages folder: {0}", cultureInfo.Name);
                            }
                            catch (Exception e)
                            {
                                _logger.Error(e, "SupportedLanguages");
                            }
                        }
                        _supportedLanguages = temp.ToArray();
                    }
                    return _supportedLanguages;
                }
            }
        }

        /// <summary>
        /// Set by the first derived manager constructed; until then GetLocalizedString returns keys
        /// unchanged.
        /// </summary>
        public static LanguageManagerBase Instance { get; private set; }

        protected void OnLanguageChanged(Language oldLanguage, Language newLanguage)
        {
            try
            {
                // An exception from a handler is logged, not rethrown, but handlers after the
                // failing one in the invocation list are not called.
                LanguageChangedEvent?.Invoke(this, new LanguageChangedEventArgs(oldLanguage, newLanguage));
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Error occured while changing the application language from {oldLanguage} to {newLanguage}");
            }
        }

        public static string GetLocalizedString(string ID)
        {
            if (Instance != null)
                return Instance.GetString(ID);

            // With no manager, the ID itself is returned as the display text.
            return ID;
        }
        public Language GetDefaultLanguage()
        {
            try
            {
                // Reading SupportedLanguages here fills _supportedLanguages, which the lines below
                // use directly. An empty list falls through to the exception at the end.
                if (SupportedLanguages.Any())
                {
                    try
                    {
                        _logger.Trace("Installed Language is {0}:{1}", CultureInfo.InstalledUICulture.Name, CultureInfo.InstalledUICulture.ThreeLetterISOLanguageName);
                        _logger.Trace("Current UI Language is {0}:{1}", CultureInfo.CurrentUICulture.Name, CultureInfo.CurrentUICulture.ThreeLetterISOLanguageName);
                        _logger.Trace("Current Language is {0}:{1}", CultureInfo.CurrentCulture.Name, CultureInfo.CurrentCulture.ThreeLetterISOLanguageName);
                    }
                    catch
                    {
                    }
                    Language language = null;
                    var currentCulture = CultureInfo.CurrentUICulture;
                    var sLangs = _supportedLanguages.Where(p => p.ThreeLetterISOLanguageName == currentCulture.ThreeLetterISOLanguageName);
                    if (sLangs.Any())
                    {
                        language = sLangs.ElementAt(0);
                        // Several folders can share a three-letter ISO name, e.g. en-US and en-GB
                        // are both eng. They are then told apart by the Windows name (ENU vs ENG);
                        // if none matches, language becomes null and the en-US fallback applies.
                        if (sLangs.Count() > 1)
                            language = sLangs.FirstOrDefault(p => p.ThreeLetterWindowsLanguageName == currentCulture.ThreeLetterWindowsLanguageName);
                    }
                    if (language == null)
                        language = _supportedLanguages.FirstOrDefault(p => p.Name == "en-US");

                    // The last resort is the first folder found.
                    return language ?? _supportedLanguages[0];
                }
            }
            catch (Exception e)
            {
                _logger.Error("Error while getting default langauge: {0}", e.Message);
            }
            // Reached when no language folders exist or any step above threw.
            throw new NoLangaugeFileFoundException(CultureInfo.CurrentUICulture.Name);
        }

        /// <summary>
        /// Creating a second manager throws, so Instance always refers to the first one.
        /// </summary>
        protected LanguageManagerBase()
        {
            if (Instance == null)
                Instance = this;
            else
                throw new Exception("Cannot have more than one Language Manager");
        }
        #region Static
        private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        #endregion
    }
}
