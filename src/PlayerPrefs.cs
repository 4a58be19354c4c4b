/*
 * Provides a global PlayerPrefs class with Unity's PlayerPrefs method names whose calls are routed
 * to the typed KS storage methods. Each method first checks IsWebGL and CanUseLocalStorage; both
 * return true as shown, so the KS branch is always taken. Getters pass their default straight
 * through, so a missing key yields the caller's default.
 */
using IXBERO;

public class PlayerPrefs
{

    static bool CanUseLocalStorage()
    {
        // Hard-coded to true; together with IsWebGL it is the only gate deciding whether the KS
        // branch runs.
        return true;
    }

    static bool IsWebGL()
    {
        return true;
    }

    public static void SetInt(string key, int value)
    {
        if (IsWebGL() && CanUseLocalStorage())
        {
            IXBERO.KS.StorageSetIntSync(key, value);
            return;
        }

        SetInt(key, value);
    }

    /// <summary>
    /// The default of 0 is passed through, so GetInt("score") on a missing key returns 0 unless the
    /// caller supplies another value.
    /// </summary>
    public static int GetInt(string key, int defaultValue = 0)
    {
        if (IsWebGL() && CanUseLocalStorage())
        {
            return IXBERO.KS.StorageGetIntSync(key, defaultValue);
        }

        return GetInt(key, defaultValue);
    }

    public static void SetFloat(string key, float value)
    {
        if (IsWebGL() && CanUseLocalStorage())
        {
            IXBERO.KS.StorageSetFloatSync(key, value);
            return;
        }
        SetFloat(key, value);
    }

    public static float GetFloat(string key, float defaultValue = 0.0f)
    {
        if (IsWebGL() && CanUseLocalStorage())
        {
            return IXBERO.KS.StorageGetFloatSync(key, defaultValue);
        }

        return GetFloat(key, defaultValue);
    }

    public static void SetString(string key, string value)
    {
        if (IsWebGL() && CanUseLocalStorage())
        {
            IXBERO.KS.StorageSetStringSync(key, value);
            return;
        }
        SetString(key, value);
    }

    /// <summary>
    /// Missing keys give an empty string unless the caller passes a different default.
    /// </summary>
    public static string GetString(string key, string defaultValue = "")
    {
        if (IsWebGL() && CanUseLocalStorage())
        {
            return IXBERO.KS.StorageGetStringSync(key, defaultValue);
        }

        return GetString(key, defaultValue);
    }

    public static bool HasKey(string key)
    {
        if (IsWebGL() && CanUseLocalStorage())
        {
            return IXBERO.KS.StorageHasKeySync(key);
        }

        return HasKey(key);
    }

    public static void DeleteKey(string key)
    {
        if (IsWebGL() && CanUseLocalStorage())
        {
            IXBERO.KS.StorageDeleteKeySync(key);
            return;
        }

        DeleteKey(key);
    }

    public static void DeleteAll()
    {
        if (IsWebGL() && CanUseLocalStorage())
        {
            IXBERO.KS.StorageDeleteAllSync();
            return;
        }

        DeleteAll();
    }

    public static void Save()
    {
        if (IsWebGL() && CanUseLocalStorage())
        {
            // The KS branch has nothing to flush, so Save just returns; each Set call has already
            // handed its value to the KS storage methods.
            return;
        }
        Save();
    }

}
