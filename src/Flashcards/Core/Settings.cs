/*
 * Static wrappers over Xamarin.Essentials Preferences, each reading or writing one key with a
 * default. Nothing is cached, so every get reads the store again. The collection properties return
 * a newly deserialized object each time. The session and the favorites are stored as JSON strings.
 */
using System.Collections.Generic;
using Flashcards.Core.Models;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace Flashcards.Core;

public class Settings
{
    public static int FontSize
    {
        // Defaults to 20. The setter stores any value without clamping to the bounds in Constants.
        get => Preferences.Get("FontSize", 20);
        set => Preferences.Set("FontSize", value);
    }

    public static bool RandomOrder
    {
        get => Preferences.Get("RandomOrder", false);
        set => Preferences.Set("RandomOrder", value);
    }

    public static bool FavoriteOnly
    {
        get => Preferences.Get("FavoriteOnly", false);
        set => Preferences.Set("FavoriteOnly", value);
    }

    public static string SearchText
    {
        get => Preferences.Get("SearchText", string.Empty);
        set => Preferences.Set("SearchText", value);
    }

    public static Session SavedSession
    {
        get
        {
            // Returns null when nothing is saved. Assigning null stores the JSON text "null",
            // which also reads back as null.
            var rawData = Preferences.Get("SavedSession", string.Empty);
            if (string.IsNullOrWhiteSpace(rawData))
            {
                return null;
            }
            return JsonConvert.DeserializeObject<Session>(rawData);
        }
        set => Preferences.Set("SavedSession", JsonConvert.SerializeObject(value));
    }

    /// <summary>
    /// Changing the returned set is not persisted; the modified set has to be assigned back.
    /// Assigning null stores "null", and the getter then returns null, not an empty set.
    /// </summary>
    public static HashSet<int> FavoriteIds
    {
        get
        {
            var rawData = Preferences.Get("FavoriteIds", string.Empty);
            if (string.IsNullOrWhiteSpace(rawData))
            {
                return new HashSet<int>();
            }
            return JsonConvert.DeserializeObject<HashSet<int>>(rawData);
        }
        set => Preferences.Set("FavoriteIds", JsonConvert.SerializeObject(value));
    }

    public static bool IsPurchased
    {
        get => Preferences.Get("IsPurchased", false);
        set => Preferences.Set("IsPurchased", value);
    }
}
