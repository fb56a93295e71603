// Stand-in for UnityEngine.Localization (Unity Localization package): locales, selected locale, table lookups from host-registered entries.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

namespace UnityEngine.Localization
{
    public class Locale : ScriptableObject
    {
        string m_LocaleName;
        public string LocaleName { get => string.IsNullOrEmpty(m_LocaleName) ? name : m_LocaleName; set => m_LocaleName = value; }
    }

    [Serializable]
    public abstract class LocalizedReference
    {
        public TableReference TableReference { get; set; }
        public TableEntryReference TableEntryReference { get; set; }
    }

    [Serializable]
    public class LocalizedString : LocalizedReference
    {
        /// <summary>
        /// A missing entry yields the key itself; by default the package yields a no-translation
        /// message instead.
        /// </summary>
        public string GetLocalizedString() =>
            LocalizationSettings.Lookup(TableReference, TableEntryReference) is string s ? s : TableEntryReference.Key;
    }

    [Serializable]
    public class LocalizedAsset<TObject> : LocalizedReference where TObject : Object
    {
        public TObject LoadAsset() => LocalizationSettings.Lookup(TableReference, TableEntryReference) as TObject;
    }
}

namespace UnityEngine.Localization.Tables
{
    public struct TableReference
    {
        public string TableCollectionName { get; private set; }
        /// <summary>
        /// Every string is read as a collection name; the package reads one starting with GUID: as
        /// a table collection GUID.
        /// </summary>
        public static implicit operator TableReference(string name) => new TableReference { TableCollectionName = name };
        public override string ToString() => TableCollectionName;
    }

    public struct TableEntryReference
    {
        public string Key { get; private set; }
        public static implicit operator TableEntryReference(string key) => new TableEntryReference { Key = key };
        public override string ToString() => Key;
    }
}

namespace UnityEngine.Localization.Settings
{
    public class LocalesProvider
    {
        public List<Locale> Locales { get; } = new List<Locale>();
    }

    public class LocalizationSettings
    {
        static Locale s_Selected;
        static readonly Dictionary<(Locale, string, string), object> s_Entries = new Dictionary<(Locale, string, string), object>();
        internal static event Action LocaleChanged;

        // The host fills AvailableLocales.Locales; SelectedLocale defaults to the first of them.
        public static LocalesProvider AvailableLocales { get; } = new LocalesProvider();
        public static Locale SelectedLocale
        {
            // Without a set locale the first listed one is used; the package picks its locale
            // through its startup locale selectors.
            get => s_Selected != null ? s_Selected : AvailableLocales.Locales.Count > 0 ? AvailableLocales.Locales[0] : null;
            set { if (ReferenceEquals(s_Selected, value)) return; s_Selected = value; LocaleChanged?.Invoke(); }
        }

        // Host-facing: registers a table entry (a string, or an asset for LocalizedAsset); a null locale applies to every locale.
        public static void AddEntry(string table, string key, object value, Locale locale = null) => s_Entries[(locale, table, key)] = value;

        internal static object Lookup(TableReference table, TableEntryReference entry)
        {
            var sel = SelectedLocale;
            if (sel != null && s_Entries.TryGetValue((sel, table.TableCollectionName, entry.Key), out var v)) return v;
            return s_Entries.TryGetValue((null, table.TableCollectionName, entry.Key), out v) ? v : null;
        }
    }
}

namespace UnityEngine.Localization.Components
{
    public class LocalizedAssetEvent<TObject, TReference, TEvent> : MonoBehaviour
        where TObject : Object where TReference : LocalizedAsset<TObject>, new() where TEvent : UnityEvent<TObject>, new()
    {
        public TReference AssetReference { get; set; } = new TReference();
        public TEvent OnUpdateAsset { get; set; } = new TEvent();

        protected virtual void OnEnable() { LocalizationSettings.LocaleChanged += Refresh; Refresh(); }
        protected virtual void OnDisable() => LocalizationSettings.LocaleChanged -= Refresh;
        void Refresh() { var a = AssetReference?.LoadAsset(); if (a != null) UpdateAsset(a); }
        protected virtual void UpdateAsset(TObject localizedAsset) => OnUpdateAsset.Invoke(localizedAsset);
    }
}
