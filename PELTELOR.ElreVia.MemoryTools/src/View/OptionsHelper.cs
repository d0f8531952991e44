/*
 * Reads and writes the memory view's per-user settings in the option storage, under one fixed
 * subkey. Each getter returns the stored value only when it exists with the expected type, and
 * otherwise falls back to a default. The recent-address history is stored as plain lists keyed by
 * ApplicationAreaIndexKey. Every read rebuilds it into LRU caches, so callers get a fresh copy and
 * must assign AddressList back to persist changes.
 */
namespace PELTELOR.ElreVia.MemoryTools.View {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.Components;
    using PELTELOR.ElreVia.Core.LanguageModel;
    using PELTELOR.ElreVia.Core.Objects;
    using PELTELOR.ElreVia.Core.Options;
    using PELTELOR.ElreVia.Utilities;
    
    internal class AreaOption {
        public string Name { get; set; }
        public int Value { get; set; }
        public int AreaIndex { get; set; }
    }
    
    /// <summary>
    /// Key for the address history, made of the application guid and the area index. Both are
    /// serialized so the history dictionary can be stored and reloaded.
    /// </summary>
    [TypeGuid("{E24D1B41-C3BB-4959-B034-3619665F556A}")]
    [StorageVersion("3.5.8.0")]
    internal class ApplicationAreaIndexKey: GenericObject2 {
        [DefaultSerialization("ApplicationGuid")]
        [StorageVersion("3.5.8.0")]
        public Guid ApplicationGuid { get; set; }
        [DefaultSerialization("AreaIndex")]
        [StorageVersion("3.5.8.0")]
        public int AreaIndex { get; set; }
        public override bool Equals(object obj) {
            ApplicationAreaIndexKey other = obj as ApplicationAreaIndexKey;
            
            if (other == null) {
                return false;
            }
            // Two keys are equal only when both the guid and the area index match. Null or any
            // other type is unequal.
            return other.ApplicationGuid == this.ApplicationGuid && other.AreaIndex == this.AreaIndex;
        }
        public override int GetHashCode() {
            // Multiplication binds tighter than XOR, so this is guid hash ^ (31 * area index). For
            // AreaIndex 2 the guid hash is XORed with 62. Equal keys give equal hashes, as Equals
            // needs.
            return this.ApplicationGuid.GetHashCode() ^ 31 * this.AreaIndex.GetHashCode();
        }
    }
    
    internal class RecentAddresses {
        public string Name { get; set; }
        public int Value { get; set; }
    }
    
    internal abstract class OptionsHelper {
        /// <summary>
        /// Capacity passed to each LRU cache built when the history is loaded.
        /// </summary>
        public const int MAX_RECENT_ADDRESSES = 10;
        private static readonly string SUB_KEY = "{2F2FB52C-DFC7-4EBF-A6D3-B40F41D6DAE9}";
        private static readonly string ADDRESS_LIST = "AddressList";
        private static readonly string AREA_VALUE = "SelectedArea";
        private static readonly string APPLICATION_GUID = "SelectedApplication";
        private static readonly string NUM_COLUMNS = "NumColumns";
        public static readonly string SAVE_PATH = "SavePath";
        
        public static string DefaultSavePath {
            get {
                return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
        }
        
        public static int SelectedAreaValue {
            get {
                if (OptionKey.HasValue(AREA_VALUE, typeof(int))) {
                    return ((int)(OptionKey[AREA_VALUE]));
                }
                return MemoryViewModel.ABSOLUTE_ADDRESS_VALUE;
            }
            set {
                OptionKey[AREA_VALUE] = value;
            }
        }
        
        public static Guid SelectedApplicationValue {
            get {
                if (OptionKey.HasValue(APPLICATION_GUID, typeof(Guid))) {
                    return ((Guid)(OptionKey[APPLICATION_GUID]));
                }
                // The default is whichever application MemoryViewModel reports as active at the
                // time of the read. While nothing is stored, the result can change between reads.
                return MemoryViewModel.ActiveApplicationGuid;
            }
            set {
                OptionKey[APPLICATION_GUID] = value;
            }
        }
        
        public static int SelectedNumberOfColumns {
            get {
                if (OptionKey.HasValue(NUM_COLUMNS, typeof(int))) {
                    return ((int)(OptionKey[NUM_COLUMNS]));
                }
                return MemoryViewModel.AUTO_COLUMNS_VALUE;
            }
            set {
                OptionKey[NUM_COLUMNS] = value;
            }
        }
        
        public static string SavePath {
            get {
                if (OptionKey.HasValue(SAVE_PATH, typeof(string))) {
                    return ((string)(OptionKey[SAVE_PATH]));
                }
                return DefaultSavePath;
            }
            set {
                OptionKey[SAVE_PATH] = value;
            }
        }
        
        public static LDictionary<ApplicationAreaIndexKey, LRUCache<string, string>> AddressList {
            get {
                LDictionary<ApplicationAreaIndexKey, LRUCache<string, string>> addressLists = new LDictionary<ApplicationAreaIndexKey, LRUCache<string, string>>();
                // Any exception in the conversion is swallowed. The dictionary is then returned
                // with whatever keys were converted before it.
                try {
                    // The stored form must be a dictionary of string lists. A value of any other
                    // type is ignored, and an empty result is returned.
                    if (OptionKey.HasValue(ADDRESS_LIST, typeof(Dictionary<ApplicationAreaIndexKey, List<string>>))) {
                        Dictionary<ApplicationAreaIndexKey, List<string>> addrDict = ((Dictionary<ApplicationAreaIndexKey, List<string>>)(OptionKey[ADDRESS_LIST]));
                        foreach (ApplicationAreaIndexKey key in addrDict.Keys) {
                            LRUCache<string, string> cache = new LRUCache<string, string>(MAX_RECENT_ADDRESSES);
                            foreach (string addr in addrDict[key]) {
                                // Each address serves as both key and value, added in stored list
                                // order.
                                cache.Add(addr, addr);
                            }
                            addressLists[key] = cache;
                        }
                    }
                }
                catch {
                    // ignore
                }
                return addressLists;
            }
            set {
                Dictionary<ApplicationAreaIndexKey, List<string>> addrDict = new Dictionary<ApplicationAreaIndexKey, List<string>>();
                foreach (ApplicationAreaIndexKey key in value.Keys) {
                    // Only the cached values are kept, in the reverse of the order Values
                    // enumerates them. The getter re-adds them in stored order, so this reversal
                    // decides the order in which a reload inserts them.
                    addrDict[key] = new List<string>(((IEnumerable<string>)value[key].Values).Reverse());
                }
                OptionKey[ADDRESS_LIST] = addrDict;
            }
        }
        
        private static IOptionKey OptionKey {
            get {
                // The subkey is fetched anew from the user root on every property access rather
                // than held in a field.
                return APEnvironment.OptionStorage.GetRootKey(OptionRoot.User).CreateSubKey(SUB_KEY);
            }
        }
    }
}
