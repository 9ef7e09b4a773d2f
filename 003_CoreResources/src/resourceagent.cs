/*
 * Looks up localized texts in assembly resources and formats them for a culture. NewResManager is
 * a process-wide singleton holding a current and a default culture, a lowercase context key and a
 * lock-guarded cache of ResourceManager objects keyed by resource base name. Each lookup derives
 * the base name from the id, reads the raw text, picks a context-specific variant when the text
 * starts with the separator character, then formats it with the given values. ResString and
 * NonTranslatableString put texts behind IMultiLangString so they can be rendered later in any
 * culture, ResString through NewResManager. ResManager is a separate singleton reading file-based
 * resources from a lang directory with the same id and context rules.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;

namespace Core.Resources
{
    /// <summary>
    /// Selects how an id is mapped to a ResourceManager in GetResourceManagerInternal and
    /// ResManager.GetString.
    /// </summary>
    public enum ResourceCheck
    {
        /// <summary>
        /// The id must contain the caller's assembly name, and the text is read from the resource
        /// named after that assembly.
        /// </summary>
        Local,
        /// <summary>
        /// The part of the id before its last dot is used as the resource base name, and the
        /// assembly is loaded by name.
        /// </summary>
        Global
    }

    public sealed class NewResManager
    {
        /// <summary>
        /// Marks a text holding context variants: the text starts with this character, and it also
        /// separates the default text from each context key and its translation.
        /// </summary>
        private const char ResourceSeparator = '\uABC0';

        /// <summary>
        /// Lowercase key compared with the context entries of a text. It starts empty, and split
        /// entries are never empty, so until SetContext is called no key matches and the default
        /// text is chosen.
        /// </summary>
        private string _context;
        /// <summary>
        /// Volatile so that a culture change made on one thread is seen by lookups on other
        /// threads.
        /// </summary>
        private volatile CultureInfo _currentCulture;

        private volatile CultureInfo _defaultCulture;
        /// <summary>
        /// The thread culture when the singleton was built, used when
        /// SetDefaultAndCurrentCultureOnApplicationStart receives null.
        /// </summary>
        private readonly CultureInfo _initialDefaultCulture;

        /// <summary>
        /// Maps each neutral culture to one specific culture, so formatting of numbers and dates
        /// can use a specific culture when only a neutral one is given.
        /// </summary>
        private readonly Dictionary<CultureInfo, CultureInfo> _neutralToSpecificCultureFallbackMap;

        private static readonly NewResManager _Instance = new NewResManager();

        public static NewResManager Instance
        {
            get { return _Instance; }
        }

        public CultureInfo CurrentCulture
        {
            get { return _currentCulture; }
        }

        public CultureInfo DefaultCulture
        {
            get { return _defaultCulture; }
        }

        /// <summary>
        /// Null resets the current culture to the default culture, not to the initial one.
        /// </summary>
        public void ChangeCurrentCulture(CultureInfo newCulture)
        {
            if (newCulture == null)
            {
                _currentCulture = _defaultCulture;
            }
            else
            {
                _currentCulture = newCulture;
            }
        }

        /// <summary>
        /// Sets both cultures at once; null falls back to the culture captured at construction.
        /// </summary>
        public void SetDefaultAndCurrentCultureOnApplicationStart(CultureInfo defaultCulture)
        {
            if (defaultCulture == null)
            {
                defaultCulture = _initialDefaultCulture;
            }
            _defaultCulture = defaultCulture;
            _currentCulture = defaultCulture;
        }

        /// <summary>
        /// Lowercased here because GetStringOrNullInternal lowercases each key before comparing; a
        /// null ctx throws NullReferenceException.
        /// </summary>
        public void SetContext(string ctx)
        {
            _context = ctx.ToLowerInvariant();
        }

        /// <summary>
        /// Assembly.GetCallingAssembly is the assembly that called this method, so the Local check
        /// ties the id to the caller's own resources.
        /// </summary>
        public string GetString(string id, params object [] values)
        {
            return GetFormattedStringInternal(id, ResourceCheck.Local, Assembly.GetCallingAssembly(), _currentCulture, values);
        }

        public string GetString(CultureInfo cultureInfo, string id, params object [] values)
        {
            return GetFormattedStringInternal(id, ResourceCheck.Local, Assembly.GetCallingAssembly(), cultureInfo, values);
        }

        /// <summary>
        /// The id is built from the assembly name, e.g. ("Acme.Ui", "Strings.Title") gives
        /// "Acme.Ui.Strings.Title" with base name "Acme.Ui.Strings"; Assembly.Load throws if the
        /// assembly cannot be loaded.
        /// </summary>
        public string GetStringUnchecked(string assemblyName, string resIdSuffix, params object [] values)
        {
            var id = assemblyName + "." + resIdSuffix;
            return GetFormattedStringInternal(id, ResourceCheck.Global, Assembly.Load(assemblyName), _currentCulture, values);
        }

        public string GetStringUnchecked(CultureInfo cultureInfo, string assemblyName, string resIdSuffix, params object [] values)
        {
            var id = assemblyName + "." + resIdSuffix;
            return GetFormattedStringInternal(id, ResourceCheck.Global, Assembly.Load(assemblyName), cultureInfo, values);
        }

        /// <summary>
        /// Unlike GetString, a missing text gives false instead of an exception, but a format error
        /// in a found text still throws. Values are applied even when none are passed, so braces in
        /// the text are always parsed as format items.
        /// </summary>
        public bool TryGetString(out string result, string id, params object [] values)
        {
            result = GetStringOrNullInternal(id, ResourceCheck.Local, Assembly.GetCallingAssembly(), _currentCulture);
            // An empty text is returned without formatting and still counts as found; only null
            // makes the method return false. Values are formatted in the culture of the text, a
            // neutral one through its specific culture, as GetFormattedStringInternal does.
            if (!string.IsNullOrEmpty(result))
            {
                result = string.Format(GetSpecificCulture(_currentCulture), result, values);
            }
            return result != null;
        }

        public bool TryGetString(out string result, CultureInfo cultureInfo, string id, params object [] values)
        {
            result = GetStringOrNullInternal(id, ResourceCheck.Local, Assembly.GetCallingAssembly(), cultureInfo);
            if (!string.IsNullOrEmpty(result))
            {
                result = string.Format(GetSpecificCulture(cultureInfo), result, values);
            }
            return result != null;
        }

        public bool TryGetStringUnchecked(out string result, string assemblyName, string resIdSuffix, params object [] values)
        {
            var id = assemblyName + "." + resIdSuffix;
            result = GetStringOrNullInternal(id, ResourceCheck.Global, Assembly.Load(assemblyName), _currentCulture);
            if (!string.IsNullOrEmpty(result))
            {
                result = string.Format(GetSpecificCulture(_currentCulture), result, values);
            }
            return result != null;
        }

        public bool TryGetStringUnchecked(out string result, CultureInfo cultureInfo, string assemblyName, string resIdSuffix, params object [] values)
        {
            var id = assemblyName + "." + resIdSuffix;
            result = GetStringOrNullInternal(id, ResourceCheck.Global, Assembly.Load(assemblyName), cultureInfo);
            if (!string.IsNullOrEmpty(result))
            {
                result = string.Format(GetSpecificCulture(cultureInfo), result, values);
            }
            return result != null;
        }

        /// <summary>
        /// Null means the current culture. A specific culture is returned as is; a neutral one maps
        /// through the fallback map, and a neutral culture with no entry gives the invariant
        /// culture.
        /// </summary>
        public CultureInfo GetSpecificCulture(CultureInfo cultureInfo)
        {
            if (cultureInfo == null)
            {
                cultureInfo = CurrentCulture;
            }
            if (!cultureInfo.IsNeutralCulture)
            {
                return cultureInfo;
            }
            CultureInfo specificCultureInfo;
            if (_neutralToSpecificCultureFallbackMap.TryGetValue(cultureInfo, out specificCultureInfo))
            {
                return specificCultureInfo;
            }
            return CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for a missing or empty text. Formatting only happens
        /// when values are passed, so a text with literal braces is returned unchanged when there
        /// are none.
        /// </summary>
        internal string GetFormattedStringInternal(string id, ResourceCheck check, Assembly callingAssembly, CultureInfo cultureInfo, params object [] values)
        {
            var result = GetStringOrNullInternal(id, check, callingAssembly, cultureInfo);
            if (string.IsNullOrEmpty(result))
            {
                throw new ArgumentOutOfRangeException("id", "Resource " + id + " not found.");
            }
            if (cultureInfo.IsNeutralCulture)
            {
                cultureInfo = GetSpecificCulture(cultureInfo);
            }
            if (values.Length > 0)
            {
                result = string.Format(cultureInfo, result, values);
            }
            return result;
        }

        /// <summary>
        /// Reads the raw text for the culture. With a leading separator, e.g. text
        /// "&lt;sep&gt;Open&lt;sep&gt;file&lt;sep&gt;Open file" splits into ["Open", "file", "Open
        /// file"]; entry 0 is the default and the rest are key and translation pairs, so context
        /// "file" gives "Open file" and any other context gives "Open".
        /// </summary>
        internal string GetStringOrNullInternal(string id, ResourceCheck check, Assembly caller, CultureInfo cultureInfo)
        {
            var result = GetResourceManagerInternal(id, check, caller).GetString(id, cultureInfo);
            // try to find translation by current context
            if (!string.IsNullOrEmpty(result) && result[0] == ResourceSeparator)
            {
                var arr = result.Split(new [] {ResourceSeparator}, StringSplitOptions.RemoveEmptyEntries);
                result = arr[0];
                // Stepping by two visits only keys; a trailing key without a translation is
                // skipped by the i + 1 bound.
                for (var i = 1; i + 1 < arr.Length; i += 2)
                {
                    if (arr[i].ToLowerInvariant() == _context)
                    {
                        // apply context-specific translation
                        result = arr[i + 1];
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Tells whether a text for this culture comes from resources meant for it rather than only
        /// from the fallback chain. The invariant culture always counts as having none.
        /// </summary>
        internal bool HasResourcesForSpecificCulture(string id, ResourceCheck check, Assembly caller, CultureInfo cultureInfo)
        {
            if (cultureInfo == CultureInfo.InvariantCulture)
            {
                return false;
            }

            NeutralResourcesLanguageAttribute neutralResLangAttr = null;
            // The neutral resources language says which culture the main assembly's own resources
            // stand for.
            var attrs = caller.GetCustomAttributes(typeof(NeutralResourcesLanguageAttribute), false);
            if (attrs.Length > 0)
            {
                neutralResLangAttr = (NeutralResourcesLanguageAttribute)attrs[0];
            }

            var resman = GetResourceManagerInternal(id, check, caller);
            // tryParents is false, so only a set for this exact culture is returned, not a
            // parent's or the neutral set.
            var resSet = resman.GetResourceSet(cultureInfo, true, false);
            if (resSet != null)
            { // exact corresphondance

                // When the set is the same as the one for the neutral resources language, the
                // culture is matched by name against that language: e.g. culture "de-AT" with
                // attribute "de" compares "de" with "de" and gives true.
                if (neutralResLangAttr != null)
                {
                    // resources for this culture are taken from neutral language
                    var neutralAttrCi = new CultureInfo(neutralResLangAttr.CultureName);
                    if (!resSet.Equals(resman.GetResourceSet(neutralAttrCi, true, false)))
                    { // result is taken from language-specific assembly
                        return true;
                    }

                    if (cultureInfo.IsNeutralCulture && neutralAttrCi.IsNeutralCulture)
                    {
                        return cultureInfo.Name == neutralResLangAttr.CultureName;
                    }
                    if (!cultureInfo.IsNeutralCulture && !neutralAttrCi.IsNeutralCulture)
                    {
                        return cultureInfo.Parent.Name == neutralAttrCi.Parent.Name;
                    }
                    if (!cultureInfo.IsNeutralCulture && neutralAttrCi.IsNeutralCulture)
                    {
                        return cultureInfo.Parent.Name == neutralAttrCi.Name;
                    }
                    // cultureInfo.IsNeutralCulture && !neutralAttrCi.IsNeutralCulture
                    return cultureInfo.Name == neutralAttrCi.Parent.Name;
                }
                // Without the attribute any exact set counts as a translation.
                return true;
            }
            // no exact corresphondance

            if (!cultureInfo.IsNeutralCulture && cultureInfo.Parent.IsNeutralCulture)
            {
                // try to find managed resource set by parent culture
                cultureInfo = cultureInfo.Parent;
                resSet = resman.GetResourceSet(cultureInfo, true, false);
                if (resSet != null)
                { // parent correspondance

                    if (neutralResLangAttr != null)
                    {
                        // resources for this culture are taken from neutral language
                        var neutralAttrCi = new CultureInfo(neutralResLangAttr.CultureName);
                        if (!resSet.Equals(resman.GetResourceSet(neutralAttrCi, true, false)))
                        { // result is taken from language-specific assembly
                            return true;
                        }

                        if (cultureInfo.IsNeutralCulture && neutralAttrCi.IsNeutralCulture)
                        {
                            return cultureInfo.Name == neutralResLangAttr.CultureName;
                        }
                        if (!cultureInfo.IsNeutralCulture && !neutralAttrCi.IsNeutralCulture)
                        {
                            return cultureInfo.Parent.Name == neutralAttrCi.Parent.Name;
                        }
                        if (!cultureInfo.IsNeutralCulture && neutralAttrCi.IsNeutralCulture)
                        {
                            return cultureInfo.Parent.Name == neutralAttrCi.Name;
                        }
                        // cultureInfo.IsNeutralCulture && !neutralAttrCi.IsNeutralCulture
                        return cultureInfo.Name == neutralAttrCi.Parent.Name;
                    }
                    return true;
                }
            }
            // Reached when neither the culture nor its neutral parent has a set.
            return false;
        }

        /// <summary>
        /// Guards the cache below; it is a plain Dictionary, and lookups can come from several
        /// threads.
        /// </summary>
        private readonly object _syncRoot = new object();
        private readonly Dictionary<string, ResourceManager> _assembyNameToResmanagerMap = new Dictionary<string, ResourceManager>();

        private NewResManager()
        {
            this._context = string.Empty;
            var ci = CultureInfo.CurrentCulture;
            _currentCulture = ci;
            _defaultCulture = ci;
            _initialDefaultCulture = _currentCulture;

            // When several specific cultures share one neutral parent, later assignments overwrite
            // earlier ones, so the map keeps the last one in GetCultures order.
            _neutralToSpecificCultureFallbackMap = new Dictionary<CultureInfo, CultureInfo>(256);
            var neutralCultures = CultureInfo.GetCultures(CultureTypes.NeutralCultures);
            var specificCultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures);
            foreach (var neutralCulture in neutralCultures)
            {
                foreach (var specificCulture in specificCultures)
                {
                    if (specificCulture.Parent.Equals(neutralCulture))
                    {
                        _neutralToSpecificCultureFallbackMap[neutralCulture] = specificCulture;
                    }
                }
            }

            try
            {
                // customize English - general English by default but UK written languages
                var en = CultureInfo.GetCultureInfo("en");
                var enGb = CultureInfo.GetCultureInfo("en-GB");
                if (en.IsNeutralCulture && !enGb.IsNeutralCulture)
                {
                    _neutralToSpecificCultureFallbackMap[en] = enGb;
                }
            }
            catch (Exception ex)
            {
                // The exception is written to the console and rethrown, so building the static
                // singleton fails and the type cannot be used.
                Console.WriteLine(ex);
                throw;
            }
        }

        /// <summary>
        /// The base name is the id without its last dot part, e.g. "Acme.Ui.Title" gives "Acme.Ui".
        /// An id with no dot makes LastIndexOf return -1, and Remove then throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private ResourceManager GetResourceManagerInternal(string id, ResourceCheck check, Assembly caller)
        {
            var index = id.LastIndexOf('.');
            var displayClassName = id.Remove(index, id.Length - index);
            if (check == ResourceCheck.Local)
            {
                // The simple assembly name is the FullName text before its first comma.
                var assemblyName = caller.FullName.Substring(0, caller.FullName.IndexOf(','));
                // This is an ordinal substring test, so the assembly name may appear anywhere in
                // the base name, not only at its start.
                if (displayClassName.IndexOf(assemblyName, StringComparison.Ordinal) < 0)
                {
                    throw new ArgumentOutOfRangeException("id", "Assembly name does not match resource id beginning. " + displayClassName + " vs " + id + " vs " + assemblyName);
                }
                // All Local ids of one assembly therefore share one ResourceManager, whose base
                // name is the assembly name.
                displayClassName = assemblyName;
            }

            ResourceManager result;
            lock (_syncRoot)
            {
                // The cache is keyed by base name only, so the assembly given on the first request
                // for a name is the one used for every later request with that name.
                if (!_assembyNameToResmanagerMap.TryGetValue(displayClassName, out result))
                {
                    result = new ResourceManager(displayClassName, caller);
                    _assembyNameToResmanagerMap[displayClassName] = result;
                }
            }
            return result;
        }
    }

    /// <summary>
    /// A text that can be rendered in a chosen culture, or in the current one when none is given.
    /// </summary>
    public interface IMultiLangString
    {
        string GetText(CultureInfo cultureInfo = null);
        /// <summary>
        /// Returns a text only when a translation for the culture exists, otherwise null.
        /// </summary>
        string GetTranslationIfExistsOrNull(CultureInfo cultureInfo);
    }

    /// <summary>
    /// Holds one fixed text that GetText returns for every culture.
    /// </summary>
    public sealed class NonTranslatableString : IMultiLangString
    {
        private readonly string _text;

        public NonTranslatableString(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }
            _text = text;
        }

        public string GetText(CultureInfo cultureInfo = null) { return _text; }

        public override string ToString() { return _text; }

        /// <summary>
        /// Null still throws, as in ResString; for any other culture there is never a translation,
        /// so the result is null.
        /// </summary>
        public string GetTranslationIfExistsOrNull(CultureInfo cultureInfo)
        {
            if (cultureInfo == null)
            {
                throw new ArgumentNullException("cultureInfo");
            }
            return null;
        }

        /// <summary>
        /// Returns the shared value held by MultiLangStringEmpty.
        /// </summary>
        public static IMultiLangString Empty { get { return MultiLangStringEmpty.Value; } }
    }

    /// <summary>
    /// Keeps a resource id, its source assembly and format arguments so the text is formatted only
    /// when asked for, and caches the last result with the culture it was made for.
    /// </summary>
    public class ResString : IMultiLangString
    {
        private readonly Assembly _callingAssembly;
        /// <summary>
        /// A copy of the arguments given to the constructor, so later changes to the caller's array
        /// do not reach this instance.
        /// </summary>
        private readonly object[] _parameters;
        private readonly string _resIdWithAssemblyPrefix;
        private readonly ResourceCheck _resourceCheck;

        private CultureInfo _cachedValueCultureInfo;
        private string _cachedValue;

        /// <summary>
        /// Captures the caller's assembly, so the id is checked and looked up as a Local resource
        /// of that assembly.
        /// </summary>
        public ResString(string resId, params object[] args) : this(Assembly.GetCallingAssembly(), args, resId, ResourceCheck.Local)
        {
            if (resId == null) { throw new ArgumentNullException("resId"); }

            // The index is that of the first comma in FullName, which equals the simple name's
            // length, so ResId drops that many characters plus one: "Acme.Ui, Version=..." has its
            // comma at 7, and "Acme.Ui.Title" becomes "Title". The cut is by length only and does
            // not check the prefix.
            var dotIndex = _callingAssembly.FullName.IndexOf(',');
            ResId = dotIndex + 1 < resId.Length ? resId.Substring(dotIndex + 1) : resId;
        }

        public string ResId
        {
            get;
            private set;
        }

        /// <summary>
        /// A repeat call with an equal culture returns the cached text without a new lookup.
        /// </summary>
        public string GetText(CultureInfo cultureInfo = null)
        {
            cultureInfo = cultureInfo ?? NewResManager.Instance.CurrentCulture;
            if (cultureInfo.Equals(_cachedValueCultureInfo) && _cachedValue != null)
            {
                return _cachedValue;
            }

            // The parameters are handed to MultiLangStringParametersProcessor with the target
            // culture before formatting.
            MultiLangStringParametersProcessor.WrapMultiLangStringsOnParametersList(cultureInfo, _parameters);

            _cachedValueCultureInfo = cultureInfo;
            _cachedValue = NewResManager.Instance.GetFormattedStringInternal(_resIdWithAssemblyPrefix, _resourceCheck, _callingAssembly, cultureInfo, _parameters);
            return _cachedValue;
        }

        public string GetTranslationIfExistsOrNull(CultureInfo cultureInfo)
        {
            if (cultureInfo == null)
            {
                throw new ArgumentNullException("cultureInfo");
            }
            // The translation check runs first, so a culture served only by fallback gives null
            // instead of fallback text.
            return NewResManager.Instance.HasResourcesForSpecificCulture(_resIdWithAssemblyPrefix, _resourceCheck, _callingAssembly, cultureInfo) ? GetText(cultureInfo) : null;
        }

        /// <summary>
        /// Builds a Global id, so the id need not contain the calling assembly's name; ResId is the
        /// suffix as given.
        /// </summary>
        public static ResString NewUnchecked(string assemblyName, string resIdSuffix, params object [] values)
        {
            var resIdWithAssemblyPrefix = assemblyName + "." + resIdSuffix;
            return new ResString(Assembly.Load(assemblyName), values, resIdWithAssemblyPrefix, ResourceCheck.Global, resIdSuffix);
        }

        /// <summary>
        /// Shows the id, not the text, so no lookup happens when the object is printed.
        /// </summary>
        public override string ToString()
        {
            return string.Format("ResString id:'{0}'.", ResId);
        }

        private ResString(Assembly callingAssembly, object [] parameters, string resIdWithAssemblyPrefix, ResourceCheck resourceCheck, string resId)
            : this(callingAssembly, parameters, resIdWithAssemblyPrefix, resourceCheck)
        {
            if (resId == null) { throw new ArgumentNullException("resId"); }
            ResId = resId;
        }

        private ResString(Assembly callingAssembly, object [] parameters, string resIdWithAssemblyPrefix, ResourceCheck resourceCheck)
        {
            if (callingAssembly == null) { throw new ArgumentNullException("callingAssembly"); }
            if (resIdWithAssemblyPrefix == null) { throw new ArgumentNullException("resIdWithAssemblyPrefix"); }

            _callingAssembly = callingAssembly;
            // A null parameter array stays null here.
            _parameters = parameters != null ? (object[])parameters.Clone() : null;
            _resIdWithAssemblyPrefix = resIdWithAssemblyPrefix;
            _resourceCheck = resourceCheck;
        }
    }

    /// <summary>
    /// Reads texts from .resources files in a lang directory below the working directory. It has
    /// its own context and cache, separate from NewResManager.
    /// </summary>
    public sealed class ResManager
    {
        private const char ResourceSeparator = '\uABC0';

        private string context = string.Empty;
        private readonly object syncRoot = new object();
        /// <summary>
        /// This older manager always reads the invariant resources.
        /// </summary>
        private readonly CultureInfo ci = CultureInfo.InvariantCulture;
        private readonly Dictionary<string, System.Resources.ResourceManager> resMgr = new Dictionary<string, System.Resources.ResourceManager>();
        /// <summary>
        /// Relative path, so it is resolved against the process's current directory, not the
        /// assembly location.
        /// </summary>
        private static readonly string langDir = String.Format(".{0}lang{0}", Path.DirectorySeparatorChar);

        private ResManager()
        {
        }

        private static readonly ResManager instance = new ResManager();
        public static ResManager Instance { get { return instance; } }

        public string GetString(string id, params object [] values)
        {
            return GetString(id, ResourceCheck.Local, Assembly.GetCallingAssembly(), values);
        }

        public string GetString(string id, ResourceCheck check, params object [] values)
        {
            return GetString(id, check, Assembly.GetCallingAssembly(), values);
        }

        /// <summary>
        /// Formats with the thread's current culture because no provider is passed; texts are read
        /// only for the invariant culture.
        /// </summary>
        private string GetString(string id, ResourceCheck check, Assembly callingAssembly, params object [] values)
        {
            var result = GetString(id, check, callingAssembly);
            if (string.IsNullOrEmpty(result))
            {
                throw new ArgumentOutOfRangeException("id", "Resource " + id + " not found.");
            }
            if (values.Length > 0)
            {
                result = string.Format(result, values);
            }
            return result;
        }

        public void SetContext(string ctx)
        {
            context = ctx.ToLowerInvariant();
        }

        /// <summary>
        /// Same id rules as NewResManager, but the Local check uses the culture-sensitive IndexOf
        /// overload and the assembly's simple name from GetName.
        /// </summary>
        private string GetString(string id, ResourceCheck check, Assembly caller)
        {
            var index = id.LastIndexOf('.');
            var displayClassName = id.Remove(index, id.Length - index);
            if (check == ResourceCheck.Local)
            {
                var assemblyName = caller.GetName().Name;
                if (displayClassName.IndexOf(assemblyName) < 0)
                {
                    throw new ArgumentOutOfRangeException("id", "Assembly name does not match resource id beginning. " + displayClassName + " vs " + id + " vs " + assemblyName);
                }
                displayClassName = assemblyName;
            }

            string result;
            lock (syncRoot)
            {
                // Creating the manager and reading the text both happen inside the lock, so reads
                // through this class never run at the same time.
                if (!resMgr.ContainsKey(displayClassName))
                {
                    resMgr[displayClassName] = System.Resources.ResourceManager.CreateFileBasedResourceManager(displayClassName, langDir, null);
                }

                result = resMgr[displayClassName].GetString(id, ci);
            }

            // try to find translation by current context
            if (!string.IsNullOrEmpty(result) && result[0] == ResourceSeparator)
            {
                var arr = result.Split(new [] {ResourceSeparator}, StringSplitOptions.RemoveEmptyEntries);
                result = arr[0];
                for (var i = 1; i + 1 < arr.Length; i += 2)
                {
                    if (arr[i].ToLowerInvariant() == context)
                    {
                        result = arr[i + 1];
                        break;
                    }
                }
            }
            return result;
        }
    }
}
