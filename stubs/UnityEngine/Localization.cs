// Stand-in for Unity's Localization package: one locale, initialized at once; string tables exist by name and are empty.
using System.Collections.Generic;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization
{
    public class Locale : ScriptableObject
    {
        public static Locale CreateLocale(string code)
        {
            var locale = CreateInstance<Locale>();
            locale.name = code;
            return locale;
        }
    }
}

namespace UnityEngine.Localization.Settings
{
    public interface ILocalesProvider
    {
        List<Locale> Locales { get; }
    }

    internal sealed class LocalesProvider : ILocalesProvider
    {
        public List<Locale> Locales { get; } = new List<Locale>();
    }

    public class LocalizationSettings : ScriptableObject
    {
        private static LocalizationSettings _instance;
        private static LocalesProvider _locales;
        private static LocalizedStringDatabase _strings;

        private static LocalizationSettings Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = CreateInstance<LocalizationSettings>();
                    _locales = new LocalesProvider();
                    _locales.Locales.Add(Locale.CreateLocale("en"));
                    _strings = new LocalizedStringDatabase();
                    SelectedLocale = _locales.Locales[0];
                }

                return _instance;
            }
        }

        public static AsyncOperationHandle<LocalizationSettings> InitializationOperation => new AsyncOperationHandle<LocalizationSettings>(Instance);
        public static ILocalesProvider AvailableLocales => Instance == null ? null : _locales;
        public static LocalizedStringDatabase StringDatabase => Instance == null ? null : _strings;
        /// <summary>
        /// Reading this does not create the settings, so after Reset it stays null until another
        /// member is read. Setting it raises no change event, unlike Unity.
        /// </summary>
        public static Locale SelectedLocale { get; set; }

        internal static void Reset()
        {
            _instance = null;
            SelectedLocale = null;
        }
    }

    public class LocalizedStringDatabase
    {
        private readonly Dictionary<string, StringTable> _tables = new Dictionary<string, StringTable>();

        /// <summary>
        /// The locale is ignored, so all locales share one table per name, unlike Unity.
        /// </summary>
        public AsyncOperationHandle<StringTable> GetTableAsync(TableReference tableReference, Locale locale = null)
        {
            var name = tableReference.TableCollectionName ?? "";
            if (!_tables.TryGetValue(name, out var table) || table == null)
            {
                table = ScriptableObject.CreateInstance<StringTable>();
                table.name = name;
                _tables[name] = table;
            }

            return new AsyncOperationHandle<StringTable>(table);
        }
    }
}

namespace UnityEngine.Localization.Tables
{
    public struct TableReference
    {
        public string TableCollectionName { get; private set; }

        public static implicit operator TableReference(string tableCollectionName) => new TableReference { TableCollectionName = tableCollectionName };
    }

    public class StringTableEntry
    {
        public string LocalizedValue { get; }
    }

    // Nothing adds entries, so GetEntry finds none and callers fall back to the key.
    public class StringTable : ScriptableObject
    {
        public StringTableEntry GetEntry(string key) => null;
    }
}

// The game's files import the two namespaces below but use nothing in them; an empty type keeps each namespace.
namespace UnityEngine.Localization.Components
{
    internal static class NamespaceKept
    {
    }
}

namespace UnityEngine.Localization.SmartFormat.PersistentVariables
{
    internal static class NamespaceKept
    {
    }
}
