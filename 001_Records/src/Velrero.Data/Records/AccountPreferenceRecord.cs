/*
 * Keeps an in-process, case-insensitive map of account preference keys to values beside the stored
 * preference rows. LoadAllToCache replaces the whole map with the rows from GetAll. Save and
 * Update write one pair through SaveInternalAsync, which changes the map entry only when the
 * returned result has Success and Item both true. Every read and write of the map happens under
 * CacheLock. Writes through SetCachedValue and lookups trim the key first.
 */
namespace Velrero.Data.Records
{
    using Velrero.Data.Database;

    public sealed class AccountPreferenceRecord
    {
        /// <summary>
        /// One static lock shared by all instances; it guards every access to CacheStore.
        /// </summary>
        private static readonly object CacheLock = new();
        /// <summary>
        /// The OrdinalIgnoreCase comparer makes "Theme" and "theme" the same entry.
        /// </summary>
        private static readonly Dictionary<string, string> CacheStore = new(StringComparer.OrdinalIgnoreCase);

        public string Key { get; set; } = string.Empty;
        public string Value { get; set; } = string.Empty;

		public static IReadOnlyDictionary<string, string> Cache
        {
            get
            {
                lock (CacheLock)
                {
                    // Returns a copy taken under the lock, so the caller can enumerate it while
                    // other threads keep writing; each read allocates a new dictionary.
                    return new Dictionary<string, string>(CacheStore, StringComparer.OrdinalIgnoreCase);
                }
            }
        }


        public static Task<DB.Result<AccountPreferenceRecord>> GetAll()
        {
            // The columns are aliased to Key and Value to match the property names.
            return DB.QueryListAsync<AccountPreferenceRecord>(
                @"SELECT ""key"" AS Key, ""value"" AS Value FROM velrero.account_preferences_get();");
        }

        public static async Task<DB.Result<AccountPreferenceRecord>> LoadAllToCache()
        {
            var result = await GetAll().ConfigureAwait(false);
            // When the result reports failure, it is returned before the cache is touched, so the
            // previous map stays in place.
            if (!result.Success)
            {
                return result;
            }

            lock (CacheLock)
            {
                // Clearing and refilling inside one lock means readers never see a half-loaded
                // map, and keys no longer returned drop out. Blank keys are skipped, null values
                // become empty, and row keys are stored as returned, without trimming.
                CacheStore.Clear();
                foreach (var item in result.Items)
                {
                    if (!string.IsNullOrWhiteSpace(item.Key))
                    {
                        CacheStore[item.Key] = item.Value ?? string.Empty;
                    }
                }
            }

            return result;
        }

        public Task<DB.SingleResult<bool>> Save()
        {
            // A blank key yields a failed result rather than an exception, and no query runs.
            if (string.IsNullOrWhiteSpace(Key))
            {
                return Task.FromResult(new DB.SingleResult<bool>
                {
                    Success = false,
                    Item = false,
                    ErrorMessage = "Preference key cannot be empty."
                });
            }

            // Only the local copies are trimmed or defaulted; the Key and Value properties keep
            // what the caller set.
            var key = Key.Trim();
            var value = Value ?? string.Empty;
            return SaveInternalAsync(key, value);
        }

		/// <summary>
		/// Static counterpart of Save for callers without a record instance, with the same
		/// validation and normalisation.
		/// </summary>
		public static Task<DB.SingleResult<bool>> Update(string key, string value)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return Task.FromResult(new DB.SingleResult<bool>
                {
                    Success = false,
                    Item = false,
                    ErrorMessage = "Preference key cannot be empty."
                });
            }

            return SaveInternalAsync(key.Trim(), value ?? string.Empty);
        }

		public static void SetCachedValue(string key, string value)
        {
            // A blank key is ignored without error.
            if (string.IsNullOrWhiteSpace(key))
            {
                return;
            }

            lock (CacheLock)
            {
                CacheStore[key.Trim()] = value ?? string.Empty;
            }
        }

		public static bool TryGetCachedValue(string key, out string value)
        {
            // The out value is set before any return, so a miss still yields an empty string.
            value = string.Empty;
            if (string.IsNullOrWhiteSpace(key))
            {
                return false;
            }

            lock (CacheLock)
            {
                if (!CacheStore.TryGetValue(key.Trim(), out var cached))
                {
                    return false;
                }

                value = cached;
                return true;
            }
        }

		private static async Task<DB.SingleResult<bool>> SaveInternalAsync(string key, string value)
        {
			var result = await DB.QuerySingleAsync<bool>(
				@"SELECT velrero.account_preferences_update(@Key, @Value);",
				new { Key = key, Value = value }).ConfigureAwait(false);

            // A failed or rejected update leaves the cached value unchanged.
            if (result.Success && result.Item)
            {
                SetCachedValue(key, value);
            }

			return result;
        }

	}
}
